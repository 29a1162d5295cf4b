/*
 * Declares managed entry points for functions exported by DIALANN64C.DLL, so other code calls them
 * as ordinary static methods while the interop marshaler converts the arguments. Nothing is loaded
 * until the first call, when the runtime finds the DLL and resolves the named export, throwing
 * DllNotFoundException or EntryPointNotFoundException at that call if either is absent. Exports
 * with parameters declare StdCall and the parameterless ones Cdecl; on x64 both map to the single
 * platform convention, while on x86 each must match how the export was built. Text goes out as
 * null-terminated UTF-16, except in the three stopwatch *_sub functions, which use ANSI.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// □C#/.NET Frameworkの関数のスタックにDialann関数へのアクセスをする関数たち
/// (using System.Runtime.InteropServices;)
/// </summary>
internal static class Native64
{

    /// <summary>
    /// LPWStr with In copies msg one way into a temporary null-terminated UTF-16 buffer that lives
    /// only for the call. The native side must not keep that pointer, and nothing it writes there
    /// reaches the managed string.
    /// </summary>
    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_wprint", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern void Dialann_wprint([MarshalAs(UnmanagedType.LPWStr), In] string msg);

    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_wprintln", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern void Dialann_wprintln([MarshalAs(UnmanagedType.LPWStr), In] string msg);

    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_wpauseln_core", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern void Dialann_wpauseln_core([MarshalAs(UnmanagedType.LPWStr), In] string msg);

    /// <summary>
    /// The marshaler gives native code a function pointer that stays valid only while the delegate
    /// object is reachable. The caller must hold its own reference for as long as the native side
    /// may still invoke the callback, or the pointer can outlive the collected delegate.
    /// </summary>
    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_set_callback", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern void Dialann_set_callback(Dialann.CallbackDelegate callback);

    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_clr_callback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal static extern void Dialann_clr_callback();

    /// <summary>
    /// The native int is returned as a raw 32-bit value rather than marshaled to bool, so callers
    /// interpret it themselves.
    /// </summary>
    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_isprint", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int Dialann_isprint(uint num);

    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_ispause", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal static extern int Dialann_ispause();

    [DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_indent", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_indent();

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_unindent", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_unindent();

	/// <summary>
	/// ushort parameters and returns travel as 16-bit unsigned values, so the caller must narrow
	/// any managed value above 65535 before passing it.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_set_indent", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern ushort Dialann_set_indent(ushort set);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_setopt", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern ushort Dialann_setopt(ushort opt);

	/// <summary>
	/// opt1 is passed before opt0. Both are ushort, so swapping them at a call site still compiles
	/// without warning.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_setopt2", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_setopt2(ushort opt1, ushort opt0);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_getopt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal static extern ushort Dialann_getopt();

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_setopt_freetext", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_setopt_freetext([MarshalAs(UnmanagedType.LPWStr), In] string msg);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_setopt_threadname", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_setopt_threadname([MarshalAs(UnmanagedType.LPWStr), In] string msg);

	/// <summary>
	/// ofs and size are both 16-bit, and the result is a single uint, so each call returns at most
	/// 32 bits.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_read_data", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern uint Dialann_read_data(ushort ofs, ushort size);

	/// <summary>
	/// hwnd is a pointer-sized IntPtr and follows the process bitness, whereas ctrl in
	/// Dialann_screenshot2 is always a 32-bit uint.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_screenshot1", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_screenshot1([MarshalAs(UnmanagedType.LPWStr), In] string msg, IntPtr hwnd);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_screenshot2", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_screenshot2([MarshalAs(UnmanagedType.LPWStr), In] string msg, uint ctrl);

	/// <summary>
	/// EStopwatch is marshaled as its underlying integer type, so its numeric values must line up
	/// with the constants the native export expects.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_stopwatch_open", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_stopwatch_open(Dialann.EStopwatch ctrl, ushort ofs);

	/// <summary>
	/// CharSet.Ansi with LPStr converts str_path and str_func to the current system ANSI code page.
	/// Characters that code page cannot represent are replaced by best-fit or default characters
	/// instead of raising an error, so non-ASCII text may arrive altered. i_line is a signed 32-bit
	/// int.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_stopwatch_start_sub", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	internal static extern void Dialann_stopwatch_start_sub(ushort ofs, [MarshalAs(UnmanagedType.LPStr), In] string str_path, [MarshalAs(UnmanagedType.LPStr), In] string str_func, int i_line);

	/// <summary>
	/// Takes the same ANSI path, function and line arguments as the start variant, preceded by a
	/// 32-bit num.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_stopwatch_ifstart_sub", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	internal static extern void Dialann_stopwatch_ifstart_sub(uint num, ushort ofs, [MarshalAs(UnmanagedType.LPStr), In] string str_path, [MarshalAs(UnmanagedType.LPStr), In] string str_func, int i_line);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_stopwatch_println_sub", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	internal static extern void Dialann_stopwatch_println_sub(ushort ofs, [MarshalAs(UnmanagedType.LPStr), In] string str_path, [MarshalAs(UnmanagedType.LPStr), In] string str_func, int i_line);

	/// <summary>
	/// ECounter, like EStopwatch, crosses as its underlying integer, so enum values and native
	/// constants must agree.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_open", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_open(Dialann.ECounter ctrl, ushort category);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_start", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_start(ushort category);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_ifstart", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_ifstart(uint num, ushort category);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_raise", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_raise(ushort category, [MarshalAs(UnmanagedType.LPWStr), In] string code);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_clear", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_clear(ushort category);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_increment", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_increment(ushort category);

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_counter_println", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_counter_println(ushort category);

	/// <summary>
	/// This pair takes no arguments and returns nothing, so any effect lives only in the DLL's own
	/// state, and nothing on the managed side checks that the calls are balanced.
	/// </summary>
	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_add_mutexcheck", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_add_mutexcheck();

	[DllImport("DIALANN64C.DLL", EntryPoint = "Dialann_sub_mutexcheck", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal static extern void Dialann_sub_mutexcheck();

}
