/*
 * Runs once when the module loads, before any of its other code, so code-page encodings can be
 * fetched by name anywhere in the library.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace GTFSCommon
{
    /// <summary>
    /// ライブラリの初期化
    /// </summary>
    internal static class ModuleInitializer
    {
        /// <summary>
        /// Shift_JIS、EUC-JP、ISO-2022-JPを使えるようにする
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
