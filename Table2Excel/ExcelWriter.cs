/*
 * Writes a spreadsheet file as a raw stream of records made of 16-bit values, which BitConverter
 * turns into bytes in the machine's byte order and writes to a FileStream opened by the
 * constructor. Calls must go BeginWrite first, then any WriteNumber and WriteString calls, then
 * EndWrite. EndWrite writes the closing record and closes the stream, so no write works after it.
 */
using System;
using System.Text;
using System.IO;

namespace Table2Excel
{
    public class ExcelWriter
    {
        /// <summary>
        /// 文件写入
        /// </summary>
        private FileStream writer;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="strPath">Excel文件物理路径</param>
        public ExcelWriter(string strPath)
        {
            // FileMode.Create replaces any file that already exists at the path.
            writer = new FileStream(strPath, FileMode.Create);
        }
        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="values">写入内容</param>
        private void writeFile(short[] values)
        {
            foreach (short value in values)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                writer.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// 开始写入
        /// </summary>
        public void BeginWrite()
        {
            writeFile(new short[] { 0x809, 0x8, 0x0, 0x10, 0x0, 0x0 });
        }
        /// <summary>
        /// 结束写入
        /// </summary>
        public void EndWrite()
        {
            writeFile(new short[] { 0x0A, 0x00 });
            writer.Close();
        }

        /// <summary>
        /// 写入浮点类型
        /// </summary>
        /// <param name="x">行索引</param>
        /// <param name="y">列索引</param>
        /// <param name="value">单元格内容</param>
        public void WriteNumber(short x, short y, double value)
        {
            // The length 14 counts the three shorts after it (6 bytes) plus the 8-byte double
            // written below.
            writeFile(new short[] { 0x0203, 14, x, y, 0x00 });
            byte[] bytes = System.BitConverter.GetBytes(value);
            writer.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 写入字符串类型
        /// </summary>
        /// <param name="x">行索引</param>
        /// <param name="y">列索引</param>
        /// <param name="value">单元格内容</param>
        public void WriteString(short x, short y, string value)
        {
            byte[] bytes = System.Text.Encoding.Default.GetBytes(value);
            // The length counts x, y, 0 and the byte count (8 bytes) plus the string's bytes, so a
            // 5-byte string gives 13. It uses the encoded byte count, not the character count.
            writeFile(new short[] { 0x0204, (short)(bytes.Length + 8), x, y, 0x00, (short)bytes.Length });
            writer.Write(bytes, 0, bytes.Length);
        }
    }
}
