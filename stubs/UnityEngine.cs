// A plain stand-in for the Unity engine, which these machines lack: only the members that
// src/Log.cs calls, so that the library builds and runs outside the engine. It is not the engine.
using System;
using System.Diagnostics;
using System.Text;

namespace UnityEngine
{
    // The engine's object class, the type of every context parameter.
    public class Object
    {
    }

    public static class Debug
    {
        // Whether this is a development build: follows the build configuration.
        public static bool isDebugBuild
        {
#if DEBUG
            get { return true; }
#else
            get { return false; }
#endif
        }

        // The engine console: one line a message on standard output.
        public static void Log(object message, Object context)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message, Object context)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message, Object context)
        {
            Console.WriteLine("Error: " + message);
        }

        // Writes the exception's type, message and trace.
        public static void LogException(Exception exception, Object context)
        {
            Console.WriteLine(exception);
        }
    }

    public static class Time
    {
        // The frame counter, advanced by whoever plays the engine's frame loop.
        public static int frameCount;
    }

    public static class StackTraceUtility
    {
        // The current call stack, one frame a line, beginning at the caller of this method.
        public static string ExtractStackTrace()
        {
            StringBuilder text = new StringBuilder();
            foreach (StackFrame frame in new StackTrace(1, true).GetFrames())
            {
                var method = frame.GetMethod();
                text.Append(method == null ? "?" : method.DeclaringType + ":" + method.Name + "()");
                if (frame.GetFileName() != null)
                    text.Append(" (at " + frame.GetFileName() + ":" + frame.GetFileLineNumber() + ")");
                text.Append('\n');
            }
            return text.ToString();
        }

        public static string ExtractStringFromException(object exception)
        {
            Exception e = (Exception)exception;
            return e.GetType() + ": " + e.Message + "\n" + e.StackTrace;
        }
    }
}
