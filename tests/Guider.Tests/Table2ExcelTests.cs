using System;
using System.Data;
using System.IO;
using System.Linq;
using Table2Excel;
using Xunit;

public class Table2ExcelTests
{
    /// <summary>
    /// Reads count 16-bit values starting at byte offset from, in the machine's byte order.
    /// </summary>
    static short[] Shorts(byte[] bytes, int from, int count)
    {
        return Enumerable.Range(0, count).Select(i => BitConverter.ToInt16(bytes, from + 2 * i)).ToArray();
    }

    [Fact]
    public void ExcelWriterWritesTheRecordsOfEachCell()
    {
        string path = Path.GetTempFileName();
        var writer = new ExcelWriter(path);
        writer.BeginWrite();
        writer.WriteString(1, 2, "ab");
        writer.WriteNumber(3, 4, 1.5);
        writer.EndWrite();

        byte[] bytes = File.ReadAllBytes(path);
        File.Delete(path);
        // Total length is 12 + 14 + 18 + 4 = 48 bytes. The label record is 14 bytes: a 4-byte
        // header plus 10 payload bytes. The number record is 18 bytes: a 4-byte header plus 14
        // payload bytes. The closing record is 4 bytes.
        Assert.Equal(12 + 14 + 18 + 4, bytes.Length);
        Assert.Equal(new short[] { 0x809, 8, 0, 0x10, 0, 0 }, Shorts(bytes, 0, 6));
        // LABEL: row 1, column 2, length 8 + 2, then the text's length and bytes.
        Assert.Equal(new short[] { 0x204, 10, 1, 2, 0, 2 }, Shorts(bytes, 12, 6));
        // The label record starts at 12 and its six shorts end at 24, where the two text bytes
        // begin.
        Assert.Equal(new[] { (byte)'a', (byte)'b' }, bytes.Skip(24).Take(2).ToArray());
        // NUMBER: row 3, column 4, length 14, then the double.
        Assert.Equal(new short[] { 0x203, 14, 3, 4, 0 }, Shorts(bytes, 26, 5));
        // The number record starts at 26. Its header and its row, column and format shorts take 10
        // bytes, so the double sits at 36.
        Assert.Equal(1.5, BitConverter.ToDouble(bytes, 36));
        // The closing record starts at 36 + 8 = 44.
        Assert.Equal(new short[] { 0x0A, 0 }, Shorts(bytes, 44, 2));
    }

    [Fact]
    public void ExcelWriterReplacesALongerFileThatWasThere()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[100]);
        var writer = new ExcelWriter(path);
        writer.BeginWrite();
        writer.EndWrite();

        // Only the 12-byte opening record and the 4-byte closing record remain, so the 100 old
        // bytes were cut off.
        Assert.Equal(12 + 4, new FileInfo(path).Length);
        File.Delete(path);
    }

    [Fact]
    public void TransformSavesTheColumnNamesAndTheRowsBelowThem()
    {
        var table = new DataTable();
        table.Columns.Add("Name");
        table.Columns.Add("In");
        table.Rows.Add("BL", "16");
        table.Rows.Add("BHA", "32");
        string path = Path.GetTempFileName();

        // The stand-in's objects are no COM objects, so the release in Transform's finally throws.
        Assert.Throws<ArgumentException>(() => new Transform(path, table, "Curves"));

        Assert.Equal(new[] { "Name\tIn", "BL\t16", "BHA\t32" }, File.ReadAllLines(path));
        File.Delete(path);
    }
}
