/*
 * Serializes message objects to bytes and back by reflection. Write and Read recurse in step over
 * the same field list from GetFields, and GetSize supplies the fixed length of strings and arrays.
 * Bytes therefore round-trip only when both sides use identical class definitions, because nothing
 * on the wire names a field or records a length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace New.PokerUtil
{
    /// <summary>
    /// 消息结构与字节数组互转：按声明顺序（基类在前）读写公共字段，本机字节序，
    /// 字符串UTF-8并补0到MyAttribute的长度，数组为MyAttribute个元素，消息类型的字段内联。
    /// </summary>
    public class XConvert
    {
        public static byte[] ToByte(object obj)
        {
            MemoryStream stream = new MemoryStream();
            // The top-level call passes size 0, so a bare string or array given as obj writes
            // nothing; only fields carry a My size.
            Write(new BinaryWriter(stream), obj.GetType(), obj, 0);
            return stream.ToArray();
        }

        public static T ToObject<T>(byte[] pData)
        {
            int iOffset = 0;
            return ToObject<T>(pData, ref iOffset);
        }

        /// <summary>
        /// 从iOffset开始读，读完后iOffset移到读过的数据之后
        /// </summary>
        public static T ToObject<T>(byte[] pData, ref int iOffset)
        {
            // The stream is a view starting at iOffset, so its Position counts from there; for
            // example, a 16-byte record read at offset 4 leaves iOffset at 20.
            BinaryReader reader = new BinaryReader(new MemoryStream(pData, iOffset, pData.Length - iOffset));
            T obj = (T)Read(reader, typeof(T), 0);
            iOffset += (int)reader.BaseStream.Position;
            return obj;
        }

        private static IEnumerable<FieldInfo> GetFields(Type type)
        {
            // Recursion stops at object for classes and at ValueType for structs; DeclaredOnly
            // keeps inherited fields from being listed twice, and Concat puts the base class's
            // fields first.
            if (type == typeof(object) || type == typeof(ValueType)) return Enumerable.Empty<FieldInfo>();
            return GetFields(type.BaseType).Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
        }

        /// <summary>
        /// 字符串和数组的长度取自MyAttribute，其它字段为0
        /// </summary>
        private static int GetSize(FieldInfo field)
        {
            if (field.FieldType != typeof(string) && !field.FieldType.IsArray)
            {
                return 0;
            }
            MyAttribute attr = (MyAttribute)Attribute.GetCustomAttribute(field, typeof(MyAttribute));
            if (attr == null)
            {
                throw new ArgumentException(field.DeclaringType.Name + "." + field.Name + " needs [My(size)]");
            }
            return attr.SizeConst;
        }

        private static void Write(BinaryWriter writer, Type type, object value, int iSize)
        {
            if (type == typeof(string))
            {
                byte[] bytes = Encoding.UTF8.GetBytes((string)value ?? "");
                // Array.Resize pads with zero bytes or truncates; text of exactly iSize bytes
                // leaves no zero terminator, and Read then decodes all iSize bytes.
                Array.Resize(ref bytes, iSize);
                writer.Write(bytes);
            }
            else if (type.IsArray)
            {
                Array array = (Array)value;
                Type elementType = type.GetElementType();
                for (int i = 0; i < iSize; i++)
                {
                    // Missing or out-of-range elements are written as null, which becomes 0 for
                    // numbers and empty text for strings.
                    Write(writer, elementType, array != null && i < array.Length ? array.GetValue(i) : null, 0);
                }
            }
            else if (type.IsPrimitive || type.IsEnum)
            {
                Type primitive = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                object number = Convert.ChangeType(value ?? Activator.CreateInstance(primitive), primitive);
                // The Write overload is chosen by the exact field type, so a byte writes 1 byte, a
                // UInt16 2 and an int 4, in the little-endian order BinaryWriter always uses.
                writer.GetType().GetMethod("Write", new Type[] { primitive }).Invoke(writer, new object[] { number });
            }
            else
            {
                // A null nested structure is written as a newly constructed one, with its default
                // field values.
                object obj = value ?? Activator.CreateInstance(type);
                foreach (FieldInfo field in GetFields(type))
                {
                    Write(writer, field.FieldType, field.GetValue(obj), GetSize(field));
                }
            }
        }

        private static object Read(BinaryReader reader, Type type, int iSize)
        {
            if (type == typeof(string))
            {
                // Past the end of the data, ReadBytes returns fewer than iSize bytes instead of
                // throwing, while the number reads below throw EndOfStreamException.
                byte[] bytes = reader.ReadBytes(iSize);
                int iEnd = Array.IndexOf(bytes, (byte)0);
                return Encoding.UTF8.GetString(bytes, 0, iEnd < 0 ? bytes.Length : iEnd);
            }
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), iSize);
                for (int i = 0; i < iSize; i++)
                {
                    array.SetValue(Read(reader, type.GetElementType(), 0), i);
                }
                return array;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                Type primitive = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                // The method name comes from the type name: Int32 calls ReadInt32, and SByte calls
                // ReadSByte.
                object number = reader.GetType().GetMethod("Read" + primitive.Name).Invoke(reader, null);
                return type.IsEnum ? Enum.ToObject(type, number) : number;
            }
            object obj = Activator.CreateInstance(type);
            foreach (FieldInfo field in GetFields(type))
            {
                field.SetValue(obj, Read(reader, field.FieldType, GetSize(field)));
            }
            return obj;
        }
    }
}
