extern alias PauseDialog;

using System;

/// <summary>
/// The usual use of the front end: tracing on, an option, a line and a value, an indent, and two
/// pauses through the pause dialog. Ticking "Do not display from next time" lets the second pass.
/// </summary>
static class Program {
    [STAThread]
    static void Main() {
        Dialann.Enable = true;
        Dialann.Open();
        Dialann.SetOpt(Dialann.ESetOpt.FlushLog | Dialann.ESetOpt.AddTime);
        Dialann.PrintLn("example started");
        Dialann.PrintLnObj("machine", Environment.MachineName);
        Dialann.Indent();
        Dialann.PrintLn("indented");
        Dialann.UnIndent();

        Dialann.CallbackDelegate callback = PauseDialog::Dialann.pause.Callback;
        Dialann.SetCallback(callback);
        Dialann.PauseLn("Tick the box and press OK");
        Console.WriteLine("IsPause: " + Dialann.IsPause());
        Dialann.PauseLn("Shown only if the box was left unticked");
        Console.WriteLine("IsPause: " + Dialann.IsPause());
        Dialann.ClrCallback();
        GC.KeepAlive(callback);
        Dialann.Close();
    }
}
