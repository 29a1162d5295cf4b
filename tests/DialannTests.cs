/*
 * The tests send the front end's log and data file to a temp directory of their own through two
 * environment variables. Each test calls Dialann as a caller would, then compares only the text
 * the log gained with what it expects. The field mark holds a byte offset into the log, and each
 * Log call returns what lies past it and moves it on, so two calls never return the same text.
 * Data rewrites the bits that switch numbered output on, and Fresh gives a test a front end that
 * was never opened.
 */
extern alias PauseDialog;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Drives the front end as a caller does and reads the log that the native stand-in writes.
/// Tests run one at a time; the stand-in's state is process-wide, so each test starts from
/// FlushLog alone and indent 0.
/// </summary>
public class DialannTests {
    /// <summary>
    /// The process id in the name gives two test processes separate directories, so their logs and
    /// data files never mix.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "dialann-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
    static readonly string LogPath = Path.Combine(Dir, "log.txt");
    static readonly string DataPath = Path.Combine(Dir, "data.txt");

    /// <summary>
    /// A static constructor runs before the first instance is built, so both variables are set
    /// before any test's constructor calls Open.
    /// </summary>
    static DialannTests() {
        Directory.CreateDirectory(Dir);
        Environment.SetEnvironmentVariable("DIALANN_LOG", LogPath);
        Environment.SetEnvironmentVariable("DIALANN_DATA", DataPath);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so whatever the constructor's own calls
    /// write becomes part of the test's first Log result.
    /// </summary>
    long mark = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

    public DialannTests() {
        Dialann.Enable = true;
        Dialann.Open();
        Dialann.SetOpt(Dialann.ESetOpt.FlushLog);
        Dialann.SetIndent(0);
        // An empty data file leaves every numbered switch off, so a test that needs numbered
        // output writes its own bits.
        Data("");
    }

    static void Data(string hex) {
        File.WriteAllText(DataPath, hex);
    }

    /// <summary>What the log gained since the last call (or since the test began).</summary>
    string Log() {
        byte[] all = File.Exists(LogPath) ? File.ReadAllBytes(LogPath) : new byte[0];
        // For example, with a 10-byte log and mark 4, this returns bytes 4 to 9 and moves mark to
        // 10.
        string text = Encoding.UTF8.GetString(all, (int)mark, all.Length - (int)mark);
        mark = all.Length;
        return text;
    }

    /// <summary>Runs body against a front end that was never opened, in an AppDomain of its own.</summary>
    static void Fresh(CrossAppDomainDelegate body) {
        // The new domain reuses this domain's setup so the same assemblies load. Environment
        // variables belong to the whole process, so code in the new domain writes to the same log
        // that Log reads here.
        AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
        try {
            domain.DoCallBack(body);
        } finally {
            // Unloading in finally removes the domain even when the body throws.
            AppDomain.Unload(domain);
        }
    }

    /// <summary>
    /// The compiler fills in the line of the call. Tests call Line on the same line as the Dialann
    /// call, so it matches the place the front end logs.
    /// </summary>
    static int Line([CallerLineNumber] int line = 0) {
        return line;
    }

    static string Place(int line, [CallerMemberName] string method = "") {
        // For example, Place(156) called from a test named T gives "DialannTests.cs(156) Void
        // T()".
        return "DialannTests.cs(" + line + ") Void " + method + "()";
    }

    [Fact]
    public void OnlyEnableAndOpenLetOutput_CloseIsFinal() {
        Fresh(() => {
            Dialann.PrintLn("before enable");
            Dialann.Open();
            Dialann.PrintLn("open without enable");
            Dialann.Enable = true;
            Dialann.PrintLn("enable without open");
            Dialann.Open();
            Dialann.PrintLn("on");
            Dialann.Enable = false;
            Dialann.PrintLn("enable off");
            Dialann.Enable = true;
            Dialann.PrintLn("on again");
            Dialann.Close();
            Dialann.PrintLn("closed");
            Dialann.Open();
            Dialann.PrintLn("opened after close");
        });
        // Only two lines may appear. Open before Enable does not count, setting Enable to false
        // stops output until it is true again, and Open after Close does not start it again.
        Assert.Equal("on\non again\n", Log());
    }

    [Fact]
    public void PrintFoldsCrLf_NumberedPrintFollowsData() {
        Data("01");
        Dialann.Print("a ");
        Dialann.PrintLn("b\r\nc");
        Dialann.Print(0, "zero ");
        Dialann.Print(1, "one ");
        Dialann.PrintLn(1, "one");
        Dialann.PrintLn(0, "zero");
        Data("02");
        Dialann.PrintLn(1, "one now");
        // CR LF folds to a line feed, and Print adds no line end. Data 01 sets bit 0, so number 0
        // prints and number 1 does not. After data 02 only number 1 prints.
        Assert.Equal("a b\nc\nzero zero\none now\n", Log());
        Assert.Equal(1, Dialann.IsPrint(1));
        Assert.Equal(0, Dialann.IsPrint(0));
    }

    [Fact]
    public void PrintObjFormatsNameAndText() {
        Data("01");
        Dialann.PrintObj("x", "a\r\nb");
        Dialann.PrintLnObj(0, "n", 42);
        Dialann.PrintObj(1, "off", 1);
        Dialann.PrintLnObj("nothing", null);
        string log = Log();
        // Text is written as name=[text] with CR and LF escaped. A null value logs a
        // NullReferenceException in place of the text.
        Assert.StartsWith("x=[a\\r\\nb]n=[42]\nnothing=[System.NullReferenceException", log);
        Assert.EndsWith("]\n", log);
    }

    [Fact]
    public void CallerFileLineAndMethod_AssertThatHoldsIsSilent() {
        Dialann.PrintAssert(true, "holds");
        Dialann.PrintLnAssert(1 == 1, "holds");
        int line = Line(); Dialann.PrintLineLn("here");
        Assert.EndsWith(Place(line) + " : here\n", Log());
        line = Line(); Dialann.PrintAssert(false, "broken");
        // A failing PrintAssert writes its place and message without a line end, and this empty
        // PrintLn closes that line.
        Dialann.PrintLn("");
        Assert.EndsWith(Place(line) + " : broken\n", Log());
    }

    [Fact]
    public void PrintStackNamesEachCaller() {
        int line = Line(); Dialann.PrintStack();
        string[] lines = Log().TrimEnd('\n').Split('\n');
        Assert.True(lines.Length > 1);
        // Every line of the stack carries the same prefix, and the first one names this test's
        // call.
        Assert.All(lines, l => Assert.StartsWith("High up the call stack, ", l));
        Assert.EndsWith(Place(line), lines[0]);
    }

    [Fact]
    public void OptionsSetWhatEachLineCarries() {
        // SetOpt returns the options in force before it, which the constructor left at FlushLog
        // alone.
        Assert.Equal(Dialann.ESetOpt.FlushLog, Dialann.SetOpt(Dialann.ESetOpt.FlushLog | Dialann.ESetOpt.AddThreadID | Dialann.ESetOpt.AddFreeText));
        Dialann.SetOptThreadname("worker");
        Dialann.SetOptFreetext("free");
        Dialann.PrintLn("x");
        Assert.Matches(@"^\[tid \d+ worker\] \[free\] x\n$", Log());
        // SetOpt2 sets its first argument and clears its second: FlushLog, ThreadID and FreeText,
        // plus ProcesID, minus ThreadID and FreeText, leaves FlushLog and ProcesID.
        Dialann.SetOpt2(Dialann.ESetOpt.AddProcesID, Dialann.ESetOpt.AddThreadID | Dialann.ESetOpt.AddFreeText);
        Assert.Equal(Dialann.ESetOpt.FlushLog | Dialann.ESetOpt.AddProcesID, Dialann.GetOpt());
        Dialann.PrintLn("y");
        Assert.Equal("[pid " + System.Diagnostics.Process.GetCurrentProcess().Id + "] y\n", Log());
        Dialann.SetOpt(Dialann.ESetOpt.FlushLog | Dialann.ESetOpt.TerminateLog);
        Dialann.PrintLn("terminated");
        Assert.Equal("", Log());
    }

    [Fact]
    public void IndentMovesEachLine() {
        Dialann.Indent();
        Dialann.PrintLn("a\nb");
        Dialann.Indent();
        Dialann.PrintLn("c");
        Dialann.UnIndent();
        Dialann.UnIndent();
        Dialann.UnIndent();
        Dialann.PrintLn("d");
        // Each level indents each line of a text by two spaces, and UnIndent stops at level 0.
        Assert.Equal("  a\n  b\n    c\nd\n", Log());
        // SetIndent returns the level it replaces.
        Assert.Equal(0, Dialann.SetIndent(3));
        Assert.Equal(3, Dialann.SetIndent(0));
    }

    [Fact]
    public void ReadDataTakesBitsFromTheDataFile() {
        Data("a5 0f\n");
        // Bits count from bit 0 of the first byte. Bits 4 to 11 are the upper nibble of a5 and the
        // lower nibble of 0f, giving 0xFA. Bits past the end read as 0, as do all bits once the
        // file is gone.
        Assert.Equal(0xA5u, Dialann.ReadData(0, 8));
        Assert.Equal(0xFAu, Dialann.ReadData(4, 8));
        Assert.Equal(0x0u, Dialann.ReadData(12, 8));
        Assert.Equal(1, Dialann.IsPrint(0));
        Assert.Equal(0, Dialann.IsPrint(1));
        File.Delete(DataPath);
        Assert.Equal(0u, Dialann.ReadData(0, 8));
    }

    static int[] BmpSize(string file) {
        byte[] bmp = File.ReadAllBytes(file);
        // A bitmap keeps its width and height as 32-bit little-endian integers at offsets 18 and
        // 22.
        return new[] { BitConverter.ToInt32(bmp, 18), BitConverter.ToInt32(bmp, 22) };
    }

    [Fact]
    public void ScreenShotSavesWindowOrScreen() {
        using (Form form = new Form()) {
            form.ClientSize = new System.Drawing.Size(200, 150);
            form.Show();
            Application.DoEvents();
            string window = Path.Combine(Dir, "window.bmp"), screen = Path.Combine(Dir, "screen.bmp");
            Dialann.ScreenShot(window, form.Handle);
            Dialann.ScreenShot(screen);
            // The window shot takes the form's outer size, Width and Height, not its 200x150
            // client area.
            Assert.Equal(new[] { form.Width, form.Height }, BmpSize(window));
            Assert.Equal(new[] { Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height }, BmpSize(screen));
            Assert.Contains(window + ": " + form.Width + "x" + form.Height + "\n", Log());
            File.Delete(screen);
            Dialann.ScreenShot(screen, 0u);
            Assert.True(File.Exists(screen));
            Data("00");
            string off = Path.Combine(Dir, "off.bmp");
            // With every bit at 0, the numbered overloads write no file.
            Dialann.ScreenShot(0, off);
            Dialann.ScreenShot(0, off, form.Handle);
            Dialann.ScreenShot(0, off, 0u);
            Assert.False(File.Exists(off));
            string bad = Path.Combine(Dir, "bad.bmp");
            // This drains earlier text so that the error check sees only the bad handle's line.
            Log();
            Dialann.ScreenShot(bad, new IntPtr(0x7fffffff));
            Assert.Contains(": error: ", Log());
            Assert.False(File.Exists(bad));
        }
    }

    [Fact]
    public void PauseDialogTickedStopsPausing() {
        List<string> shown = new List<string>();
        bool tick = false;
        // This timer ticks on this thread's message loop, so it can only answer the dialog while
        // the dialog keeps that loop running.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) => {
            foreach (Form form in Application.OpenForms) {
                if (form is PauseDialog::Dialann.pause) {
                    TextBox text = (TextBox)form.Controls["TXT_MSG"];
                    shown.Add(text.Text + (text.Font.SizeInPoints >= 10f ? "" : " (font under 10 points)"));
                    ((CheckBox)form.Controls["CHK_NODISP"]).Checked = tick;
                    ((Button)form.Controls["BTN_OK"]).PerformClick();
                    // The loop stops at the first pause dialog, so each tick answers one dialog at
                    // most.
                    break;
                }
            }
        };
        Dialann.CallbackDelegate callback = PauseDialog::Dialann.pause.Callback;
        Dialann.SetCallback(callback);
        timer.Start();
        int line = Line(); Dialann.PauseLn("first");
        Assert.Equal(1, Dialann.IsPause());
        tick = true;
        Dialann.PauseLn("second");
        Assert.Equal(0, Dialann.IsPause());
        Dialann.PauseLn("third");
        timer.Stop();
        Dialann.ClrCallback();
        // Cutting at the last '/' removes what precedes the place in the shown text. The third
        // pause never shows, because the box was ticked at the second.
        Assert.Equal(new[] { Place(line) + " : first", Place(line + 3) + " : second" }, shown.ConvertAll(t => t.Substring(t.LastIndexOf('/') + 1)));
        // This keeps the delegate from being collected while the front end may still call it.
        GC.KeepAlive(callback);
    }

    [Fact]
    public void IsCountHitsEveryMaxthCallPerCallSite() {
        List<int> repeat = new List<int>(), once = new List<int>(), other = new List<int>();
        for (int i = 0; i < 6; ++ i) {
            repeat.Add(Dialann.IsCount(Dialann.EIsCount.Repeat, 3));
            once.Add(Dialann.IsCount(Dialann.EIsCount.Once, 3));
            if (i < 2) {
                other.Add(Dialann.IsCount(Dialann.EIsCount.Repeat, 3));
            }
        }
        // Each call site keeps its own count. Repeat hits on every third call, Once hits only on
        // the third, and the second site, called twice, never hits.
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 1 }, repeat);
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 0 }, once);
        Assert.Equal(new[] { 0, 0 }, other);
        Fresh(() => {
            Dialann.Enable = true;
            int before = Dialann.IsCount(Dialann.EIsCount.Repeat, 1);
            Dialann.Open();
            Dialann.PrintLn("before Open " + before + ", after " + Dialann.IsCount(Dialann.EIsCount.Repeat, 1));
        });
        // Before Open, IsCount returns 0 even with max 1.
        Assert.Equal("before Open 0, after 1\n", Log());
    }

    static double Number(Match m) {
        Assert.True(m.Success);
        // The invariant culture reads "." as the decimal point whatever the machine's settings
        // are.
        return double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    [Fact]
    public void StopwatchTimesFromStartToPrint() {
        Dialann.StopwatchOpen(Dialann.EStopwatch.Tick, 1);
        int line = Line(); Dialann.StopwatchStart(1);
        Thread.Sleep(30);
        Dialann.StopwatchPrintLn(1);
        string log = Log();
        Assert.True(Number(Regex.Match(log, @"^stopwatch 1: ([\d.]+) ms from ")) >= 30);
        Assert.Contains(Place(line) + " to ", log);
        // The line names the place of StopwatchStart and then the place of StopwatchPrintLn.
        Assert.EndsWith(Place(line + 2) + "\n", log);
        Data("00");
        Dialann.StopwatchOpen(Dialann.EStopwatch.Frq, 2);
        Dialann.StopwatchStart(0, 2);
        Dialann.StopwatchPrintLn(2);
        // With bit 0 off, the numbered StopwatchStart does nothing, so the print reports that the
        // stopwatch never started.
        Assert.StartsWith("stopwatch 2: not started", Log());
    }

    [Fact]
    public void CounterCountsAndTimesByLabel() {
        Dialann.CounterOpen(Dialann.ECounter.Cnt, 2);
        Dialann.CounterRaise(2, "a");
        Dialann.CounterRaise(2, "b");
        Dialann.CounterRaise(2, "a");
        Dialann.CounterIncrement(2);
        Dialann.CounterPrintLn(2);
        // CounterIncrement counts apart from the labels, and each CounterRaise adds a hit to its
        // own label.
        Assert.Equal("counter 2: count 1\ncounter 2: a: 2 hits\ncounter 2: b: 1 hits\n", Log());
        Dialann.CounterClear(2);
        Dialann.CounterPrintLn(2);
        Assert.Equal("counter 2: count 0\n", Log());
        Dialann.CounterOpen(Dialann.ECounter.Tick, 3);
        Dialann.CounterStart(3);
        Thread.Sleep(30);
        Dialann.CounterRaise(3, "t");
        Dialann.CounterPrintLn(3);
        // In Tick mode each label also reports the milliseconds since CounterStart.
        Assert.True(Number(Regex.Match(Log(), @"counter 3: t: 1 hits, ([\d.]+) ms\n$")) >= 30);
    }

    [Fact]
    public void MutexCheckWarnsOnSecondThreadInside() {
        Dialann.AddMutexCheck();
        Dialann.SubMutexCheck();
        // One enter and one leave on a single thread write nothing.
        Assert.Equal("", Log());
        Dialann.AddMutexCheck();
        Thread other = new Thread(() => {
            Dialann.AddMutexCheck();
            Dialann.SubMutexCheck();
        });
        other.Start();
        other.Join();
        Dialann.SubMutexCheck();
        Dialann.SubMutexCheck();
        // The second thread entering while the main thread is inside gives the first warning, and
        // the main thread's extra leave gives the second.
        Assert.Matches(@"^mutexcheck: warning: thread \d+ entered while thread \d+ is inside\nmutexcheck: warning: thread \d+ left without entering\n$", Log());
    }
}
