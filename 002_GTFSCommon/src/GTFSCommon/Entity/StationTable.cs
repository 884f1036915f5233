/*
 * Extends DiaReaderLibrary.Val.StationTable with more station and stop attributes: reading texts,
 * received and earlier coordinates, split degree values, platform codes, flags, area codes and 20
 * free-text slots. The lower-case fields set in the constructors, such as stationCode, stopName
 * and deleteFlg, belong to the base class, and both constructors fill them along with this class's
 * own properties. The parameterless constructor makes every string empty and sizes the arrays. The
 * copy constructor duplicates a source row, cloning its arrays so the copy does not share them
 * with the source.
 */
using System.Linq;

namespace GTFSCommon.Entity
{
    public class StationTable : DiaReaderLibrary.Val.StationTable
    {
        /// <summary>外部参照コード（近畿地方交通局ファイル)</summary>
        public string OuterCodeKnb { get; set; }

        /// <summary>駅読み</summary>
        public string StationYomi { get; set; }

        /// <summary>駅読み2</summary>
        public string StationYomi2nd { get; set; }

        /// <summary>緯度（受信側）</summary>
        public string LatitudeReceived { get; set; }

        /// <summary>経度（受信側）</summary>
        public string LongitudeReceived { get; set; }

        /// <summary>緯度（受信側 変更前）</summary>
        public string LatitudeReceivedOld { get; set; }

        /// <summary>経度（受信側 変更前）</summary>
        public string LongitudeReceivedOld { get; set; }

        /// <summary>共通事業者ﾍﾞｰｽ標柱標柱ﾃｰﾌﾞﾙ標柱ｺｰﾄﾞ</summary>
        public string BaseCorpStopCode { get; set; }

        /// <summary>標柱コード（ＫＮＢ上の（標柱ベース）標柱コード）</summary>
        public string StopCodeBefore { get; set; }

        /// <summary>緯度（近畿地方交通局）</summary>
        public string LatitudeKNB { get; set; }

        /// <summary>経度（近畿地方交通局）</summary>
        public string LongitudeKNB { get; set; }

        /// <summary>緯度経度を度分秒に分解</summary>
        public int[] LatitudeDms { get; set; }

        /// <summary>緯度経度を度分秒に分解</summary>
        public int[] LongitudeDms { get; set; }

        /// <summary>フォーム文字列</summary>
        public string PlatformCode { get; set; }

        /// <summary>フォーム文字列(変更前)</summary>
        public string PlatformCodeOld { get; set; }

        /// <summary>不要フラグ</summary>
        public string UnnecessaryFlg { get; set; }

        /// <summary>削除フラグ or 不要フラグ</summary>
        public int DeleteOrUnnecessaryFlg { get; set; }

        /// <summary>都道府県コード</summary>
        public string PrefectureCode { get; set; }

        /// <summary>所属線区ｺｰﾄﾞ列</summary>
        public string SpecificLineCode { get; set; }

        /// <summary>鉄軌道駅標柱テーブルの標柱ﾃｰﾌﾞﾙ上名称</summary>
        public string PoleName { get; set; }

        /// <summary>路線標柱テーブルの削除フラグ（親）</summary>
        public string PoleDeleteFlg { get; set; }

        /// <summary>車内専用標柱（起動標柱）</summary>
        public string YamateSennai { get; set; }

        /// <summary>車内専用標柱（到着標柱）</summary>
        public string KanjoSennai { get; set; }

        /// <summary>電車特定区間に含む(P_TOKU_SENNO)</summary>
        public string DenshaTokutei { get; set; }

        /// <summary>改札間フラグ(IS_CRKM_FLG)</summary>
        public string KinkoKukan { get; set; }

        /// <summary>市内中心駅</summary>
        public string ShinaiChushinEki { get; set; }

        /// <summary>
        /// Holds 20 free-text slots; the parameterless constructor sets each one to "".
        /// </summary>
        public string[] FreeAreas { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StationTable()
        {
            //初期化
            OuterCodeKnb = "";
            stationCode = "";
            stationName = "";
            StationYomi = "";
            StationYomi2nd = "";
            poleCode = "";
            stopCode = "";
            stopName = "";
            LatitudeReceived = "";
            LongitudeReceived = "";
            stopYomi = "";
            stopPoleCode = "";
            stopNameBefore = "";
            LatitudeReceivedOld = "";
            LongitudeReceivedOld = "";
            stopYomiBefore = "";
            deleteFlg = "";
            UnnecessaryFlg = "";
            DeleteOrUnnecessaryFlg = 0;
            updateDate = "";
            BaseCorpStopCode = "";
            StopCodeBefore = "";
            LatitudeKNB = "";
            LongitudeKNB = "";
            // Both coordinate arrays start as four zeroed ints.
            LatitudeDms = new int[4];
            LongitudeDms = new int[4];
            PlatformCode = "";
            PlatformCodeOld = "";
            PrefectureCode = "";
            SpecificLineCode = "";
            PoleName = "";
            PoleDeleteFlg = "";
            YamateSennai = "";
            KanjoSennai = "";
            DenshaTokutei = "";
            KinkoKukan = "";
            ShinaiChushinEki = "";
            FreeAreas = new string[20];
            // Filling with "" instead of leaving nulls means callers can read any of the 20 slots
            // without a null check.
            for (int i = 0; i < FreeAreas.Length; i++)
            {
                FreeAreas[i] = "";
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="stationTable">コピー元</param>
        public StationTable(StationTable stationTable)
        {
            // データの代入
            OuterCodeKnb = stationTable.OuterCodeKnb.ToString();
            // The string fields copied with ToString, including the inherited lower-case ones,
            // must be non-null in the source, or the call throws NullReferenceException.
            stationCode = stationTable.stationCode.ToString();
            stationName = stationTable.stationName.ToString();
            StationYomi = stationTable.StationYomi.ToString();
            StationYomi2nd = stationTable.StationYomi2nd.ToString();
            poleCode = stationTable.poleCode.ToString();
            stopCode = stationTable.stopCode.ToString();
            stopName = stationTable.stopName.ToString();
            LatitudeReceived = stationTable.LatitudeReceived.ToString();
            LongitudeReceived = stationTable.LongitudeReceived.ToString();
            stopYomi = stationTable.stopYomi.ToString();
            stopPoleCode = stationTable.stopPoleCode.ToString();
            stopNameBefore = stationTable.stopNameBefore.ToString();
            LatitudeReceivedOld = stationTable.LatitudeReceivedOld.ToString();
            LongitudeReceivedOld = stationTable.LongitudeReceivedOld.ToString();
            stopYomiBefore = stationTable.stopYomiBefore.ToString();
            deleteFlg = stationTable.deleteFlg.ToString();
            UnnecessaryFlg = stationTable.UnnecessaryFlg.ToString();
            DeleteOrUnnecessaryFlg = stationTable.DeleteOrUnnecessaryFlg;
            updateDate = stationTable.updateDate.ToString();
            BaseCorpStopCode = stationTable.BaseCorpStopCode.ToString();
            StopCodeBefore = stationTable.StopCodeBefore.ToString();
            LatitudeKNB = stationTable.LatitudeKNB.ToString();
            LongitudeKNB = stationTable.LongitudeKNB.ToString();
            // ToArray makes new arrays, so changing the degree parts of the copy leaves the source
            // unchanged. A null source array throws ArgumentNullException.
            LatitudeDms = stationTable.LatitudeDms.ToArray();
            LongitudeDms = stationTable.LongitudeDms.ToArray();
            PlatformCode = stationTable.PlatformCode.ToString();
            PlatformCodeOld = stationTable.PlatformCodeOld.ToString();
            PrefectureCode = stationTable.PrefectureCode.ToString();
            SpecificLineCode = stationTable.SpecificLineCode.ToString();
            PoleName = stationTable.PoleName.ToString();
            PoleDeleteFlg = stationTable.PoleDeleteFlg.ToString();
            // These five fields are assigned directly without ToString, so a null value in the
            // source is copied as null instead of throwing.
            YamateSennai = stationTable.YamateSennai;
            KanjoSennai = stationTable.KanjoSennai;
            DenshaTokutei = stationTable.DenshaTokutei;
            KinkoKukan = stationTable.KinkoKukan;
            ShinaiChushinEki = stationTable.ShinaiChushinEki;
            // FreeAreas has no initializer, and this constructor does not chain to the
            // parameterless one. A fresh 20-slot array is therefore created here, separate from
            // the source's array.
            if (FreeAreas == null)
            {
                FreeAreas = new string[20];
            }
            // The loop runs over the source's length, so the source must have at most 20 slots or
            // the indexer throws IndexOutOfRangeException. A shorter source leaves the remaining
            // slots null, not "".
            for (int i = 0; i < stationTable.FreeAreas.Length; i++)
            {
                FreeAreas[i] = stationTable.FreeAreas[i];
            }

        }
    }
}
