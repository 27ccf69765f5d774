// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel), with only what
// Table2Excel.Transform calls. Workbooks live in memory; SaveAs writes the first sheet's cells to
// the path as text, one line per row, tab between cells. Its objects are plain .NET objects, not
// COM objects, so Marshal.ReleaseComObject refuses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3,
    }

    public class Application
    {
        private readonly Workbooks workbooks = new Workbooks();
        public Workbooks Workbooks { get { return workbooks; } }
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>A new workbook has no sheets.</summary>
        public Workbook Add(object Template)
        {
            // This stub's new workbook has no sheets, unlike Excel, whose new workbook always
            // holds at least one.
            return new Workbook();
        }
    }

    public interface _Workbook
    {
        Sheets Sheets { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode,
            object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public class Workbook : _Workbook
    {
        private readonly Sheets sheets = new Sheets();
        public Sheets Sheets { get { return sheets; } }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode,
            object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            var sheet = sheets[1] as Worksheet;
            var lines = sheet == null ? new string[0] : sheet.Cells.ToLines();
            File.WriteAllLines((string)Filename, lines);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> list = new List<Worksheet>();

        /// <summary>1-based, as in Excel; a missing sheet reads as null.</summary>
        public object this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                // A missing index gives null in this stub, unlike Excel, which throws.
                return i >= 1 && i <= list.Count ? list[i - 1] : null;
            }
        }

        /// <summary>Puts the new sheet before Before, or first when Before is null.</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            var sheet = new Worksheet();
            int at = list.IndexOf(Before as Worksheet);
            // When Before and After are both omitted, Excel puts the new sheet before the active
            // sheet. This stub puts it first and ignores After and Count.
            list.Insert(at < 0 ? 0 : at, sheet);
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
        void Select(object Replace);
    }

    public class Worksheet : _Worksheet
    {
        private readonly Range cells = new Range();
        public string Name { get; set; }
        public Range Cells { get { return cells; } }
        public void Select(object Replace)
        {
        }
    }

    public class Range
    {
        private readonly Dictionary<Tuple<int, int>, object> values = new Dictionary<Tuple<int, int>, object>();

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                object value;
                values.TryGetValue(Key(RowIndex, ColumnIndex), out value);
                return value;
            }
            set { values[Key(RowIndex, ColumnIndex)] = value; }
        }

        internal string[] ToLines()
        {
            if (values.Count == 0)
                return new string[0];
            int rows = values.Keys.Max(k => k.Item1);
            int cols = values.Keys.Max(k => k.Item2);
            return Enumerable.Range(1, rows)
                .Select(r => string.Join("\t", Enumerable.Range(1, cols).Select(c => Convert.ToString(this[r, c]))))
                .ToArray();
        }

        private static Tuple<int, int> Key(object row, object column)
        {
            return Tuple.Create(Convert.ToInt32(row), Convert.ToInt32(column));
        }
    }
}
