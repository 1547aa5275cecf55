/*
 * Tests Log through what it visibly produces: lines captured from Console.Out, where the stub
 * engine console writes, and entries gathered by listeners on Log.logCallbackEvent. Each test's
 * constructor resets Log's static switches and redirects the console. Its Dispose unsubscribes
 * every listener added through Subscribe and restores the console. Stacks are checked by running
 * the example as a child process and parsing its listener output with StackOf.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Log keeps static state, and the console is captured: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LogTests : IDisposable
{
    record Entry(DateTime Time, int Frame, Log.LogType Type, string Tag, string Message, string Stack);

    /// <summary>
    /// Its ToString counts calls, so a test can tell whether an argument was ever formatted.
    /// </summary>
    sealed class Counted
    {
        public int Count;
        public override string ToString() { Count++; return "counted"; }
    }

    readonly TextWriter original = Console.Out;
    readonly StringWriter console = new StringWriter();
    /// <summary>
    /// The event is static, so listeners left subscribed would keep receiving entries in later
    /// tests; Dispose removes each one recorded here.
    /// </summary>
    readonly List<Log.LogCallBack> listeners = new List<Log.LogCallBack>();
    // Test threads are never managed thread 1, so entries show the negated thread id.
    readonly string frame = "@" + -Environment.CurrentManagedThreadId;

    /// <summary>
    /// xUnit builds a new instance per test, so these resets run before every test, whatever an
    /// earlier test changed.
    /// </summary>
    public LogTests()
    {
        Log.logFilter = null;
        Log.enable_buildin = true;
        Log.stack_on = false;
        Console.SetOut(console);
    }

    public void Dispose()
    {
        foreach (var listener in listeners)
            Log.logCallbackEvent -= listener;
        Console.SetOut(original);
    }

    void Subscribe(Log.LogCallBack listener)
    {
        Log.logCallbackEvent += listener;
        listeners.Add(listener);
    }

    List<Entry> Listen()
    {
        var entries = new List<Entry>();
        Subscribe((time, frame, type, tag, message, stack) => entries.Add(new Entry(time, frame, type, tag, message, stack)));
        return entries;
    }

    /// <summary>
    /// Console.WriteLine ends each line with Environment.NewLine; dropping empty entries removes
    /// the piece after the last one.
    /// </summary>
    string[] ConsoleLines() => console.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public void EntriesReachTheConsoleWithTimeFrameAndTag()
    {
        Log.d("plain");
        Log.wt("Net", "tagged");
        Log.err(new UnityEngine.Object(), "with context");
        Log.dtf("Net", "{0}+{1}", 1, 2);

        string time = @"\d\d:\d\d:\d\d\.\d{3} ";
        string[] lines = ConsoleLines();
        Assert.Equal(4, lines.Length);
        Assert.Matches("^" + time + frame + @" \[\] plain$", lines[0]);
        // Warning and error lines carry the prefixes that the stub's LogWarning and LogError add;
        // untagged entries show empty brackets.
        Assert.Matches("^Warning: " + time + frame + @" \[Net\] tagged$", lines[1]);
        Assert.Matches("^Error: " + time + frame + @" \[\] with context$", lines[2]);
        Assert.Matches("^" + time + frame + @" \[Net\] 1\+2$", lines[3]);
    }

    [Fact]
    public void ExceptionsGoToTheConsoleUnprefixedAndToListenersTaggedException()
    {
        var entries = Listen();

        Log.e(new UnityEngine.Object(), new InvalidOperationException("bad state"));

        // The stub writes the exception's own text, which begins with its type and message.
        Assert.StartsWith("System.InvalidOperationException: bad state", console.ToString());
        var entry = Assert.Single(entries);
        Assert.Equal(Log.LogType.Exception, entry.Type);
        Assert.Equal("Exception", entry.Tag);
        Assert.Equal("bad state", entry.Message);
    }

    [Fact]
    public void FilterIgnoreDropsTheEntryBeforeFormatting()
    {
        var asked = new List<(Log.LogType, string)>();
        Log.logFilter = (type, tag) =>
        {
            asked.Add((type, tag));
            return tag == "Noise" ? Log.LogFilterLevel.Ignore : Log.LogFilterLevel.UseDefault;
        };
        var entries = Listen();
        var argument = new Counted();

        Log.wtf("Noise", "{0}", argument);
        Assert.Empty(entries);
        Assert.Empty(console.ToString());
        // A count of zero shows that the ignored entry's argument was never formatted.
        Assert.Equal(0, argument.Count);

        Log.err("kept");
        // An untagged call reaches the filter with a null tag.
        Assert.Equal(new[] { (Log.LogType.Warning, "Noise"), (Log.LogType.Error, (string)null) }, asked);
        Assert.Equal("kept", Assert.Single(entries).Message);
    }

    [Fact]
    public void ListenersGetTheEntryWithoutPrefixAndCannotBreakTheCaller()
    {
        var entries = Listen();
        // The test expects the Warning call still to return normally and the earlier listener
        // still to get its entry.
        Subscribe((time, frame, type, tag, message, stack) => throw new InvalidOperationException("listener"));
        DateTime before = DateTime.Now;

        Log.wt("Net", "ready");

        var entry = Assert.Single(entries);
        Assert.InRange(entry.Time, before, DateTime.Now);
        Assert.Equal(-Environment.CurrentManagedThreadId, entry.Frame);
        Assert.Equal(Log.LogType.Warning, entry.Type);
        Assert.Equal("Net", entry.Tag);
        Assert.Equal("ready", entry.Message);
        // With stack_on off from the constructor and no filter, the entry is expected to carry no
        // stack.
        Assert.Null(entry.Stack);
    }

    [Fact]
    public void BuiltinOffSilencesTheConsoleButNotListeners()
    {
        Log.enable_buildin = false;
        var entries = Listen();

        Log.d("quiet");
        Log.e(new InvalidOperationException("quiet failure"));

        Assert.Empty(console.ToString());
        Assert.Equal(new[] { "quiet", "quiet failure" }, entries.Select(entry => entry.Message));
    }

    [Fact]
    public void FailingCallsAreReportedAsExceptionsUnlessIgnored()
    {
        var entries = Listen();

        // Placeholder {1} needs two arguments but only one is given, so string.Format throws
        // FormatException, which is expected back as a single Exception entry.
        Log.df("{1}", "only one argument");
        Assert.Equal(Log.LogType.Exception, Assert.Single(entries).Type);
        Assert.StartsWith("System.FormatException", console.ToString());

        entries.Clear();
        // The filter throws only for the Warning; for the Exception entry reporting that failure
        // it returns UseDefault, so the report is kept with the filter's message.
        Log.logFilter = (type, tag) => type == Log.LogType.Warning
            ? throw new InvalidOperationException("filter failed") : Log.LogFilterLevel.UseDefault;
        Log.w("lost");
        Assert.Equal("filter failed", Assert.Single(entries).Message);

        entries.Clear();
        // Same failure, but every other type is ignored, so its report is dropped too.
        Log.logFilter = (type, tag) => type == Log.LogType.Warning
            ? throw new InvalidOperationException("filter failed") : Log.LogFilterLevel.Ignore;
        Log.w("lost");
        Assert.Empty(entries);
    }

    // Only a call from managed thread 1 reads isDebugBuild, so stacks are read off the example.
    [Fact]
    public void StacksFollowTheFilterOnTheMainThread()
    {
        // Runs the built example as its own process, whose Main runs on managed thread 1.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardOutput = true,
        };
        using var example = Process.Start(start);
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        Assert.Equal(0, example.ExitCode);

        // The example's filter gives Net LogStack, so a stack follows, its first line Main's frame
        // in the stub's Type:Method() form.
        Assert.StartsWith("Program:Main", StackOf(output, "Log [Net] connected"));
        // Logged after the example sets stack_on and left at the default, so a stack is expected
        // here too.
        Assert.StartsWith("Program:Main", StackOf(output, "Warning [] 2 frames late"));
        Assert.Null(StackOf(output, "Log [] starting"));
        Assert.Null(StackOf(output, "Warning [Noise] 3 packets dropped"));
        // For the exception entry the stack holds the exception text, so the trace names the
        // throwing method.
        string trace = StackOf(output, "Exception [Exception] bad state");
        Assert.StartsWith("System.InvalidOperationException: bad state", trace);
        Assert.Contains("Program.Fail()", trace);
    }

    // The listener's line for an entry is followed by its stack, each line indented.
    static string StackOf(string output, string entry)
    {
        // TrimEnd strips a carriage return left by CRLF line ends as well as trailing spaces.
        string[] lines = output.Split('\n').Select(line => line.TrimEnd()).ToArray();
        // Listener lines end with type, bracketed tag and message, which the entry text matches.
        int at = Array.FindIndex(lines, line => line.StartsWith("listener: ") && line.EndsWith(entry));
        Assert.True(at >= 0, entry);
        // Stack lines follow the listener line, each indented four spaces; the first unindented
        // line ends the stack.
        var stack = lines.Skip(at + 1).TakeWhile(line => line.StartsWith("    ")).Select(line => line.Trim()).ToArray();
        return stack.Length == 0 ? null : string.Join("\n", stack);
    }
}
