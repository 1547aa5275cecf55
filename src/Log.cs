/*
 * Filters, formats and routes diagnostic messages to the Unity console and to optional external
 * subscribers. Every public entry point first asks a shared filter check whether its message type
 * and tag should be logged and whether a stack trace is wanted, and only then formats the text and
 * hands it to one private writer. The writer stamps the message with the local time and a frame or
 * thread marker, prints it through Unity's Debug API when built-in output is enabled, and passes
 * the same data to the callback event. Static switches, the filter delegate and a lazily cached
 * debug-build flag are shared by all callers.
 */
using System;
using System.Threading;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Inside namespace UnityEngine, the name Object binds to UnityEngine.Object rather than
    /// System.Object, so every context parameter must be a Unity object or null; the nested LogType
    /// likewise hides UnityEngine.LogType within this class.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// When false, nothing goes to the Unity console, but subscribers to the callback event
        /// still receive messages.
        /// </summary>
        public static bool enable_buildin = true;											// 启用内置日志
        /// <summary>
        /// Used as the stack-capture choice whenever no filter is set or the filter answers
        /// UseDefault.
        /// </summary>
        public static bool stack_on = false;												// 默认关闭堆栈收集功能

        /// <summary>
        /// Stays 0 until a check runs on the thread whose managed id is 1, and stack traces are
        /// only gathered while it is positive.
        /// </summary>
        private static int is_debug_build = 0;												// 是否是开发Build：0.未知 1.开发 -1.发行

        public enum LogType
        {
            Log = 0,																		// 普通日志
            Warning,																		// 警告日志
            Error,																			// 错误日志
            /// <summary>
            /// Exception entries are printed through Debug.LogException instead of the formatted
            /// text line, and their text is the exception's Message.
            /// </summary>
            Exception,																		// 异常日志
        }

        /// <summary>
        /// frame holds the frame count for messages from thread 1 and the negated managed thread id
        /// for any other thread; stack is null unless stack capture applied.
        /// </summary>
        public delegate void LogCallBack(DateTime time, int frame, LogType type, string tag, string message, string stack);

        public enum LogFilterLevel
        {
            /// <summary>
            /// CheckFilter maps this value to the global stack_on switch and still lets the message
            /// through.
            /// </summary>
            UseDefault = 0,																	// 使用默认等级（当遇到此等级目标时，自动改用默认等级处理）
            Ignore,                                                                         // 忽略
            Log,                                                                            // 仅记录
            LogStack,                                                                       // 带追踪信息的记录
        }

        // 单条日志的过滤回调（Type和Tag同时作为过滤项，方便过滤输出的灵活性）
        public delegate LogFilterLevel LogFilterDelegate(LogType type, string tag);
        /// <summary>
        /// A null filter lets every message through.
        /// </summary>
        public static LogFilterDelegate logFilter = null;

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed in log, so a failing handler neither
        /// stops the call nor reaches the caller.
        /// </summary>
        public static event LogCallBack logCallbackEvent = null;							// 外部日志输出回调

        #region 普通日志（Log）接口

        /// <summary>
        /// Every wrapper below follows one pattern: filter first, so a rejected message costs no
        /// formatting; then write; and any exception on the way, such as a bad format string or a
        /// throwing filter, is logged as an Exception entry instead of reaching the caller.
        /// </summary>
        public static void d (Object context, string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, tag, out stackOn))
                    return;

                // The message object is passed unformatted; log turns it into text with
                // string.Format, so a null message becomes an empty string.
                log (context, LogType.Log, tag, message, stackOn);
            }
            catch (Exception e)
            {
                // The context is kept, so the exception entry still points to the same object in
                // the Unity console.
                Log.e (context, e);
            }
        }

        public static void d (Object context, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, null, out stackOn))
                    return;

                log(context, LogType.Log, null, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        /// <summary>
        /// Without a context, the console entry is not tied to any scene object.
        /// </summary>
        public static void d (string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, tag, out stackOn))
                    return;

                log(null, LogType.Log, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        public static void d (object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, null, out stackOn))
                    return;

                log(null, LogType.Log, null, message, stackOn);
            }
            catch (Exception e)
            {
                Log.e (e);
            }
        }

        /// <summary>
        /// Behaves exactly like the tagged d overload with a context.
        /// </summary>
        public static void dt (Object context, string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, tag, out stackOn))
                    return;

                log(context, LogType.Log, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void dt(string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, tag, out stackOn))
                    return;

                log(null, LogType.Log, tag, message, stackOn);
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Formatting runs only after the filter accepts the message, so a rejected message with
        /// costly arguments does no string work.
        /// </summary>
        public static void dtf (Object context, string tag, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, tag, out stackOn))
                    return;

                // A format string with a placeholder index beyond args, such as "{2}" with two
                // arguments, throws a FormatException that the catch below turns into an Exception
                // entry.
                log(context, LogType.Log, tag, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void dtf(string tag, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, tag, out stackOn))
                    return;

                log(null, LogType.Log, tag, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// The tag is null here, so the filter receives null and the console line shows empty
        /// brackets.
        /// </summary>
        public static void df (Object context, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, null, out stackOn))
                    return;

                log(context, LogType.Log, null, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void df(string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Log, null, out stackOn))
                    return;

                log(null, LogType.Log, null, string.Format(format, args), stackOn);
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }
        #endregion

        #region 警告日志（Warning）接口

        /// <summary>
        /// The warning group repeats the same filter-then-write pattern with LogType.Warning, which
        /// log sends to Debug.LogWarning.
        /// </summary>
        public static void w (Object context, string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, tag, out stackOn))
                    return;

                log(context, LogType.Warning, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void w(Object context, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, null, out stackOn))
                    return;

                log(context, LogType.Warning, null, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void w (string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, tag, out stackOn))
                    return;

                log(null, LogType.Warning, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        public static void w(object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, null, out stackOn))
                    return;

                log(null, LogType.Warning, null, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        public static void wt (Object context, string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, tag, out stackOn))
                    return;

                log(context, LogType.Warning, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void wt(string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, tag, out stackOn))
                    return;

                log(null, LogType.Warning, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Same as dtf, but at warning level.
        /// </summary>
        public static void wtf (Object context, string tag, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, tag, out stackOn))
                    return;

                log(context, LogType.Warning, tag, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void wtf(string tag, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, tag, out stackOn))
                    return;

                log(null, LogType.Warning, tag, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Warning counterpart of df, with no tag.
        /// </summary>
        public static void wf (Object context, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, null, out stackOn))
                    return;

                log(context, LogType.Warning, null, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void wf(string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Warning, null, out stackOn))
                    return;

                log(null, LogType.Warning, null, string.Format(format, args), stackOn);
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }
        #endregion

        #region 错误（Error）与异常（Exception）日志接口

        /// <summary>
        /// The error group uses LogType.Error, which log prints through Debug.LogError.
        /// </summary>
        public static void err (Object context, string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, tag, out stackOn))
                    return;

                log(context, LogType.Error, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void err(Object context, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, null, out stackOn))
                    return;

                log(context, LogType.Error, null, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void err (string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, tag, out stackOn))
                    return;

                log(null, LogType.Error, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        public static void err(object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, null, out stackOn))
                    return;

                log(null, LogType.Error, null, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        public static void errt (Object context, string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, tag, out stackOn))
                    return;

                log(context, LogType.Error, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void errt(string tag, object message)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, tag, out stackOn))
                    return;

                log(null, LogType.Error, tag, message, stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Same as dtf, but at error level.
        /// </summary>
        public static void errtf (Object context, string tag, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, tag, out stackOn))
                    return;

                log(context, LogType.Error, tag, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void errtf(string tag, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, tag, out stackOn))
                    return;

                log(null, LogType.Error, tag, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Error counterpart of df, with no tag.
        /// </summary>
        public static void errf (Object context, string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, null, out stackOn))
                    return;

                log(context, LogType.Error, null, string.Format(format, args), stackOn);
            }
            catch(Exception e)
            {
                Log.e(context, e);
            }
        }

        public static void errf(string format, params object[] args)
        {
            try
            {
                bool stackOn;

                // 过滤检查（如果不需要输出日志直接返回）
                if (!CheckFilter (LogType.Error, null, out stackOn))
                    return;

                log(null, LogType.Error, null, string.Format(format, args), stackOn);
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Unlike the other entry points, it has no try block, so an exception thrown by the filter
        /// here propagates to the caller.
        /// </summary>
        public static void e (Object context, Exception exception)
        {
            // 过滤检查（如果不需要输出日志直接返回）
            bool stackOn;
            // The filter is asked with a null tag, even though the entry is written with the tag
            // "Exception".
            if (!CheckFilter (LogType.Exception, null, out stackOn))
                return;

            // The exception object itself is the message; log detects it with an as-cast to take
            // its Message and its own stack trace.
            log(context, LogType.Exception, "Exception", exception, stackOn);
        }

        public static void e (Exception exception)
        {
            // 过滤检查（如果不需要输出日志直接返回）
            bool stackOn;
            if (!CheckFilter (LogType.Exception, null, out stackOn))
                return;

            log(null, LogType.Exception, "Exception", exception, stackOn);
        }
        #endregion

        // 检查过滤返回 - 是否进行输出，设置是否启用堆栈日志
        private static bool CheckFilter (LogType type, string tag, out bool stackOn)
        {
            // Read once up front so the whole check uses one value of the switch.
            bool global_stackOn = stack_on;

            // Debug.isDebugBuild is queried only from thread 1; calls from other threads before
            // then leave the flag at 0, which keeps stack capture off for them.
            if (is_debug_build == 0 && Thread.CurrentThread.ManagedThreadId == 1)
                is_debug_build = Debug.isDebugBuild ? 1 : -1;

            // 没有设置过滤器时直接使用全局堆栈设置
            if (logFilter == null)
            {
                // With no filter, stack capture falls back to the global switch.
                stackOn = global_stackOn;
                return true;
            }

            // The filter runs on every accepted call, on whatever thread logs, before any
            // formatting.
            LogFilterLevel level = logFilter(type, tag);
            // UseDefault falls back to the global stack_on switch. LogStack forces stack capture
            // on and Log forces it off.
            stackOn = level == LogFilterLevel.UseDefault ? global_stackOn   : level == LogFilterLevel.LogStack;
            // Only Ignore rejects; Log, LogStack and UseDefault all log.
            return level != LogFilterLevel.Ignore;
        }

        // 打出日志
        private static void log (Object context, LogType type, string tag, object message, bool stackOn)
        {
            // 如果内置没有开启 并且 没有外部LOG回调，直接返回
            if (!enable_buildin && logCallbackEvent == null)
                return;

            DateTime now = DateTime.Now;
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Example: a call on thread 1 at frame 1532 gives 1532, while a call on thread 7 gives
            // -7, so the sign tells main-frame entries from others.
            int showId = threadId == 1 ? Time.frameCount : -threadId;

            // Only the e overloads pass an Exception, so this cast selects the exception path.
            Exception exception = message as Exception;

            string logString = null;
            string logStack = null;

            if (exception == null)
            {
                // Format "{0}" gives an empty string for null and otherwise calls ToString on the
                // object.
                logString = string.Format("{0}", message);

                // A stack is built only in a debug build with capture on and at least one
                // subscriber, because the console line below never shows it.
                if (is_debug_build > 0 && stackOn && logCallbackEvent != null)
                {
                    logStack = StackTraceUtility.ExtractStackTrace();

                    // Cuts the first two lines of the trace, the frames inside this class.
                    // Example: newlines at positions 10 and 25 give index 26. With zero or one
                    // newline, IndexOf returns -1, index becomes 0, and the whole trace is kept.
                    int index = logStack.IndexOf('\n', logStack.IndexOf('\n') + 1) + 1;
                    logStack = logStack.Substring(index);
                }
            }
            else
            {
                // The console line for exceptions is built by Debug.LogException, so this text
                // reaches only the callback.
                logString = exception.Message;

                // The trace comes from the exception itself, not from the current call stack, so
                // no frames need to be removed.
                if (is_debug_build > 0 && stackOn && logCallbackEvent != null)
                    logStack = StackTraceUtility.ExtractStringFromException(exception);
            }

            // Unity3D内置Log
            if (enable_buildin)
            {
                if (type == LogType.Exception)
                {
                    // Unity prints the exception with its own trace; the time, marker and tag
                    // prefix are not added for this type.
                    Debug.LogException(exception, context);
                }
                else
                {
                    // Example: 14:03:07 and 250 ms, frame 1532, tag "Net" and text "connected"
                    // give "14:03:07.250 @1532 [Net] connected"; a null tag shows as "[]".
                    string showLog = string.Format("{0:HH:mm:ss.fff} @{1} [{2}] {3}", now, showId, tag, logString);
                    // The switch has no Exception case, since that type is handled above.
                    switch (type)
                    {
                        case LogType.Log:
                            Debug.Log(showLog, context);
                            break;
                        case LogType.Warning:
                            Debug.LogWarning(showLog, context);
                            break;
                        case LogType.Error:
                            Debug.LogError(showLog, context);
                            break;
                    }
                }
            }

            // 外部log回调
            if (logCallbackEvent != null)
            {
                try
                {
                    // Subscribers receive the same timestamp and marker as the console line, plus
                    // the stack, which is null unless captured above.
                    logCallbackEvent(now, showId, type, tag, logString, logStack);
                }
                catch { }
            }
        }
    }
}
