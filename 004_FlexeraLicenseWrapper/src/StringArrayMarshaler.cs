/*
 * Custom marshaler named by NativeMethods.FNEWGenerateCapabilityRequest: passes a managed array of
 * character arrays to the native library as an array of pointers to null-terminated ANSI strings.
 */
using System;
using System.Runtime.InteropServices;

namespace FlexeraLicenseWrapper
{
    internal class StringArrayMarshaler : ICustomMarshaler
    {
        private static readonly StringArrayMarshaler Instance = new StringArrayMarshaler();

        private int _count;

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return Instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            char[][] strings = (char[][])managedObj;
            _count = strings.Length;
            IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * Math.Max(_count, 1));
            for (int i = 0; i < _count; i++)
            {
                Marshal.WriteIntPtr(array, i * IntPtr.Size, Marshal.StringToHGlobalAnsi(new string(strings[i])));
            }
            return array;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            for (int i = 0; i < _count; i++)
            {
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(pNativeData, i * IntPtr.Size));
            }
            Marshal.FreeHGlobal(pNativeData);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException();
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
