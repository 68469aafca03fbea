// Stand-in for the Util helpers of Suprema's BioStar 2 SDK binding.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SupremaFirmware2DeviceConnector
{
    public static class Util
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1);

        public static double ConvertToUnixTimestamp(DateTime date)
        {
            return (date - epoch).TotalSeconds;
        }

        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            return epoch.AddSeconds(timestamp);
        }

        //a zeroed structure whose fixed-size arrays are allocated
        public static T AllocateStructure<T>()
        {
            return ConvertTo<T>(new byte[Marshal.SizeOf(typeof(T))]);
        }

        public static T[] AllocateStructureArray<T>(int count)
        {
            T[] array = new T[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = AllocateStructure<T>();
            }
            return array;
        }

        public static T ConvertTo<T>(byte[] bytes)
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static bool LoadBinary(string path, out IntPtr ptr, out uint size)
        {
            ptr = IntPtr.Zero;
            size = 0;
            if (!File.Exists(path))
            {
                return false;
            }
            byte[] bytes = File.ReadAllBytes(path);
            ptr = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            size = (uint)bytes.Length;
            return true;
        }

        public static void CopyMemory(IntPtr dest, IntPtr src, uint count)
        {
            byte[] bytes = new byte[count];
            Marshal.Copy(src, bytes, 0, (int)count);
            Marshal.Copy(bytes, 0, dest, (int)count);
        }
    }
}
