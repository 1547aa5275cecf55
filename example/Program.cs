// Plays the engine's part for Log on the main thread: a listener, a filter and a few frames.
// Any command-line words are logged as one more entry.
using System;
using System.Threading;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        // Prints each entry on one line, then its stack split into indented lines; the tests read
        // stacks back from this output.
        Log.logCallbackEvent += (time, frame, type, tag, message, stack) =>
        {
            Console.WriteLine("listener: {0:HH:mm:ss.fff} @{1} {2} [{3}] {4}", time, frame, type, tag, message);
            if (stack != null)
                foreach (string line in stack.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    Console.WriteLine("    " + line);
        };
        // Net entries get LogStack and Noise entries Log; every other tag keeps the default.
        Log.logFilter = (type, tag) => tag == "Net" ? Log.LogFilterLevel.LogStack
            : tag == "Noise" ? Log.LogFilterLevel.Log : Log.LogFilterLevel.UseDefault;
        var context = new UnityEngine.Object();

        // Set by hand in place of the engine's frame loop.
        Time.frameCount = 1;
        Log.d("starting");
        Log.dt("Net", "connected");
        Time.frameCount = 2;
        Log.wtf("Noise", "{0} packets dropped", 3);
        Log.err(context, "Net", "timeout");
        Time.frameCount = 3;
        // The test expects the next warning, which the filter leaves at the default, to carry a
        // stack.
        Log.stack_on = true;
        Log.wf("{0} frames late", 2);
        try { Fail(); } catch (Exception e) { Log.e(context, e); }
        // Logs once from a second thread, joined so the entry appears before the program ends.
        var worker = new Thread(() => Log.dt("Worker", "loaded"));
        worker.Start();
        worker.Join();
        if (args.Length > 0)
            Log.d(string.Join(" ", args));
    }

    static void Fail()
    {
        throw new InvalidOperationException("bad state");
    }
}
