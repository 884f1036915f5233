namespace GTFSCommon.Common
{
    /// <summary>
    /// GTFSファイルの形式(Translation.GetFormatTypeの値)
    /// </summary>
    public class GTFSFormat
    {
        /// <summary>
        /// GTFS-JP第2版のtranslations.txt(trans_id, lang, translation)
        /// </summary>
        public const int Format_2 = 1;
    }
}
