/*
 * Converts between structs and raw byte arrays by marshalling through a temporary block of
 * unmanaged memory. A struct is laid out with Marshal.StructureToPtr and copied out, and bytes are
 * copied in and read back with Marshal.PtrToStructure. UnfixedLengthStructToBytes builds bytes for
 * a struct whose fields may be variable-length arrays. It serializes each public field in turn and
 * appends the pieces with CombineBytes. All methods are static and keep no state between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Dormenia.Common
{
    public class StructArrayConvert
    {
        /// <summary>
        /// 将一个结构体转化为byte数组
        /// </summary>
        /// <param name="structObj">要转换的结构体</param>
        /// <returns>转换后的byte数组</returns>
        public static byte[] StructToBytes(Object structObj)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(structObj);

            /*在非托管内存中分配结构体的大小,返回指向所分配内存的指针
             * Marshal.AllocHGlobal(int32) : using System.Runtime.InteropServices
             * */
            IntPtr structPtr = Marshal.AllocHGlobal(size);


            //创建byte数组,用于存储转换后的新的结构体的值
            byte[] bytes = new byte[size];

            //将一个托管对象复制到一个非托管块上,orignated from (Object->IntPtr): using System.Runtime.InteropServices
            Marshal.StructureToPtr(structObj, structPtr, false);

            //copy unmanaged data blocks at structPtr into managed data blocks from originated structObj
            Marshal.Copy(structPtr, bytes, 0, size);

            //写完后，要释放内存 ，避免泄漏
            Marshal.FreeHGlobal(structPtr);

            // For a type that does not override ToString this is its full type name, so a
            // HandShakeWithEncoderStructure1 gets the byte at offset 6 forced to 1 after
            // marshalling, whatever its field held; the struct must then be at least 7 bytes long
            // or the index throws.
            if (structObj.ToString().Contains("HandShakeWithEncoderStructure1"))
            {
                bytes[6] = 0x01;
            }

            return bytes;
        }

        /// <summary>
        /// 将一个byte数组转换成一个结构体
        /// </summary>
        /// <param name="bytes">byte数组</param>
        /// <param name="type">结构体类型</param>
        /// <returns>转换后的结构体</returns>
        public static object BytesToStuct(byte[] bytes, Type type)
        {
            // Reads from index 0; returns null when the array is shorter than the type's
            // marshalled size.
            return BytesToStuct(bytes, 0, type);
        }

        /// <summary>
        /// 将一个byte数组转换成一个结构体
        /// </summary>
        /// <param name="bytes">byte数组</param>
        /// <param name="startIndex">开始转换的位置</param>
        /// <param name="type">结构体类型</param>
        /// <returns>转换后的结构体</returns>
        public static object BytesToStuct(byte[] bytes, int startIndex, Type type)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(type);
            //byte数组长度小于结构体的大小
            if (size > bytes.Length - startIndex)
            {
                //返回空
                return null;
            }
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将byte数组拷贝到分配好的内存空间
            Marshal.Copy(bytes, startIndex, structPtr, size);
            //将内存空间转换为目标结构体
            object obj = Marshal.PtrToStructure(structPtr, type);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回结构体
            return obj;
        }

        /// <summary>
        /// 让byte数组的任意索引开始进行控制
        /// </summary>
        /// <param name="bytSource"></param>
        /// <param name="bytTag"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static byte[] BytesCopy(byte[] bytSource, byte[] bytTag, int startIndex, int size)
        {
            // Copies the first size bytes of bytSource into bytTag from startIndex on and returns
            // that same bytTag array, now changed. For example, source {1,2,3}, a 5-byte tag,
            // startIndex 2 and size 3 leave the tag as {t0,t1,1,2,3}. Any exception, such as a
            // source shorter than size or a tag too short from startIndex, yields null instead.
            try
            {
                IntPtr structPtr = IntPtr.Zero;
                structPtr = Marshal.AllocHGlobal(size);
                Marshal.Copy(bytSource, 0, structPtr, size);
                Marshal.Copy(structPtr, bytTag, startIndex, size);
                Marshal.FreeHGlobal(structPtr);
                return bytTag;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 将一个byte数组转换成一个结构体
        /// </summary>
        /// <param name="structObj">byte数组</param>
        /// <param name="startIndex">开始转换的位置</param>
        /// <param name="size"></param>
        /// <param name="type">结构体类型</param>
        /// <returns>转换后的结构体</returns>
        public static Object BytesToStruct(byte[] structObj, int startIndex, int size, Type type)
        {
            // Unlike BytesToStuct, the byte count comes from the caller rather than the type and
            // no length check is made here, so a range past the end of the array throws from
            // Marshal.Copy instead of returning null.
            IntPtr structPtr = IntPtr.Zero;
            structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(structObj, startIndex, structPtr, size);
            Object obj = Marshal.PtrToStructure(structPtr, type);
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }

        public static byte[] UnfixedLengthStructToBytes(Object structObj)
        {
            byte[] content = new byte[0];
            byte[] byteValue = null;
            // Only public instance fields are serialized, each appended in the order GetFields
            // returns them.
            FieldInfo[] fieldInfoArr = structObj.GetType().GetFields();
            foreach (FieldInfo fi in fieldInfoArr)
            {
                // Each field becomes bytes by its type. A sequential-layout type with a nonzero
                // explicit StructLayout Size is marshalled whole, a byte gives one byte, a 16-bit
                // integer two bytes and an int four bytes, via BitConverter in the machine's byte
                // order. A 16-bit value goes through Convert.ToInt32 and a cast to UInt16, so
                // short -2 is written as 0xFFFE, i.e. FE FF on a little-endian machine.
                if (fi.FieldType.IsLayoutSequential && fi.FieldType.StructLayoutAttribute.Size > 0)
                    byteValue = StructToBytes(fi.GetValue(structObj));
                else if (fi.FieldType == typeof(byte))
                    byteValue = new byte[] { (byte)fi.GetValue(structObj) };
                else if (fi.FieldType == typeof(UInt16) || fi.FieldType == typeof(short) || fi.FieldType == typeof(Int16))
                    byteValue = BitConverter.GetBytes((UInt16)Convert.ToInt32(fi.GetValue(structObj)));
                else if (fi.FieldType == typeof(int) || fi.FieldType == typeof(Int32))
                    byteValue = BitConverter.GetBytes((int)fi.GetValue(structObj));
                else if (fi.FieldType.IsArray == true)
                {
                    Object value = fi.GetValue(structObj);
                    if (value != null)
                    {
                        if (fi.FieldType == typeof(Byte[]))
                        {
                            // A byte[] is appended as it is, so its length alone sets how many
                            // bytes it adds; an empty array adds none.
                            byteValue = (Byte[])value;
                        }
                        else
                        {
                            // Any other array is treated as an array of marshallable structs: each
                            // element is marshalled and appended in index order.
                            Array arr = (Array)value;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                byteValue = StructToBytes(arr.GetValue(i));
                                content = CombineBytes(content, byteValue);

                            }
                            // Skips the shared append below, which would otherwise add the last
                            // element's bytes a second time.
                            continue;
                        }
                    }
                    else
                    {
                        // A null array field adds no bytes; without this continue the append below
                        // would repeat byteValue left over from the previous field.
                        continue;
                    }
                }
                // A field of any type not matched above is marshalled through StructToBytes,
                // which throws if the type cannot be marshalled.
                else
                    byteValue = StructToBytes(fi.GetValue(structObj));
                // Each append allocates a new array holding everything so far plus this field's
                // bytes.
                content = CombineBytes(content, byteValue);
            }
            // The pieces lie back to back with no separators or lengths; a struct with no public
            // fields gives an empty array.
            return content;
        }


        /// <summary>
        /// Returns a new array of b1 followed by b2, e.g. {1,2} and {3} give {1,2,3}; neither input
        /// is changed.
        /// </summary>
        private static byte[] CombineBytes(byte[] b1, byte[] b2)
        {
            byte[] bytes = new byte[b1.Length + b2.Length];
            Array.Copy(b1, 0, bytes, 0, b1.Length);
            Array.Copy(b2, 0, bytes, b1.Length, b2.Length);
            return bytes;
        }
    }
}
