/*
 * Gives LineTable the list of header names a line table sheet must carry, a check that reports
 * which of them a given header row lacks, and string properties for line, stop-pattern,
 * delete-flag and note columns. CheckLineTableHeader works on a copy of the static list, so the
 * shared list is left as it was, and strikes out each header it finds; what remains is the answer.
 */
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Entity.RouteView;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTFSCommon.Entity
{
    public partial class LineTable
    {

        /// <summary>
        /// Only membership in this list matters to the check, but its order decides the order of
        /// the names CheckLineTableHeader returns.
        /// </summary>
        private static List<string> HEADERS = new List<string>()
        {
            ExcelRowDataUtil.HEADER_CORP_CODE_OLD,
            ExcelRowDataUtil.HEADER_CORP_LINE_CODE,
            ExcelRowDataUtil.HEADER_CORP_LINE_NAME_OLD,
            ExcelRowDataUtil.HEADER_CORP_LINE_DIRECTION_OLD,
            ExcelRowDataUtil.HEADER_CORP_CODE_RECEIVED,
            ExcelRowDataUtil.HEADER_CORP_NAME_RECEIVED,
            ExcelRowDataUtil.HEADER_CORP_LINE_CODE_RECEIVED,
            ExcelRowDataUtil.HEADER_CORP_LINE_NAME_RECEIVED,
            ExcelRowDataUtil.HEADER_CORP_LINE_NAME_RECEIVED_OLD,
            ExcelRowDataUtil.HEADER_CORP_LINE_DIRECTION_RECEIVED,
            ExcelRowDataUtil.HEADER_BUS_STOP_PATTERN_CODE_RECEIVED,
            ExcelRowDataUtil.HEADER_BUS_STOP_PATTERN_CODE_RECEIVED_OLD,
            ExcelRowDataUtil.HEADER_BUS_STOP_PATTERN_NAME_RECEIVED,
            ExcelRowDataUtil.HEADER_BUS_STOP_PATTERN_NAME_RECEIVED_OLD,
            ExcelRowDataUtil.HEADER_BUS_STOP_PATTERN_POLE_RECEIVED,
            ExcelRowDataUtil.HEADER_BUS_STOP_PATTERN_POLE_RECEIVED_OLD,
            ExcelRowDataUtil.HEADER_BUS_FLAG2,
            ExcelRowDataUtil.HEADER_LINE_COLOR,
            ExcelRowDataUtil.HEADER_DELETE_FLAG,
            ExcelRowDataUtil.HEADER_USELESS_FLAG,
            ExcelRowDataUtil.HEADER_DELETE_FLAG2,
            ExcelRowDataUtil.HEADER_UPDATE_DATE,
            ExcelRowDataUtil.HEADER_NOTE1,
            ExcelRowDataUtil.HEADER_NOTE2
        };

        /// <summary>
        /// Returns the expected headers absent from headers, in HEADERS order; an empty result
        /// means the row is complete. Extra or repeated input headers change nothing. For example,
        /// an input holding every expected name except HEADER_NOTE2's gives a one-element list with
        /// that name. A null argument throws at headers.Count.
        /// </summary>
        public static List<string> CheckLineTableHeader(List<string> headers)
        {
            List<string> notExistHeaders = new List<string>(HEADERS);
            for (int i = 0; i < headers.Count; i++)
            {
                // The Contains test means a second copy of the same input header finds nothing
                // left to remove and is passed over.
                if (notExistHeaders.Contains(headers[i]))
                {
                    notExistHeaders.Remove(headers[i]);
                }
            }
            return notExistHeaders;
        }

        /// <summary>
        /// Column values are kept as raw strings; nothing here parses or checks them.
        /// </summary>
        public string corpLineCode { get; set; }
        public string corpLineName { get; set; }
        public string corpLineNameBefore { get; set; }
        public string corpLineDirection { get; set; }
        public string stopPatternCode { get; set; }
        public string stopPatternName { get; set; }
        public string stopPatternNameBefore { get; set; }
        public string deleteFlg { get; set; }
        public string note1 { get; set; }
        public string note2 { get; set; }

    }
}
