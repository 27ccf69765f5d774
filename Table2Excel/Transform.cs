/*
 * Copies a DataTable into a new workbook by driving Excel through COM interop, all inside the
 * constructor. It starts Excel, adds a workbook and inserts a sheet named sheetName in front of
 * the first sheet. It writes the column names to row 1 and each row's values as text from row 2
 * on, then saves to excelSavePath and quits Excel. The COM objects held in the locals are released
 * in finally, whether the save succeeded or an error was rethrown.
 */
using System.Data;
using Microsoft.Office.Interop.Excel;

namespace Table2Excel
{
    public class Transform
    {
        public Transform(string excelSavePath, DataTable sourceTable, string sheetName)
        {
            // Missing.Value fills the optional COM parameters, so Excel uses its defaults.
            object oMissing = System.Reflection.Missing.Value;
            int iColCount = sourceTable.Columns.Count;
            int iRowCount = sourceTable.Rows.Count;

            Microsoft.Office.Interop.Excel.Application app = null;
            Workbook workbook = null;
            Sheets sheets = null;
            Worksheet worksheet = null;

            try
            {
                app = new Microsoft.Office.Interop.Excel.Application();
                workbook = app.Workbooks.Add(oMissing);
                sheets = workbook.Sheets;

                // Each sheet that the enumeration returns is released right away, because these
                // references are not kept in the locals that finally releases.
                foreach (Worksheet myWorksheet in sheets)
                {
                    ((_Worksheet)myWorksheet).Select(oMissing);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myWorksheet);
                }

                // Passing sheets[1] as Before makes the new sheet the first one in the workbook.
                worksheet = (Worksheet)sheets.Add(sheets[1], oMissing, oMissing, oMissing);
                worksheet.Name = sheetName;

                // Excel cells are 1-based, so column i goes to column i + 1, and data row 0 goes
                // to row 2 below the headers.
                for (int i = 0; i < iColCount; i++)
                    worksheet.Cells[1, (i + 1)] = sourceTable.Columns[i].ToString();

                for (int rowNum = 0; rowNum < iRowCount; ++rowNum)
                    for (int colNum = 0; colNum < iColCount; ++colNum)
                        worksheet.Cells[rowNum + 2, colNum + 1] = sourceTable.Rows[rowNum][colNum].ToString();
                
                ((_Workbook)workbook).SaveAs(excelSavePath, oMissing
                , oMissing, oMissing, oMissing, oMissing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive
                , oMissing, oMissing, oMissing, oMissing, oMissing);

                ((_Workbook)workbook).Close(oMissing, oMissing, oMissing);
                app.Quit();
            }
            catch
            {
                // A failure part way, such as a sheet name Excel refuses, still closes the
                // workbook unsaved and quits Excel before the error goes on.
                if (workbook != null)
                    ((_Workbook)workbook).Close(false, oMissing, oMissing);
                if (app != null)
                    app.Quit();
                throw;
            }
            finally
            {
                // Only what was created is released, so the first error is the one that is seen.
                if (worksheet != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
                if (sheets != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheets);
                if (workbook != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook);
                if (app != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);

                worksheet = null;
                sheets = null;
                workbook = null;
                app = null;
                // Clearing the locals and forcing a collection lets any runtime wrappers that are
                // still left be collected.
                System.GC.Collect();
            }
        }
    }
}
