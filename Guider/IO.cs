/*
 * Saves an object to a file with BinaryFormatter and loads it back, with every byte bitwise
 * inverted on disk. Export serializes straight into the file and then inverts it in place. Import
 * reads the whole file into memory, inverts it there, and deserializes through SavedSetBinder,
 * which limits which types can be created. Inverting twice restores each byte, so Import reverses
 * Export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Guider
{
    class IO
    {
        public static object Import(String fileName)
        {
            object source = null;
            // The bytes are inverted back in memory, so the file itself is only read.
            MemoryStream fsr = new MemoryStream(File.ReadAllBytes(fileName));
            Byte b;
            // Each byte is read, the stream is rewound to it, and its complement is written back:
            // one seek pair per byte.
            for (int i = 0; i < fsr.Length; ++i)
            {
                fsr.Seek(i, SeekOrigin.Begin);
                b = ((Byte)fsr.ReadByte());
                fsr.Seek(i, SeekOrigin.Begin);
                fsr.WriteByte(((Byte)(~b)));
            }
            fsr.Seek(0, SeekOrigin.Begin);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new SavedSetBinder();
            // A failed read, such as a type the binder rejects or a corrupt file, is swallowed,
            // and Import returns null.
            try
            {
                source = bf.Deserialize(fsr);
            }
            catch
            {
            }
            fsr.Close();
            return source;
        }

        public static void Export(Object source,String fileName){
            // FileMode.Create truncates an existing file, so an older, longer save leaves no
            // trailing bytes.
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

    /// <summary>
    /// Lets Import bring back only what Export writes: the dictionary of curves, their metas and
    /// their status. Any other type stops the import.
    /// </summary>
    class SavedSetBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            // An array passes when its element type passes, so an IMeta[] is judged by its element
            // type.
            Type item = type != null && type.IsArray ? type.GetElementType() : type;
            if (item != null && (typeof(IMeta).IsAssignableFrom(item) || item == typeof(DataFormat.Status)
                || item == typeof(Dictionary<string, Object>) || item == typeof(KeyValuePair<string, Object>)
                || item == EqualityComparer<string>.Default.GetType()))
                return type;
            // A name that Type.GetType cannot resolve gives null and also reaches this throw.
            throw new SerializationException("Not a saved set: " + typeName);
        }
    }
}
