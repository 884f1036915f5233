/*
 * Detects a file's character encoding with Hnx8.ReadJEnc and maps the detected name to a lowercase
 * encoding name, returning null for a missing file and an empty string for any name not listed.
 */
using System.IO;
using Hnx8.ReadJEnc;

namespace CommonUtils
{
  /// <summary>
  /// 文字コードに関連するクラス
  /// </summary>
  public class Encode
  {
    
    /// <summary>
    /// 文字コードをチェックする
    /// </summary>
    public static string CheckEncode(string filePath)
    {
        // ファイルの存在チェック
        if( File.Exists( filePath ) == true)
        {
            FileInfo fInfo = new FileInfo( filePath );
            
            FileReader fr = new FileReader( fInfo );

            // The detected code's Name is matched exactly, so names are case-sensitive.
            switch ( fr.Read( fInfo ).Name )
            {
                case "UTF-8":
                    return "utf-8";
                case "UTF-8N":
                    return "utf-8";
                case "UTF-16":
                    return "utf-16";
                // "UTF-16B" joins the plain "utf-16" group; only "UTF-16BE" keeps its byte order
                // in the returned name.
                case "UTF-16B":
                    return "utf-16";
                case "UTF-16BE":
                    return "utf-16BE";
                case "UTF-16LE":
                    return "utf-16";
                case "UTF-32": 
                    return "utf-32";
                case "UTF-32B":
                    return "utf-32";
                case "ASCII": 
                    return "ascii";
                case "ShiftJIS": 
                    return "shift_jis"; 
                case "EUCJP":
                    return "euc-jp";
                case "JIS":
                    return "iso-2022-jp";
                // An empty string, unlike the null below, means the file exists but its encoding
                // was not mapped.
                default:
                    return "";
            }
        }
        
        // 存在しない場合は文字コード未設定とする。
        return null;
      }

  }

}
