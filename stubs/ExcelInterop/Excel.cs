// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program this machine lacks. Only the members that
// GTFSCommon.IO.FileManage.AddWorkSheet and StationLineTableIO.SetDeleteFlg call; the sheet work is done on the
// .xlsx file through EPPlus. Indexes are 1-based, as in Excel.
using System.Collections;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSearchDirection
    {
        xlNext = 1
    }

    /// <summary>
    /// Excelアプリケーション
    /// </summary>
    public class Application
    {
        public bool Visible { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Quit is empty here, since no Excel process exists to end; in Excel, Quit closes the
        /// application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename)
        {
            if (!File.Exists(Filename))
            {
                // Excel reports a missing file as a COM exception, not as FileNotFoundException.
                throw new FileNotFoundException("ファイルが見つかりません。", Filename);
            }
            return new Workbook(new ExcelPackage(new FileInfo(Filename)));
        }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }

        Sheets Sheets { get; }

        void Save();

        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public class Workbook : _Workbook
    {
        private readonly ExcelPackage _package;

        internal Workbook(ExcelPackage package)
        {
            _package = package;
        }

        public Sheets Worksheets => new Sheets(_package.Workbook.Worksheets);

        public Sheets Sheets => Worksheets;

        public void Save()
        {
            _package.Save();
        }

        /// <summary>
        /// SaveChanges and Filename are ignored here and nothing is saved. In Excel, Close with
        /// SaveChanges true saves the workbook first.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            _package.Dispose();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly ExcelWorksheets _sheets;

        internal Sheets(ExcelWorksheets sheets)
        {
            _sheets = sheets;
        }

        public int Count => _sheets.Count;

        /// <summary>
        /// 位置(1から)またはシート名でシートを取得する
        /// </summary>
        public Worksheet this[object index] => new Worksheet(index is string name ? _sheets[name] : _sheets.ElementAt((int)index - 1));

        public Worksheet Add(object After = null)
        {
            int no = _sheets.Count + 1;
            while (_sheets.Any(s => s.Name == "Sheet" + no))
            {
                no++;
            }
            ExcelWorksheet sheet = _sheets.Add("Sheet" + no);
            if (After is Worksheet after)
            {
                _sheets.MoveAfter(sheet.Name, after.Name);
            }
            return new Worksheet(sheet);
        }

        public IEnumerator GetEnumerator()
        {
            return _sheets.Select(s => new Worksheet(s)).ToList().GetEnumerator();
        }
    }

    public class Worksheet
    {
        private readonly ExcelWorksheet _sheet;

        internal Worksheet(ExcelWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name
        {
            get { return _sheet.Name; }
            set { _sheet.Name = value; }
        }

        public Range Cells => new Range(_sheet, 1, 1, ExcelPackage.MaxRows, ExcelPackage.MaxColumns);

        public Range UsedRange => _sheet.Dimension == null
            ? new Range(_sheet, 1, 1, 1, 1)
            : new Range(_sheet, _sheet.Dimension.Start.Row, _sheet.Dimension.Start.Column, _sheet.Dimension.End.Row, _sheet.Dimension.End.Column);
    }

    public class Range
    {
        private readonly ExcelWorksheet _sheet;
        private readonly int _fromRow;
        private readonly int _fromColumn;
        private readonly int _toRow;
        private readonly int _toColumn;

        internal Range(ExcelWorksheet sheet, int fromRow, int fromColumn, int toRow, int toColumn)
        {
            _sheet = sheet;
            _fromRow = fromRow;
            _fromColumn = fromColumn;
            _toRow = toRow;
            _toColumn = toColumn;
        }

        /// <summary>
        /// 範囲内のセル(行・列は範囲の左上から1)
        /// </summary>
        public Range this[int row, int column] => new Range(_sheet, _fromRow + row - 1, _fromColumn + column - 1, _fromRow + row - 1, _fromColumn + column - 1);

        public int Column => _fromColumn;

        /// <summary>
        /// 範囲の行(Countは行数)
        /// </summary>
        public Range Rows => new Range(_sheet, _fromRow, _fromColumn, _toRow, _fromColumn);

        public int Count => (_toRow - _fromRow + 1) * (_toColumn - _fromColumn + 1);

        /// <summary>
        /// 左上のセルの値(空ならnull)
        /// </summary>
        public dynamic Value
        {
            get { return _sheet.Cells[_fromRow, _fromColumn].Value; }
            set { _sheet.Cells[_fromRow, _fromColumn].Value = value; }
        }

        /// <summary>
        /// 値の一部に文字列を含む最初のセルを行順に探す。無ければnull
        /// </summary>
        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder,
            XlSearchDirection SearchDirection, object MatchCase, object MatchByte, object SearchFormat)
        {
            if (_sheet.Dimension == null)
            {
                return null;
            }
            string what = What.ToString();
            for (int row = System.Math.Max(_fromRow, _sheet.Dimension.Start.Row); row <= System.Math.Min(_toRow, _sheet.Dimension.End.Row); row++)
            {
                for (int column = System.Math.Max(_fromColumn, _sheet.Dimension.Start.Column); column <= System.Math.Min(_toColumn, _sheet.Dimension.End.Column); column++)
                {
                    // This is always a case-sensitive part match, scanned by rows from the range's
                    // top-left, whatever LookAt, MatchCase, SearchOrder or After say. Excel
                    // honours those arguments and starts searching after the After cell.
                    if (_sheet.Cells[row, column].Text.Contains(what))
                    {
                        return new Range(_sheet, row, column, row, column);
                    }
                }
            }
            return null;
        }
    }
}
