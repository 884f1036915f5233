// Stand-in for Hnx8.ReadJEnc (not served by NuGet): only what CommonUtils.Encode.CheckEncode calls.
// The detection is handed to the served package UTF.Unknown; the result is given back under ReadJEnc's names.
// Where it gives no Japanese answer, UTF-16BE with no BOM is named by where its 0x00 bytes stand, then
// a strict decode as EUC-JP, then Shift_JIS, names a file that has bytes.
using System.IO;
using System.Linq;
using System.Text;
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
            switch (detected?.EncodingName)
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
                    byte[] bytes = File.ReadAllBytes(file.FullName);
                    // UTF-16 big-endian with no BOM: its 0x00 bytes stand only as the first byte of a pair
                    if (bytes.Length % 2 == 0 && bytes.Contains((byte)0) && Enumerable.Range(0, bytes.Length).All(i => bytes[i] != 0 || i % 2 == 0))
                    {
                        return new CharCode("UTF-16BE");
                    }
                    if (bytes.Length > 0)
                    foreach ((int codePage, string name) in new[] { (51932, "EUCJP"), (932, "ShiftJIS") })
                    {
                        try
                        {
                            CodePagesEncodingProvider.Instance.GetEncoding(codePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetString(bytes);
                            return new CharCode(name);
                        }
                        catch (DecoderFallbackException)
                        {
                        }
                    }
                    return new CharCode(detected?.EncodingName ?? "");
            }
        }
    }
}
