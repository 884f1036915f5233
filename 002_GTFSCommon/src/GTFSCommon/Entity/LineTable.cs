/*
 * Extends DiaReaderLibrary.Val.LineTable with the further columns of the 路線対応表 sheet that
 * LineTableLogic reads and writes: received agency code and name, earlier stop-pattern values,
 * pole patterns, flags, trip IDs and a group number. LineColor keeps colour text as decimal
 * "R:G:B" and exposes the three components separately. Its setter parses either that form or up to
 * six hex digits and ignores input while deleteFlg is "1". The copy constructor clones a row so
 * update logic can change the copy without touching the source row.
 */
using System.Collections.Generic;
using System.Linq;

using System;

/// <summary>
/// diaDataを作る際のデータクラス
/// </summary>
namespace GTFSCommon.Entity
{
    public partial class LineTable : DiaReaderLibrary.Val.LineTable
    {
        /// <summary>受信側事業者ｺｰﾄﾞ</summary>
        public string CorpCodeReceived { get; set; }

        /// <summary>受信事業者名</summary>
        public string CorpNameReceived { get; set; }

        /// <summary>系統停留所ﾊﾟﾀｰﾝ経由地ﾊﾟﾀｰﾝKNB変更前コード</summary>
        public string StopPatternCodeBefore { get; set; }

        /// <summary>路線色</summary>
        private string _lineColor;

        public string LineColor
        {
            get
            {
                // The getter never returns null, so key building and comparisons elsewhere can
                // compare with "" directly.
                if (_lineColor == null)
                {
                    return "";
                }
                else
                {
                    return _lineColor;
                }
            }
            set
            {
                // A row marked deleted keeps its stored colour; any value, including "", is
                // ignored.
                if (deleteFlg == "1")
                    return;

                // Empty input clears the colour and sets all components to 0; the getter then
                // returns "".
                if (value == "")
                {
                    _lineColor = null;
                    _lineColorR = 0;
                    _lineColorG = 0;
                    _lineColorB = 0;
                }
                else
                {

                    // Accepted forms: three colon-separated decimal numbers, stored as given, or
                    // up to six hex digits, padded with leading zeros and stored as decimal
                    // "R:G:B". Example: "FF8000" gives 255, 128, 0 and "255:128:0", and "8000" is
                    // padded to "008000" and gives "0:128:0". Any other shape throws an Exception
                    // quoting the text, and a non-hex character in six-digit input makes
                    // Int32.Parse throw FormatException.
                    string[] lineColorArray = value.Split(':');
                    string strColor = value;

                    if (lineColorArray.Length == 1)
                    {
                        while (strColor.Length < 6)
                        {
                            strColor = "0" + strColor;
                        }
                    }

                    if (lineColorArray.Length == 3)
                    {
                        _lineColor = value;

                        int convertValue;
                        if (int.TryParse(lineColorArray[0], out convertValue))
                        {
                            _lineColorR = convertValue;
                        }
                        else
                        {
                            throw new Exception("数値に変換できない文字が指定されています。『" + lineColorArray[0] + "』");
                        }
                        if (int.TryParse(lineColorArray[1], out convertValue))
                        {
                            _lineColorG = convertValue;
                        }
                        else
                        {
                            throw new Exception("数値に変換できない文字が指定されています。『" + lineColorArray[1] + "』");
                        }
                        if (int.TryParse(lineColorArray[2], out convertValue))
                        {
                            _lineColorB = convertValue;
                        }
                        else
                        {
                            throw new Exception("数値に変換できない文字が指定されています。『" + lineColorArray[2] + "』");
                        }
                    }
                    else if (strColor.Length == 6)
                    {
                        _lineColorR = Int32.Parse(strColor.Substring(0, 2),
                            System.Globalization.NumberStyles.HexNumber);
                        _lineColorG = Int32.Parse(strColor.Substring(2, 2),
                            System.Globalization.NumberStyles.HexNumber);
                        _lineColorB = Int32.Parse(strColor.Substring(4, 2),
                            System.Globalization.NumberStyles.HexNumber);
                        // The hex form is stored in decimal, so the getter never hands back the
                        // hex text it was given.
                        _lineColor = _lineColorR + ":" + _lineColorG + ":" + _lineColorB;
                    }
                    else if (value != "")
                    {
                        throw new Exception("路線色に不正な文字が指定されています。『" + value + "』");
                    }

                }
            }
        }

        /// <summary>
        /// Components stay 0 until a non-empty colour is set.
        /// </summary>
        private int _lineColorR = 0;

        public int LineColorR
        {
            get
            {
                return _lineColorR;
            }
        }

        private int _lineColorG = 0;

        public int LineColorG
        {
            get
            {
                return _lineColorG;
            }
        }

        private int _lineColorB = 0;

        public int LineColorB
        {
            get
            {
                return _lineColorB;
            }
        }

        /// <summary>系統停留所パターン列 経由地ﾊﾟﾀｰﾝ列</summary>
        public string StopPatternPole { get; set; }

        /// <summary>系統停留所パターン列KNB変更前 経由地ﾊﾟﾀｰﾝ列KNB変更前</summary>
        public string StopPatternPoleBefore { get; set; }

        /// <summary>不要フラグ</summary>
        public string UnnecessaryFlg { get; set; }

        /// <summary>削除フラグ or 不要フラグ</summary>
        public int DeleteOrUnnecessaryFlg { get; set; }

        /// <summary>受信側番線名称</summary>
        public string LineNameReceived { get; set; }

        /// <summary>便ﾘｽﾄ</summary>
        public List<string> TripIDList { get; set; }

        /// <summary>現金単独フラグ</summary>
        public string CashOnly { get; set; }

        /// <summary>改札間フラグ</summary>
        public string KinkoKukan { get; set; }

        /// <summary>
        /// 基本表のグループ番号
        /// GTFS.txtではこのまま
        /// diaDataではそれぞれの番線表の「路線内ｸﾞﾙｰﾌﾟ番号」
        /// </summary>
        public string GroupNo;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LineTable()
        {
            // Every field is set to "" so a new row holds no null in these fields; LineColor goes
            // through its setter, which stores null and zero components, and _lineColor is then
            // set back to "" directly.
            corpCode = "";
            lineCode = "";
            lineName = "";
            lineDirection = "";
            CorpCodeReceived = "";
            CorpNameReceived = "";
            corpLineCode = "";
            corpLineName = "";
            corpLineNameBefore = "";
            corpLineDirection = "";
            stopPatternCode = "";
            StopPatternCodeBefore = "";
            stopPatternName = "";
            stopPatternNameBefore = "";
            StopPatternPole = "";
            StopPatternPoleBefore = "";
            midnightFlg = "";
            LineColor = "";
            deleteFlg = "";
            UnnecessaryFlg = "";
            DeleteOrUnnecessaryFlg = 0;
            updateDate = "";
            note1 = "";
            note2 = "";
            TripIDList = new List<string>();
            _lineColor = "";
            CashOnly = "";
            KinkoKukan = "";
            GroupNo = "0";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LineTable(LineTable lineTable)
        {
            // データの代入
            corpCode = lineTable.corpCode.ToString();
            // Every string field of the source must be non-null, because each is copied through
            // ToString. TripIDList is copied into a new list, so changing the copy's trips leaves
            // the source untouched.
            lineCode = lineTable.lineCode.ToString();
            lineName = lineTable.lineName.ToString();
            lineDirection = lineTable.lineDirection.ToString();
            CorpCodeReceived = lineTable.CorpCodeReceived.ToString();
            CorpNameReceived = lineTable.CorpNameReceived.ToString();
            corpLineCode = lineTable.corpLineCode.ToString();
            corpLineName = lineTable.corpLineName.ToString();
            corpLineNameBefore = lineTable.corpLineNameBefore.ToString();
            corpLineDirection = lineTable.corpLineDirection.ToString();
            stopPatternCode = lineTable.stopPatternCode.ToString();
            StopPatternCodeBefore = lineTable.StopPatternCodeBefore.ToString();
            stopPatternName = lineTable.stopPatternName.ToString();
            stopPatternNameBefore = lineTable.stopPatternNameBefore.ToString();
            StopPatternPole = lineTable.StopPatternPole.ToString();
            StopPatternPoleBefore = lineTable.StopPatternPoleBefore.ToString();
            midnightFlg = lineTable.midnightFlg.ToString();

            // setを介して路線色・RGB値を設定する
            LineColor = lineTable.LineColor.ToString();

            // deleteFlg is copied after LineColor, so while the setter runs it is the copy's own
            // deleteFlg, not the source's, that decides whether the colour is taken; the source's
            // colour is already "" or "R:G:B", so the components are recomputed from it.
            deleteFlg = lineTable.deleteFlg.ToString();
            UnnecessaryFlg = lineTable.UnnecessaryFlg.ToString();
            DeleteOrUnnecessaryFlg = lineTable.DeleteOrUnnecessaryFlg;
            updateDate = lineTable.updateDate.ToString();
            note1 = lineTable.note1.ToString();
            note2 = lineTable.note2.ToString();
            TripIDList = lineTable.TripIDList.ToList();
            CashOnly = lineTable.CashOnly.ToString();
            KinkoKukan = lineTable.KinkoKukan;
            GroupNo = lineTable.GroupNo;
        }

        //******************************************************************************
        // 説明     : 路線色が変数内で「-1」になるのを防ぐ。16進数の0から始まる文字列の場合10進数に変換する
        //******************************************************************************
        // 引数1    : 路線色
        // 戻り     :
        //******************************************************************************
        public static string EditLineColor(string lineColor)
        {
            // Only input of exactly six characters is read as hex and rewritten as decimal
            // "R:G:B", for example "00FF10" to "0:255:16". Anything else, including an existing
            // "R:G:B" or "", is returned unchanged. Six characters that are not hex make
            // Int32.Parse throw FormatException, and null input throws NullReferenceException.
            int lineColorR;
            int lineColorG;
            int lineColorB;


            // [色設定]が「16進数6桁」の場合10進数のコロン区切りに直す
            string lineColorStr = lineColor;

            if (lineColor.Length == 6)
            {
                lineColorR = Int32.Parse(lineColor.Substring(0, 2),
                    System.Globalization.NumberStyles.HexNumber);
                lineColorG = Int32.Parse(lineColor.Substring(2, 2),
                    System.Globalization.NumberStyles.HexNumber);
                lineColorB = Int32.Parse(lineColor.Substring(4, 2),
                    System.Globalization.NumberStyles.HexNumber);
                lineColorStr = lineColorR + ":" + lineColorG + ":" + lineColorB;
            }

            return lineColorStr;
        }
    }
}
