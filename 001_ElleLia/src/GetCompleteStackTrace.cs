/*
 * Formats a stack trace as one "file, line N" line per frame and uses the current call stack when
 * the exception was never thrown; if formatting itself fails, it returns that error's message.
 */
using System;
using System.Diagnostics;

namespace ElleLia 
{
    public class GetCompleteStackTrace {
        public static string Execute(Exception exception) {
            StackTrace stackTrace = exception.StackTrace != null ? new StackTrace(exception, true) : new StackTrace(true);

            try {
                string msg = "";
                foreach (var frame in stackTrace.GetFrames()) {
                    msg += $"{frame.GetFileName()}, line {frame.GetFileLineNumber()}\n";
                }
                return msg;
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }
    }
}
