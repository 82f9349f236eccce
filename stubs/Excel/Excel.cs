// Stand-in for the spreadsheet program's interop assembly (Microsoft.Office.Interop.Excel), which
// is a host program that is not served here. It holds only the members that src/Network.cs calls
// and hands the real work, opening and reading an .xlsx file, to ClosedXML.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlMacintosh = 1,
        xlWindows = 2,
        xlMSDOS = 3
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// Opens the named file; a missing or unreadable file throws, as the real program does.
        /// The other arguments only matter to the real program.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            return new Workbook(new XLWorkbook(Filename));
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook _workbook;

        internal Workbook(XLWorkbook workbook)
        {
            _workbook = workbook;
            Sheets = new Sheets(workbook);
        }

        public Sheets Sheets { get; }

        public void Close(object SaveChanges)
        {
            _workbook.Dispose();
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook _workbook;

        internal Sheets(XLWorkbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _workbook.Worksheets.Count;

        /// <summary>
        /// Sheets are numbered from 1, as in the real program.
        /// </summary>
        public object this[object index] => new Worksheet(_workbook.Worksheet((int)index));
    }

    public class Worksheet
    {
        private readonly IXLWorksheet _sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string Name => _sheet.Name;

        /// <summary>
        /// From the first to the last cell that holds a value; an empty sheet gives A1 alone.
        /// </summary>
        public Range UsedRange => new Range(_sheet.RangeUsed() ?? _sheet.Range("A1"));

        public Range Cells => new Range(_sheet.AsRange());
    }

    public class Range
    {
        private readonly IXLRange _range;
        private readonly int _count;

        internal Range(IXLRange range, int count = 1)
        {
            _range = range;
            _count = count;
        }

        public Range Rows => new Range(_range, _range.RowCount());

        public Range Columns => new Range(_range, _range.ColumnCount());

        public int Count => _count;

        /// <summary>
        /// The cell at a 1-based row and column of this range.
        /// </summary>
        public object this[object row, object column] => new Range(_range.Cell((int)row, (int)column).AsRange());

        /// <summary>
        /// The value of the range's first cell, read as Value[Type.Missing]: null when empty, a
        /// double for a number, else its text.
        /// </summary>
        public RangeValue Value => new RangeValue(_range.FirstCell().Value);
    }

    public class RangeValue
    {
        private readonly XLCellValue _value;

        internal RangeValue(XLCellValue value)
        {
            _value = value;
        }

        public object this[object rangeValueDataType] =>
            _value.IsBlank ? null : _value.IsNumber ? _value.GetNumber() : (object)_value.ToString();
    }
}
