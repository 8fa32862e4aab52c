/*
 * Copies a WPF DataGrid into Excel by starting one visible Excel instance and workbook on the
 * first export. One worksheet per tab is kept in fields, so repeat exports write to the same
 * sheet. Headers go to row 1, and item values, read by reflection through each column's binding
 * path, fill the rows below.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LanveVo.model
{
    class ExportToExcel
    {

        public Excel._Application app = null;
        public Excel._Workbook workbook = null;
        public Excel._Worksheet installsWorksheet = null;
        public Excel._Worksheet servicesWorksheet = null;

        /// <summary>
        /// Writes the grid's column headers and each row's bound values into the tab's worksheet.
        /// The Excel application and its workbook are created on first use and kept.
        /// </summary>
        public void Export(DataGrid grid, string sheetName)
        {
            if (app == null)
            {
                app = new Excel.Application();
                app.Visible = true;
                workbook = app.Workbooks.Add();
            }
            Excel._Worksheet worksheet = sheetName == "Installations" ? installsWorksheet : servicesWorksheet;
            if (worksheet == null)
            {
                worksheet = (Excel._Worksheet)workbook.Worksheets.Add();
                worksheet.Name = sheetName;
                if (sheetName == "Installations")
                    installsWorksheet = worksheet;
                else
                    servicesWorksheet = worksheet;
            }
            for (int col = 0; col < grid.Columns.Count; col++)
            {
                worksheet.Cells[1, col + 1] = grid.Columns[col].Header;
                // Each column must be a bound column whose binding path is a plain property name
                // of the row item, because GetProperty takes the path as one name.
                string path = ((Binding)((DataGridBoundColumn)grid.Columns[col]).Binding).Path.Path;
                for (int row = 0; row < grid.Items.Count; row++)
                {
                    object item = grid.Items[row];
                    // Item n goes to row n+2, so three items fill rows 2 to 4.
                    worksheet.Cells[row + 2, col + 1] = item.GetType().GetProperty(path).GetValue(item);
                }
            }
        }
    }
}
