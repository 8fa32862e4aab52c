// Plain stand-in for Excel's interop assembly, which no registry serves and whose host program
// can't run here. It holds only what ExportToExcel uses and keeps what it is given in memory.
// On a machine with Office, the real Microsoft.Office.Interop.Excel takes its place.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
    }

    public class Application : _Application
    {
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks : List<_Workbook>
    {
        public _Workbook Add()
        {
            var workbook = new Workbook();
            Add(workbook);
            return workbook;
        }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
    }

    class Workbook : _Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();
    }

    public class Sheets : List<_Worksheet>
    {
        public object Add()
        {
            var worksheet = new Worksheet();
            Insert(0, worksheet);
            return worksheet;
        }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
    }

    class Worksheet : _Worksheet
    {
        public string Name { get; set; }
        public Range Cells { get; } = new Range();
    }

    public class Range : Dictionary<(int, int), object>
    {
        public object this[object row, object column]
        {
            set { this[((int)row, (int)column)] = value; }
        }
    }
}
