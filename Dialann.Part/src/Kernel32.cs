/*
 * Declares ANSI P/Invoke bindings to the Windows kernel functions that load a DLL by name and
 * release it by handle.
 */
using System;
using System.Runtime.InteropServices;

internal static class Kernel32 {
    /// <summary>
    /// Flag for LoadLibraryExA; with a full path, Windows then looks for that DLL's dependencies in
    /// the DLL's own folder.
    /// </summary>
    internal const UInt32 LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;

    [DllImport("KERNEL32", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
    internal static extern IntPtr LoadLibraryExA([In][MarshalAs(UnmanagedType.LPStr)] String name, IntPtr file, UInt32 flags);

    [DllImport("KERNEL32", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
    internal static extern IntPtr LoadLibraryA([In][MarshalAs(UnmanagedType.LPStr)] String name);

    [DllImport("KERNEL32", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
    internal static extern UInt32 FreeLibrary(IntPtr module);
}
