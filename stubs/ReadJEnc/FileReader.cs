// Stand-in for Hnx8.ReadJEnc (not served by NuGet): only what CommonUtils.Encode.CheckEncode calls.
// The detection is handed to the served package UTF.Unknown; the result is given back under ReadJEnc's names.
using System.IO;
using UtfUnknown;

namespace Hnx8.ReadJEnc
{
    /// <summary>
    /// 判別した文字コード
    /// </summary>
    public class CharCode
    {
        public string Name { get; }

        internal CharCode(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// ファイルの文字コードを判別する
    /// </summary>
    public class FileReader
    {
        public FileReader(FileInfo file)
        {
        }

        public CharCode Read(FileInfo file)
        {
            DetectionDetail detected = CharsetDetector.DetectFromFile(file).Detected;
            if (detected == null)
            {
                return new CharCode("");
            }
            switch (detected.EncodingName)
            {
                case "utf-8":
                    return new CharCode(detected.HasBOM ? "UTF-8" : "UTF-8N");
                case "utf-16le":
                    return new CharCode(detected.HasBOM ? "UTF-16" : "UTF-16LE");
                case "utf-16be":
                    return new CharCode("UTF-16BE");
                case "utf-32le":
                case "utf-32be":
                    return new CharCode("UTF-32");
                case "ascii":
                    return new CharCode("ASCII");
                case "shift-jis":
                    return new CharCode("ShiftJIS");
                case "euc-jp":
                    return new CharCode("EUCJP");
                case "iso-2022-jp":
                    return new CharCode("JIS");
                default:
                    return new CharCode(detected.EncodingName);
            }
        }
    }
}
