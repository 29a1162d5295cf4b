/*
 * Declares the P/Invoke entry points of the 32-bit native library DIALANN32C, which Dialann calls
 * when Environment.Is64BitProcess is false. Text arguments are mostly marshalled as UTF-16
 * strings, except in the stopwatch location functions, which take ANSI strings. Each parameterless
 * function is declared Cdecl and every other one StdCall. Each declaration's convention has to
 * match the native export, since in a 32-bit process a mismatch leaves the stack pointer wrong
 * after the call.
 */
using System;
using System.Runtime.InteropServices;

internal static class Native32 {
    /// <summary>
    /// The message is passed as a null-terminated UTF-16 pointer valid only for the duration of the
    /// call; Dialann has already reduced CRLF to LF.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_wprint([In][MarshalAs(UnmanagedType.LPWStr)] String msg);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_wprintln([In][MarshalAs(UnmanagedType.LPWStr)] String msg);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_wpauseln_core([In][MarshalAs(UnmanagedType.LPWStr)] String msg);

    /// <summary>
    /// The delegate is converted to a native function pointer using the StdCall convention declared
    /// on CallbackDelegate.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_set_callback(Dialann.CallbackDelegate callback);

    /// <summary>
    /// With no arguments to pop, Cdecl and StdCall behave alike for this and the other
    /// parameterless declarations.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_clr_callback();

    /// <summary>
    /// Returns a 32-bit int that Dialann treats as a yes when nonzero.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern int Dialann_isprint(uint num);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern int Dialann_ispause();

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_indent();

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_unindent();

    /// <summary>
    /// UInt16 arguments and results map to 16-bit unsigned native values.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern UInt16 Dialann_set_indent(UInt16 set);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern UInt16 Dialann_setopt(UInt16 opt);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_setopt2(UInt16 opt1, UInt16 opt0);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern UInt16 Dialann_getopt();

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_setopt_freetext([In][MarshalAs(UnmanagedType.LPWStr)] String msg);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_setopt_threadname([In][MarshalAs(UnmanagedType.LPWStr)] String msg);

    /// <summary>
    /// Takes two 16-bit arguments and returns a 32-bit unsigned value.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern UInt32 Dialann_read_data(UInt16 ofs, UInt16 size);

    /// <summary>
    /// hwnd is passed as a pointer-sized handle; Dialann sends IntPtr.Zero when no window is given.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_screenshot1([In][MarshalAs(UnmanagedType.LPWStr)] String msg, IntPtr hwnd);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_screenshot2([In][MarshalAs(UnmanagedType.LPWStr)] String msg, UInt32 ctrl);

    /// <summary>
    /// The enum has int as its underlying type, so native code receives a 32-bit integer from 1 to
    /// 5 for the EStopwatch members.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_stopwatch_open(Dialann.EStopwatch ctrl, UInt16 ofs);

    /// <summary>
    /// These three stopwatch functions use ANSI strings: the file and method text are converted to
    /// the system code page, so characters it lacks may not survive unchanged.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
    internal static extern void Dialann_stopwatch_start_sub(UInt16 ofs, [In][MarshalAs(UnmanagedType.LPStr)] String str_path, [In][MarshalAs(UnmanagedType.LPStr)] String str_func, int line);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
    internal static extern void Dialann_stopwatch_ifstart_sub(uint num, UInt16 ofs, [In][MarshalAs(UnmanagedType.LPStr)] String str_path, [In][MarshalAs(UnmanagedType.LPStr)] String str_func, int line);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Ansi)]
    internal static extern void Dialann_stopwatch_println_sub(UInt16 ofs, [In][MarshalAs(UnmanagedType.LPStr)] String str_path, [In][MarshalAs(UnmanagedType.LPStr)] String str_func, int line);

    /// <summary>
    /// Here the 16-bit argument is named category, and Dialann passes its ofs value into it;
    /// ECounter arrives as a 32-bit integer from 1 to 3.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_open(Dialann.ECounter ctrl, UInt16 category);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_start(UInt16 category);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_ifstart(uint num, UInt16 category);

    /// <summary>
    /// code is marshalled as UTF-16 after Dialann has reduced CRLF to LF.
    /// </summary>
    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_raise(UInt16 category, [In][MarshalAs(UnmanagedType.LPWStr)] String code);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_clear(UInt16 category);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_increment(UInt16 category);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_counter_println(UInt16 category);

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_add_mutexcheck();

    [DllImport("DIALANN32C", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal static extern void Dialann_sub_mutexcheck();
}
