/*
 * Declares kernel32 entry points for reading resources out of a module file. The module is loaded
 * with LoadLibraryEx, for example with LOAD_LIBRARY_AS_DATAFILE so that none of its code runs.
 * FindResource, LoadResource and LockResource then yield a pointer to the data, SizeofResource
 * gives its length, and FreeLibrary releases the module.
 */
namespace Torralia.Unmanaged
{
    using System;
    using System.Runtime.InteropServices;

    internal static class Kernel32
    {
        [DllImport("kernel32")]
        internal static extern IntPtr LoadLibraryEx(string lpLibFileName, IntPtr hFile, int dwFlags);

        [DllImport("kernel32")]
        internal static extern int FreeLibrary(IntPtr hLibModule);

        [DllImport("kernel32")]
        internal static extern IntPtr FindResource(IntPtr hInstance, string lpName, IntPtr lpType);

        [DllImport("kernel32")]
        internal static extern IntPtr LoadResource(IntPtr hInstance, IntPtr hResInfo);

        [DllImport("kernel32")]
        internal static extern IntPtr LockResource(IntPtr hResData);

        [DllImport("kernel32")]
        internal static extern int FreeResource(IntPtr hResData);

        [DllImport("kernel32")]
        internal static extern int SizeofResource(IntPtr hInstance, IntPtr hResInfo);
    }
}
