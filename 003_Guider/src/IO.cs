using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Guider
{
    class IO
    {
        public static object Import(String fileName)
        {
            object source = null;
            FileStream fsr = new FileStream(fileName, FileMode.Open);
            Byte b;
            for (int i = 0; i < fsr.Length; ++i)
            {
                fsr.Seek(i, SeekOrigin.Begin);
                b = ((Byte)fsr.ReadByte());
                fsr.Seek(i, SeekOrigin.Begin);
                fsr.WriteByte(((Byte)(~b)));
            }
            fsr.Seek(0, SeekOrigin.Begin);
            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                source = bf.Deserialize(fsr);
            }
            catch
            {
            }
            for (int i = 0; i < fsr.Length; ++i)
            {
                fsr.Seek(i, SeekOrigin.Begin);
                b = ((Byte)fsr.ReadByte());
                fsr.Seek(i, SeekOrigin.Begin);
                fsr.WriteByte(((Byte)(~b)));
            }
            fsr.Close();
            return source;
        }

        public static void Export(Object source,String fileName){
            FileStream fsw = new FileStream(fileName, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fsw, source);
            Byte b;
            for (int i = 0; i < fsw.Length; ++i)
            {
                fsw.Seek(i, SeekOrigin.Begin);
                b = ((Byte)fsw.ReadByte());
                fsw.Seek(i, SeekOrigin.Begin);
                fsw.WriteByte(((Byte)(~b)));
            }
            fsw.Flush();
            fsw.Close();
        }
    }
}
