/*
 * Reads, lists, extracts, deletes and backs up the files of a GTFS feed, and adds a worksheet to
 * an Excel workbook through COM interop. ReadCsvFile asks CheckEncode for the file's encoding and
 * returns an empty list when the sentinel "識別不能" comes back; ReadCsvFileInZip skips detection and
 * reads as UTF-8. Both readers keep only lines that contain a comma. UnZip and UnZipTextOnly pass
 * every entry name through GetEntryDestinationPath, which keeps extracted paths inside the output
 * folder. The instance methods share no state with each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CommonUtils;
using GTFSCommon.Util;

namespace GTFSCommon.IO
{
    public class FileManage
    {
        /// <summary>
        /// CSVファイルを読み込む
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<String> ReadCsvFile(String filePath)
        {
            // Lines are collected in file order; blank lines and lines without a comma are
            // dropped, while header rows are kept because they contain commas.
            List<string> lines = new List<string>();
            string buffer = "";
            string charEncode = CheckEncode(filePath);
            // An unidentifiable encoding yields an empty list rather than an exception, so the
            // caller sees the same result as for a file with no comma lines.
            if (charEncode == "識別不能")
            {
                return lines;
            }

            try
            {
                // The detected name goes straight to Encoding.GetEncoding; a name the runtime does
                // not know throws ArgumentException, which the outer catch rewraps.
                using (StreamReader sr = new StreamReader(filePath, Encoding.GetEncoding(charEncode)))
                {
                    try
                    {
                        while (buffer != null)
                        {
                            buffer = sr.ReadLine();
                            if (buffer == null)
                            {
                                break;
                            }
                            else
                            {
                                // For example, "stop_id,stop_name" is kept, while "" and "header"
                                // are skipped.
                                if (buffer.IndexOf(',') == -1)
                                {
                                    continue;
                                }
                                lines.Add(buffer);
                            }
                        }
                    }
                    catch (OutOfMemoryException ex)
                    {
                        throw new Exception(string.Format("ファイルのサイズが大きすぎるため読込に失敗しました。{0}\n{1}", filePath, ex.Message));
                    }
                    catch (IOException ex)
                    {
                        throw new Exception(string.Format("ファイルの読込中にエラーが発生しました。{0}\n{1}", filePath, ex.Message));
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception, including the two built just above, is rewrapped as a plain
                // Exception that carries only the message, so the original type and inner
                // exception are not passed on.
                throw new Exception(e.Message);
            }
            return lines;
        }

        /// <summary>
        /// 必要なファイル一覧
        /// </summary>
        static readonly ReadOnlyCollection<String> REQUIRED_FILES = Array.AsReadOnly(new string[] {
            "agency.txt",
            "stops.txt",
            "routes.txt",
            "trips.txt",
            "stop_times.txt",
            "calendar.txt"
        });

        // ファイルリスト取得
        public List<string> GetFileList(string path)
        {
            // The two cases return different forms. A zip gives entry FullNames relative to the
            // archive, including directory entries ending in "/". A folder gives full paths of its
            // top-level files only. A path that is neither gives an empty list.
            List<string> list = new List<string>();

            // zip圧縮ファイル内取得
            if (File.Exists(path))
            {
                using (ZipArchive archive = ZipFile.OpenRead(path))
                {
                    foreach (var entry in archive.Entries)
                    {
                        list.Add(entry.FullName);
                    }
                }
            }
            // 解凍済み・解凍直後
            else if (Directory.Exists(path))
            {
                return Directory.GetFiles(path).ToList();
            }
            return list;
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        public static void DeleteFile(string filePath)
        {
            // A missing file is ignored. A failure from File.Delete is wrapped with the path, and
            // the original is kept as the inner exception.
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("ファイルの削除に失敗しました。{0}", filePath), ex);
                }
            }
        }

        /// <summary>
        /// フォルダ削除
        /// </summary>
        /// <param name="targetFolderPath">ファイルパス</param>
        public static void DeleteFolder(string targetFolderPath)
        {
            if (!Directory.Exists(targetFolderPath))
            {
                return;
            }

            // フォルダ内のファイルの属性を Normal にする
            string[] filePaths = Directory.GetFiles(targetFolderPath);
            foreach (string filePath in filePaths)
            {
                // Attributes are reset first because File.Delete throws on a read-only file.
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }

            // サブディレクトリが存在すれば、再帰を呼び出す
            string[] subDirPaths = Directory.GetDirectories(targetFolderPath);
            foreach (string subDirPath in subDirPaths)
            {
                // The recursion is depth-first, so each subfolder is emptied and removed before
                // its parent.
                DeleteFolder(subDirPath);
            }

            // 空になったフォルダを削除する
            Directory.Delete(targetFolderPath, false);
        }

        /// <summary>
        /// CSVファイルのエンコードチェック
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>エンコード文字列 | 識別不能</returns>
        public string CheckEncode(string filePath)
        {
            // An empty detection result is replaced with the sentinel string that ReadCsvFile
            // compares against.
            string charEncode = Encode.CheckEncode(filePath);
            if (charEncode == "")
            {
                charEncode = "識別不能";
            }

            return charEncode;
        }

        /// <summary>
        /// 拡張子取得
        /// </summary>
        /// <param name="path">ファイル/フォルダ</param>
        /// <returns>拡張子</returns>
        static public string GetExtension(String path)
        {
            String extension = "";
            try
            {
                // The extension includes its leading dot and is lower-cased, so "Feed.ZIP" gives
                // ".zip" and "stops" gives "". A null path makes ToLower throw, and the catch
                // turns that into "".
                extension = Path.GetExtension(path);
                extension = extension.ToLower(); // 拡張子の大文字を小文字変換
            }
            catch
            {
                extension = "";
            }

            return extension;
        }

        /// <summary>
        /// テキストファイルのみ解凍する
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="outputPath"></param>
        public void UnZipTextOnly(String zipPath, String outputPath)
        {
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                // Only entries ending in ".txt", in any letter case, are extracted, ordered by
                // full name. Directory entries are not created, so an entry in a subfolder needs
                // that folder to exist already. ExtractToFile without overwrite throws if the
                // target file exists.
                var entriesTxt = archive.Entries
                        .Where(e => e.FullName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(e => e.FullName);

                foreach (var entry in entriesTxt)
                {
                    entry.ExtractToFile(GetEntryDestinationPath(outputPath, entry.FullName));       // outputPath 以下にファイルを保存
                }
            }
        }

        /// <summary>
        /// zipエントリの展開先パスを取得する（展開先フォルダ配下に限る）
        /// </summary>
        /// <param name="outputPath"></param>
        /// <param name="entryFullName"></param>
        /// <returns></returns>
        private static string GetEntryDestinationPath(string outputPath, string entryFullName)
        {
            // An empty outputPath resolves to the current directory. The trailing separator makes
            // the prefix check exact: base "C:\out\" rejects "C:\outside\a.txt", which the prefix
            // "C:\out" would accept.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(outputPath) ? "." : outputPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses "..", so "../x.txt" under "C:\out\" becomes "C:\x.txt", fails
            // the prefix check and raises IOException. The comparison ignores letter case.
            string destinationPath = Path.GetFullPath(Path.Combine(basePath, entryFullName));
            if (!destinationPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("展開先フォルダの外を指すエントリが含まれています。" + entryFullName);
            }

            return destinationPath;
        }

        /// <summary>
        /// zipエントリがディレクトリか
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static bool IsDirectory(ZipArchiveEntry entry)
        {
            // A directory entry's FullName ends with a separator, so its Name is empty; for
            // example "gtfs/" has Name "".
            return string.IsNullOrEmpty(entry.Name);
        }

        /// <summary>
        /// zipファイルの解凍
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="outputPath"></param>
        public void UnZip(String zipPath, String outputPath, bool bOverwrite)
        {
            // Both preconditions are checked before the archive is opened, so nothing is extracted
            // on a bad path.
            if (!File.Exists(zipPath))
                throw new Exception("存在しないZIPファイルが指定されました。" + zipPath);

            if (!Directory.Exists(outputPath))
                throw new Exception("存在しないフォルダが指定されました。" + outputPath);

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                ReadOnlyCollection<ZipArchiveEntry> entries = archive.Entries;

                foreach (var entry in entries)
                {
                    // The containment check runs before branching, so directory entries are
                    // confined to the output folder as well as files.
                    string destinationFilePath = GetEntryDestinationPath(outputPath, entry.FullName);
                    if (IsDirectory(entry))
                    {
                        if (!Directory.Exists(destinationFilePath))
                            Directory.CreateDirectory(destinationFilePath);
                    }
                    else
                    {
                        if (bOverwrite)
                        {
                            entry.ExtractToFile(destinationFilePath, true);
                        }
                        else
                        {
                            // With bOverwrite false, existing files are left untouched and only
                            // new ones are written.
                            if (!File.Exists(destinationFilePath))
                            {
                                entry.ExtractToFile(destinationFilePath, true);
                            }
                        }

                    }
                }
            }
        }


        /// <summary>
        /// 指定したパスのファイルをバックアップする
        /// </summary>
        public void BackupStationLineTable(string path)
        {
            String bkFilePath = "";
            try
            {
                // The backup name is "bk", a 14-digit local timestamp (yyyyMMddHHmmss), "_" and
                // the original file name, placed in the same folder as the source. Two backups
                // within one second get the same name.
                DateTime date = DateTime.Now;
                string bkName = string.Format("bk{0}_{1}", date.ToString("yyyyMMddHHmmss"), Path.GetFileName(path));
                bkFilePath = Path.Combine(IOUtil.GetDirectoryName(path), bkName);
                IOUtil.Copy(path, bkFilePath);
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is rewrapped here, with both paths; other exceptions from
                // the copy propagate unchanged.
                throw new Exception(string.Format("不正なパスが指定されました。：{0}\n{1}\n{2}", path, bkFilePath, ex.Message));
            }
        }

        /// <summary>
        /// CSVファイルを読み込む
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public List<String> ReadCsvFileInZip(ZipArchiveEntry e)
        {
            List<string> lines = new List<string>();
            string buffer = "";

            try
            {
                // Entries are always decoded as UTF-8, unlike ReadCsvFile. Disposing the reader
                // also disposes the entry stream from e.Open().
                using (StreamReader sr = new StreamReader(e.Open(), Encoding.GetEncoding("utf-8")))
                {
                    try
                    {
                        while (buffer != null)
                        {
                            buffer = sr.ReadLine();
                            if (buffer == null)
                            {
                                break;
                            }
                            else
                            {
                                // This is the same comma filter as ReadCsvFile: lines without a
                                // comma are skipped.
                                if (buffer.IndexOf(',') == -1)
                                {
                                    continue;
                                }
                                lines.Add(buffer);
                            }
                        }
                    }
                    catch (OutOfMemoryException ex)
                    {
                        throw new Exception(string.Format("ファイルのサイズが大きすぎるため読込に失敗しました。{0}\n{1}", e.FullName, ex.Message));
                    }
                    catch (IOException ex)
                    {
                        throw new Exception(string.Format("ファイルの読込中にエラーが発生しました。{0}\n{1}", e.FullName, ex.Message));
                    }
                }
            }
            catch (Exception e2)
            {
                // As in ReadCsvFile, only the message survives this rewrap.
                throw new Exception(e2.Message);
            }
            return lines;
        }

        /// <summary>
        /// Excelファイルにシートを追加する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="sheetName"></param>
        public void AddWorkSheet(string path, string sheetName)
        {
            Microsoft.Office.Interop.Excel.Application excel = null;
            Microsoft.Office.Interop.Excel._Workbook book = null;
            try
            {
                // This needs Excel installed on the machine. The instance stays hidden and is shut
                // down in the finally block.
                excel = new Microsoft.Office.Interop.Excel.Application();
                excel.Visible = false;

                book = excel.Workbooks.Open(path);

                // 同じシート名があればスキップ
                Boolean containsSheet = false;
                foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in book.Worksheets)
                {
                    // Sheet names are matched by exact string equality; a match leaves the
                    // workbook unchanged and unsaved.
                    if (sheet.Name == sheetName)
                    {
                        containsSheet = true;
                        break;
                    }
                }

                // 同じシート名がなければ追加
                if (!containsSheet)
                {
                    // 一枚目に追加すると負荷掛かるため最終シートの後ろに追加
                    var index = book.Worksheets.Count;
                    // Worksheets are indexed from 1, so Count addresses the last sheet, and the
                    // new sheet is placed after it.
                    book.Worksheets.Add(After: book.Worksheets[index]);

                    // 追加したシートに名前を付ける
                    index = book.Worksheets.Count;
                    // Count is read again to reach the new last sheet, whose generated name is
                    // then used to rename it.
                    string newName = book.Worksheets[index].Name;
                    book.Worksheets[newName].Name = sheetName;

                    // The workbook is saved only when a sheet was actually added.
                    book.Save();
                }
            }
            finally
            {
                if (book != null)
                {
                    // Close(false) discards any unsaved changes; releasing the COM references lets
                    // the Excel process exit.
                    book.Close(false);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(book);
                }

                if (excel != null)
                {
                    excel.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                }
                // The collect, wait-for-finalizers, collect sequence frees the COM wrappers not
                // released explicitly, such as the sheets enumerated in the loop.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
    }
}
