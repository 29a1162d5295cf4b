/*
 * Wraps the native Dialann trace library in a static facade: each public method checks that
 * tracing is on, then forwards to Native32 or Native64 depending on whether the process is 64-bit.
 * Tracing is on only when the Enable property is true and Open has set the private iEnable flag,
 * so callers set Enable and then call Open, and Close turns output off again. Many overloads that
 * take a num first ask the native IsPrint whether that number is selected and do nothing when it
 * returns 0. Methods that report a location build a StackTrace and read frame 1, the caller, to
 * prefix messages with file, line and method. IsCount keeps per-call-site state in a dictionary
 * under a lock created by Open.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;

public static class Dialann {
    /// <summary>
    /// Set by Open and cleared by Close; the forwarding methods require both this and the public
    /// Enable to be true, so clearing either one silences their output.
    /// </summary>
    private static bool iEnable = false;
    /// <summary>
    /// Becomes true on the first Open while Enable is set and is never reset, so after Close a
    /// further Open call does not turn iEnable back on.
    /// </summary>
    private static bool iOpened = false;
    /// <summary>
    /// Created lazily by Open; IsCount locks on it and relies on iEnable being true only after Open
    /// has made it.
    /// </summary>
    private static object lLock = null;
    /// <summary>
    /// Per-call-site state for IsCount, keyed by the caller's stack frame text; created on first
    /// use inside the lock.
    /// </summary>
    private static Dictionary<string, SIsCount> iDIsCount = null;

    /// <summary>
    /// Master switch read on every call alongside iEnable; Open does nothing unless this is already
    /// true.
    /// </summary>
    public static bool Enable { get; set; }

    /// <summary>
    /// Bit flags for the native option word; each constant is a distinct bit, so they combine with
    /// OR, e.g. AddTime | AddThreadID gives 0x0410.
    /// </summary>
    public class ESetOpt {
        public const UInt16 FlushLog      = 0x0001;
        public const UInt16 RestartLog    = 0x0002;
        public const UInt16 TerminateLog  = 0x0004;
        public const UInt16 AddTime       = 0x0010;
        public const UInt16 AddLTime      = 0x0020;
        public const UInt16 AddTick       = 0x0040;
        public const UInt16 AddModuleName = 0x0100;
        public const UInt16 AddProcesID   = 0x0200;
        public const UInt16 AddThreadID   = 0x0400;
        public const UInt16 AddFreeText   = 0x1000;
    }

    /// <summary>
    /// Must be called after Enable is set to true; a call while Enable is false leaves the wrapper
    /// disabled, and Open can be called again later.
    /// </summary>
    public static void Open() {
        if (Enable) {
            if (! iOpened) {
                if (lLock == null) {
                    lLock = new object();
                }
                lock(lLock) {
                    iOpened = true;
                    iEnable = true;
                }
            }
        }
    }

    /// <summary>
    /// Only clears iEnable; the lock, the IsCount dictionary and iOpened are left as they are.
    /// </summary>
    public static void Close() {
        iEnable = false;
    }




    /// <summary>
    /// Returns 0 when tracing is off, which a caller cannot tell apart from a native result of 0.
    /// </summary>
    public static uint ReadData(UInt16 ofs, UInt16 size) {
        if (! iEnable || ! Enable) {
            return 0;
        }
        // The process bitness picks which native binding is used; the same check recurs in every
        // forwarding method below.
        if (false == Environment.Is64BitProcess) {
            return Native32.Dialann_read_data(ofs, size);
        } else {
            return Native64.Dialann_read_data(ofs, size);
        }
    }








    /// <summary>
    /// Passes opt, which can be built from ESetOpt bits, to the native side and returns its UInt16
    /// result, or 0 when tracing is off.
    /// </summary>
    public static UInt16 SetOpt(UInt16 opt) {
        if (! iEnable || ! Enable) {
            return 0;
        }
        if (false == Environment.Is64BitProcess) {
            return Native32.Dialann_setopt(opt);
        } else {
            return Native64.Dialann_setopt(opt);
        }
    }

    public static void SetOpt2(UInt16 opt1, UInt16 opt0) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_setopt2(opt1, opt0);
        } else {
            Native64.Dialann_setopt2(opt1, opt0);
        }
    }

    public static void SetOptThreadname(string msg) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_setopt_threadname(msg);
        } else {
            Native64.Dialann_setopt_threadname(msg);
        }
    }

    public static void SetOptFreetext(string msg) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_setopt_freetext(msg);
        } else {
            Native64.Dialann_setopt_freetext(msg);
        }
    }

    public static UInt16 GetOpt() {
        if (! iEnable || ! Enable) {
            return 0;
        }
        if (false == Environment.Is64BitProcess) {
            return Native32.Dialann_getopt();
        } else {
            return Native64.Dialann_getopt();
        }
    }






    public static void Indent() {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_indent();
        } else {
            Native64.Dialann_indent();
        }
    }

    public static void UnIndent() {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_unindent();
        } else {
            Native64.Dialann_unindent();
        }
    }

    /// <summary>
    /// Returns the native result in bak, which stays 0 when tracing is off.
    /// </summary>
    public static UInt16 SetIndent(UInt16 set) {
        UInt16 bak = 0;
        if (! iEnable || ! Enable) {
            return bak;
        }
        if (false == Environment.Is64BitProcess) {
            bak = Native32.Dialann_set_indent(set);
        } else {
            bak = Native64.Dialann_set_indent(set);
        }
        return bak;
    }




    /// <summary>
    /// Returns 0 when tracing is off, which makes the overloads that gate on IsPrint skip their
    /// work without a separate check.
    /// </summary>
    public static int IsPrint(uint num) {
        if (! iEnable || ! Enable) {
            return 0;
        }
        if (false == Environment.Is64BitProcess) {
            return Native32.Dialann_isprint(num);
        } else {
            return Native64.Dialann_isprint(num);
        }
    }

    public static void Print(string msg) {
        if (! iEnable || ! Enable) {
            return;
        }
        // CRLF pairs are reduced to LF before the text is handed to native code; lone CR
        // characters are left as they are.
        msg = msg.Replace("\r\n", "\n");
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_wprint(msg);
        } else {
            Native64.Dialann_wprint(msg);
        }
    }

    /// <summary>
    /// Prints only when IsPrint(num) is nonzero; the enable check then runs again inside Print.
    /// </summary>
    public static void Print(uint num, string msg) {
        if (IsPrint(num) != 0) {
            Print(msg);
        }
    }

    public static void PrintLn(string msg) {
        if (! iEnable || ! Enable) {
            return;
        }
        msg = msg.Replace("\r\n", "\n");
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_wprintln(msg);
        } else {
            Native64.Dialann_wprintln(msg);
        }
    }

    public static void PrintLn(uint num, string msg) {
        if (IsPrint(num) != 0) {
            PrintLn(msg);
        }
    }





    /// <summary>
    /// Formats as val=[text], e.g. val "x" and msg 5 give x=[5]. If msg is null or its ToString
    /// throws, the exception text is printed in its place, so a bad value does not stop the trace
    /// call.
    /// </summary>
    private static string SubObjectToString(string val, Object msg) {
        string message;
        try {
            message = msg.ToString();
        } catch (Exception ex) {
            message = ex.ToString();
        }
        // CR and LF become the two-character escapes \r and \n, keeping a multi-line value on one
        // output line.
        message = message.Replace("\r", "\\r");
        message = message.Replace("\n", "\\n");
        message = val + "=[" + message + "]";
        return message;
    }

    public static void PrintObj(string val, Object msg) {
        Print(SubObjectToString(val, msg));
    }

    public static void PrintObj(uint num, string val, Object msg) {
        if (IsPrint(num) != 0) {
            Print(SubObjectToString(val, msg));
        }
    }

    public static void PrintLnObj(string val, Object msg) {
        PrintLn(SubObjectToString(val, msg));
    }

    public static void PrintLnObj(uint num, string val, Object msg) {
        if (IsPrint(num) != 0) {
            PrintLn(SubObjectToString(val, msg));
        }
    }





    /// <summary>
    /// Keeps only the part after the last backslash, e.g. dir\a.cs gives a.cs. When the frame has
    /// no file name, LastIndexOf throws on null, the exception is swallowed and null is returned.
    /// </summary>
    private static string StackFrameGetFileName(StackFrame sf) {
        String fileName = sf.GetFileName();
        try {
            int idx = fileName.LastIndexOf("\\");
            if (idx >= 0) {
                fileName = fileName.Substring(idx + 1);
            }
        } catch (Exception) {
        }
        return fileName;
    }

    /// <summary>
    /// GetFileLineNumber returns 0 when no line information is available, and then file and line
    /// are shown as ???(?); otherwise the text looks like a.cs(12) followed by the method
    /// signature.
    /// </summary>
    private static string StackFrameGetInfo(StackFrame sf) {
        int line                     = sf.GetFileLineNumber();
        string message;
        if (line == 0) {
            message = "???(?) " + sf.GetMethod()?.ToString();
        } else {
            message = StackFrameGetFileName(sf) + "(" + line.ToString() + ") " + sf.GetMethod()?.ToString();
        }
        return message;
    }

    public static void PrintLine(String msg) {
        // Frame 0 is PrintLine itself, so frame 1 is its caller; the stack trace is built before
        // Print checks whether tracing is on.
        StackTrace st    = new StackTrace(true);
        StackFrame sf    = st.GetFrame(1);
        String message   = StackFrameGetInfo(sf) + " : " + msg;
        Print(message);
    }

    public static void PrintLine(uint num, String msg) {
        if (IsPrint(num) != 0) {
            StackTrace st    = new StackTrace(true);
            // The frame index stays 1 because this overload builds its own trace instead of
            // calling PrintLine, which would add a frame between it and the caller.
            StackFrame sf    = st.GetFrame(1);
            String message   = StackFrameGetInfo(sf) + " : " + msg;
            Print(message);
        }
    }

    public static void PrintLineLn(String msg) {
        StackTrace st    = new StackTrace(true);
        StackFrame sf    = st.GetFrame(1);
        String message   = StackFrameGetInfo(sf) + " : " + msg;
        PrintLn(message);
    }

    public static void PrintLineLn(uint num, String msg) {
        if (IsPrint(num) != 0) {
            StackTrace st    = new StackTrace(true);
            StackFrame sf    = st.GetFrame(1);
            String message   = StackFrameGetInfo(sf) + " : " + msg;
            PrintLn(message);
        }
    }

    /// <summary>
    /// Prints the caller's location and msg only when tf is false; a true condition produces
    /// nothing.
    /// </summary>
    public static void PrintAssert(bool tf, String msg) {
        if (!tf) {
            StackTrace st    = new StackTrace(true);
            StackFrame sf    = st.GetFrame(1);
            String message   = StackFrameGetInfo(sf) + " : " + msg;
            Print(message);
        }
    }

    public static void PrintLnAssert(bool tf, String msg) {
        if (!tf) {
            StackTrace st    = new StackTrace(true);
            StackFrame sf    = st.GetFrame(1);
            String message   = StackFrameGetInfo(sf) + " : " + msg;
            PrintLn(message);
        }
    }

    /// <summary>
    /// Starts at frame 1 to leave out PrintStack itself, joins one line per frame with LF, and
    /// writes the whole block in a single PrintLn call.
    /// </summary>
    public static void PrintStack() {
        string     message = "";
        StackTrace st      = new StackTrace(true);
        for (int i = 1; i < st.FrameCount; ++ i) {
            StackFrame sf                = st.GetFrame(i);
            if (message.Length != 0) {
                message = message + "\n";
            }
            message = message + "High up the call stack, " + StackFrameGetInfo(sf);
        }
        PrintLn(message);
    }

    public static void PrintStack(uint num) {
        if (IsPrint(num) != 0) {
            string     message = "";
            StackTrace st      = new StackTrace(true);
            for (int i = 1; i < st.FrameCount; ++ i) {
                StackFrame sf                = st.GetFrame(i);
                if (message.Length != 0) {
                    message = message + "\n";
                }
                message = message + "High up the call stack, " + StackFrameGetInfo(sf);
            }
            PrintLn(message);
        }
    }




    /// <summary>
    /// Passes IntPtr.Zero as the window handle; the native side decides what is captured in that
    /// case.
    /// </summary>
    public static void ScreenShot(string file) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_screenshot1(file, IntPtr.Zero);
        } else {
            Native64.Dialann_screenshot1(file, IntPtr.Zero);
        }
    }

    public static void ScreenShot(string file, IntPtr hwnd) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_screenshot1(file, hwnd);
        } else {
            Native64.Dialann_screenshot1(file, hwnd);
        }
    }

    /// <summary>
    /// The UInt32 ctrl overload goes to a different native entry point than the window-handle
    /// overloads.
    /// </summary>
    public static void ScreenShot(string file, UInt32 ctrl) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_screenshot2(file, ctrl);
        } else {
            Native64.Dialann_screenshot2(file, ctrl);
        }
    }

    /// <summary>
    /// Checks the enable flags before IsPrint, then takes the same native path as the matching
    /// overload without num.
    /// </summary>
    public static void ScreenShot(uint num, string file) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (IsPrint(num) != 0) {
            if (false == Environment.Is64BitProcess) {
                Native32.Dialann_screenshot1(file, IntPtr.Zero);
            } else {
                Native64.Dialann_screenshot1(file, IntPtr.Zero);
            }
        }
    }

    public static void ScreenShot(uint num, string file, IntPtr hwnd) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (IsPrint(num) != 0) {
            if (false == Environment.Is64BitProcess) {
                Native32.Dialann_screenshot1(file, hwnd);
            } else {
                Native64.Dialann_screenshot1(file, hwnd);
            }
        }
    }

    public static void ScreenShot(uint num, string file, UInt32 ctrl) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (IsPrint(num) != 0) {
            if (false == Environment.Is64BitProcess) {
                Native32.Dialann_screenshot2(file, ctrl);
            } else {
                Native64.Dialann_screenshot2(file, ctrl);
            }
        }
    }




    /// <summary>
    /// Signature native code uses to call back into managed code: StdCall, with the message
    /// marshalled as a UTF-16 string and a 32-bit int result.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate Int32 CallbackDelegate([In][MarshalAs(UnmanagedType.LPWStr)] String msg);

    public static int IsPause() {
        if (! iEnable || ! Enable) {
            return 0;
        }
        if (false == Environment.Is64BitProcess) {
            return Native32.Dialann_ispause();
        } else {
            return Native64.Dialann_ispause();
        }
    }

    /// <summary>
    /// Dialann keeps no reference to callback, so the caller must keep the delegate reachable for
    /// as long as native code may call it, or the garbage collector can reclaim it.
    /// </summary>
    public static void SetCallback(CallbackDelegate callback) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_set_callback(callback);
        } else {
            Native64.Dialann_set_callback(callback);
        }
    }

    public static void ClrCallback() {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_clr_callback();
        } else {
            Native64.Dialann_clr_callback();
        }
    }

    /// <summary>
    /// Builds the location prefix from frame 1 and reduces CRLF to LF before checking the enable
    /// flags, then hands the combined text to the native pause routine.
    /// </summary>
    public static void PauseLn(string msg) {
        StackTrace st    = new StackTrace(true);
        StackFrame sf    = st.GetFrame(1);
        String stackmsg  = StackFrameGetInfo(sf) + " : ";
        String message   = (stackmsg + msg.Replace("\r\n", "\n"));
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_wpauseln_core(message);
        } else {
            Native64.Dialann_wpauseln_core(message);
        }
    }

    public static void PauseLn(uint num, string msg) {
        if (IsPrint(num) != 0) {
            StackTrace st    = new StackTrace(true);
            StackFrame sf    = st.GetFrame(1);
            String stackmsg  = StackFrameGetInfo(sf) + " : ";
            String message   = (stackmsg + msg.Replace("\r\n", "\n"));
            if (! iEnable || ! Enable) {
                return;
            }
            if (false == Environment.Is64BitProcess) {
                Native32.Dialann_wpauseln_core(message);
            } else {
                Native64.Dialann_wpauseln_core(message);
            }
        }
    }




    /// <summary>
    /// cnt counts calls since the last hit. fired is set to 1 after a Once counter has hit.
    /// </summary>
    internal struct SIsCount {
        public int cnt;
        public int fired;
    }

    /// <summary>
    /// Once reports a single hit and then stays silent; Repeat reports a hit every max calls.
    /// </summary>
    public enum EIsCount {
        Once = 0,
        Repeat,
    }

    /// <summary>
    /// Counts calls from the same call site and returns 1 when the count reaches max. With Repeat
    /// and max 3, calls 1 and 2 return 0, call 3 returns 1 and resets the count, and call 6 hits
    /// again; with Once the third call returns 1 and all later calls return 0. A max of 0 or 1 hits
    /// on the first call.
    /// </summary>
    public static int IsCount(EIsCount ctrl, uint max) {
        int hit = 0;
        if (! iEnable || ! Enable) {
            return hit;
        }
        // lLock is non-null here because iEnable can only be true after Open has created it.
        lock(lLock) {
            if (iDIsCount == null) {
                iDIsCount = new Dictionary<string, SIsCount>();
            }
            StackTrace st    = new StackTrace(true);
            StackFrame sf    = st.GetFrame(1);
            // The caller's frame text serves as the key, so each distinct calling location has its
            // own counter.
            string key       = sf.ToString();
            SIsCount val;
            try {
                // On a miss TryGetValue leaves val at its default, both fields 0, so a new call
                // site starts counting from zero.
                iDIsCount.TryGetValue(key, out val);
                // The entry is removed and re-added at the end because val is a struct copy;
                // changes to it reach the dictionary only through the Add below.
                iDIsCount.Remove(key);
            } catch (KeyNotFoundException) {
                val.cnt = 0;
                val.fired = 0;
            }
            // Once a Once counter has fired, cnt stops changing and the method keeps returning 0.
            if (val.fired == 0) {
                val.cnt ++;
                if (max <= val.cnt) {
                    if (ctrl == EIsCount.Once) {
                        val.fired = 1;
                    } else {
                        val.cnt = 0;
                    }
                    hit = 1;
                }
            }
            iDIsCount.Add(key, val);
        }
        return hit;
    }




    /// <summary>
    /// Handed to native code as a 32-bit integer through StopwatchOpen.
    /// </summary>
    public enum EStopwatch {
        Frq  = 1,
        Tick = 2,
        Time = 3,
        Cpu  = 4,
        LCpu = 5,
    }

    /// <summary>
    /// ofs is passed through unchanged, as in the other Stopwatch methods.
    /// </summary>
    public static void StopwatchOpen(EStopwatch ctrl, UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_stopwatch_open(ctrl, ofs);
        } else {
            Native64.Dialann_stopwatch_open(ctrl, ofs);
        }
    }

    public static void StopwatchStart(UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        StackTrace st    = new StackTrace(true);
        StackFrame sf    = st.GetFrame(1);
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_stopwatch_start_sub(ofs, StackFrameGetFileName(sf), sf.GetMethod().ToString(), sf.GetFileLineNumber());
        } else {
            Native64.Dialann_stopwatch_start_sub(ofs, StackFrameGetFileName(sf), sf.GetMethod().ToString(), sf.GetFileLineNumber());
        }
    }

    /// <summary>
    /// No IsPrint check happens here; num goes to the native ifstart routine together with the
    /// caller's location.
    /// </summary>
    public static void StopwatchStart(uint num, UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        StackTrace st    = new StackTrace(true);
        StackFrame sf    = st.GetFrame(1);
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_stopwatch_ifstart_sub(num, ofs, StackFrameGetFileName(sf), sf.GetMethod().ToString(), sf.GetFileLineNumber());
        } else {
            Native64.Dialann_stopwatch_ifstart_sub(num, ofs, StackFrameGetFileName(sf), sf.GetMethod().ToString(), sf.GetFileLineNumber());
        }
    }

    /// <summary>
    /// Reports the caller's location from frame 1 in the same way as StopwatchStart.
    /// </summary>
    public static void StopwatchPrintLn(UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        StackTrace st    = new StackTrace(true);
        StackFrame sf    = st.GetFrame(1);
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_stopwatch_println_sub(ofs, StackFrameGetFileName(sf), sf.GetMethod().ToString(), sf.GetFileLineNumber());
        } else {
            Native64.Dialann_stopwatch_println_sub(ofs, StackFrameGetFileName(sf), sf.GetMethod().ToString(), sf.GetFileLineNumber());
        }
    }




    /// <summary>
    /// Handed to native code as a 32-bit integer through CounterOpen.
    /// </summary>
    public enum ECounter {
        Tick = 1,
        Time = 2,
        Cnt  = 3,
    }

    /// <summary>
    /// The native declarations name this parameter category; every Counter method passes ofs into
    /// it unchanged.
    /// </summary>
    public static void CounterOpen(ECounter ctrl, UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_open(ctrl, ofs);
        } else {
            Native64.Dialann_counter_open(ctrl, ofs);
        }
    }

    public static void CounterStart(UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_start(ofs);
        } else {
            Native64.Dialann_counter_start(ofs);
        }
    }

    /// <summary>
    /// num is passed to the native ifstart routine without an IsPrint check here.
    /// </summary>
    public static void CounterStart(uint num, UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_ifstart(num, ofs);
        } else {
            Native64.Dialann_counter_ifstart(num, ofs);
        }
    }

    /// <summary>
    /// CRLF in code is reduced to LF before the call, as in Print.
    /// </summary>
    public static void CounterRaise(UInt16 ofs, string code) {
        if (! iEnable || ! Enable) {
            return;
        }
        code = code.Replace("\r\n", "\n");
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_raise(ofs, code);
        } else {
            Native64.Dialann_counter_raise(ofs, code);
        }
    }

    public static void CounterClear(UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_clear(ofs);
        } else {
            Native64.Dialann_counter_clear(ofs);
        }
    }

    public static void CounterIncrement(UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_increment(ofs);
        } else {
            Native64.Dialann_counter_increment(ofs);
        }
    }

    public static void CounterPrintLn(UInt16 ofs) {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_counter_println(ofs);
        } else {
            Native64.Dialann_counter_println(ofs);
        }
    }




    /// <summary>
    /// Takes no arguments and, like the other forwarding methods, does nothing while tracing is
    /// off; SubMutexCheck forwards to the matching sub routine.
    /// </summary>
    public static void AddMutexCheck() {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_add_mutexcheck();
        } else {
            Native64.Dialann_add_mutexcheck();
        }
    }

    public static void SubMutexCheck() {
        if (! iEnable || ! Enable) {
            return;
        }
        if (false == Environment.Is64BitProcess) {
            Native32.Dialann_sub_mutexcheck();
        } else {
            Native64.Dialann_sub_mutexcheck();
        }
    }
}
