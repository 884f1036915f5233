/*
 * Path and copy helpers that turn file-system failures into exceptions whose messages name the
 * path.
 */
using System;
using System.IO;

namespace GTFSCommon.Util
{
    public class IOUtil
    {
        /// <summary>
        /// ファイル、フォルダの親フォルダのパスを取得(指定した入力がフォルダならそれを返却）
        /// </summary>
        /// <param name="srcPath"></param>
        /// <returns>親フォルダのパス</returns>
        public static string GetDirectoryName(string srcPath)
        {
            if (StringUtil.IsEmpty(srcPath))
            {
                return "";
            }
            else if (Directory.Exists(srcPath))
            {
                // An existing folder is returned itself with trailing backslashes removed; any
                // other path gives its parent folder, which must exist.
                return srcPath.TrimEnd('\\');
            }
            else
            {
                string directoryPath = Path.GetDirectoryName(srcPath);
                if (Directory.Exists(directoryPath))
                {
                    return directoryPath.TrimEnd('\\');
                }
                else
                {
                    throw new Exception("不正なパスが指定されました。：" + srcPath);
                }
            }
        }

        /// <summary>
        /// ファイルをディレクトリにコピーする。
        /// </summary>
        /// <param name="fromPath">コピー元のパス</param>
        /// <param name="toPath">コピー先のパス</param>
        public static void Copy(string fromPath, string toPath)
        {
            try
            {
                // File.Copy does not overwrite, so an existing target raises IOException. The two
                // not-found types derive from IOException and are caught first. Any other
                // IOException is reported as an existing target, and other exceptions pass
                // through.
                File.Copy(fromPath, toPath);
            }
            catch (FileNotFoundException ex)
            {
                throw new Exception("コピー元のファイルが存在しません。\n" + fromPath, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new Exception("コピー先のフォルダが存在しません。\n" + toPath, ex);
            }
            catch (IOException ex)
            {
                throw new Exception("コピー先のファイルが既に存在しています。\n" + toPath, ex);
            }
        }
    }
}
