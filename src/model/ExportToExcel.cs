using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;
using System.Windows.Controls;

namespace LanveVo.model
{
    /// <summary>
    /// Holds the Excel interop objects for the export.
    /// </summary>
    class ExportToExcel
    {

        public Excel._Application app = null;
        public Excel._Workbook workbook = null;
        public Excel._Worksheet installsWorksheet = null;
        public Excel._Worksheet servicesWorksheet = null;
    }
}
