/*
 * Turns a log message and a captured stack trace into one line of text naming the source file,
 * line, type and method of the code that logged it. The calling frame is found by scanning the
 * trace for the first method declared on an ILogger type and stepping past it by a chosen depth.
 * Compiler-generated methods such as lambdas are detected because their names are not valid
 * identifiers, and readable type and method names are recovered from them before formatting.
 */
namespace Wtf.Net.Imp.Native.Logger.Message
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using WtfPlugin.Net.Api.Service.Logger;
    using System.CodeDom.Compiler;

    [Serializable]
    internal struct ControlMessage
    {
        #region Public properties
        public string Message { get; internal set; }
        public StackTrace MessageStackTrace { get; internal set; }
        #endregion

        /// <summary>
        /// Returns null when the trace has no frames; otherwise the result looks like "[File.cs:42
        /// Type::Method] text", or is an empty string for a lambda whose declaring type is unknown.
        /// </summary>
        public string GetControlMessageDataFormatted(int callStackDepth = 0)
        {
            StackFrame callingFrame = GetCallingFrame(callStackDepth);
            if (callingFrame == null)
            {
                return null;
            }

            StringBuilder formatter = new StringBuilder();
            formatter.Append(!IsAnonymous(callingFrame.GetMethod()) ? 
                GetMessageFromNonAnonymousMethod(callingFrame) : 
                GetMessageFromAnonymousMethod(callingFrame));

            return formatter.ToString();
        }

        private string GetMessageFromAnonymousMethod(StackFrame callingFrame)
        {
            MethodBase method = callingFrame.GetMethod();
            string declaringTypeName = method.DeclaringType?.FullName;
            if (declaringTypeName == null)
            {
                return string.Empty;
            }

            // Example: a lambda's declaring type "A.B.Outer+<>c" is cut at the last '+' to
            // "A.B.Outer", and then only the last dot-separated part, "Outer", is kept.
            int index = declaringTypeName.LastIndexOf("+", System.StringComparison.Ordinal);
            if (index != -1)
            {
                declaringTypeName = declaringTypeName.Remove(index);
            }

            declaringTypeName = declaringTypeName.Split(new[] { "." }, System.StringSplitOptions.RemoveEmptyEntries).Last();

            string anonymousMethodName = method.Name;
            // Takes the text between the first '<' and the first '>', so the generated name
            // "<Run>b__0" yields "Run".
            anonymousMethodName = anonymousMethodName.Substring(anonymousMethodName.IndexOf("<", System.StringComparison.Ordinal) + 1, anonymousMethodName.
                IndexOf(">", System.StringComparison.Ordinal) - anonymousMethodName.IndexOf("<", System.StringComparison.Ordinal) - 1);

            return GetMessageFormatted(callingFrame, declaringTypeName, anonymousMethodName, Message);
        }

        private string GetMessageFromNonAnonymousMethod(StackFrame callingFrame)
        {
            return GetMessageFormatted(callingFrame, Message);
        }

        private StackFrame GetCallingFrame(int callStackDepth)
        {
            if (MessageStackTrace.FrameCount == 0)
            {
                return null;
            }

            StackFrame[] stackFrames = MessageStackTrace.GetFrames();

            int callerILoggerIndex = IndexOfFirstILoggerFrame(stackFrames);
            // When no ILogger frame exists, the loop index equals the array length and frame 0 is
            // used. Otherwise the frame callStackDepth+1 past the first ILogger frame is chosen,
            // so with that frame at index 0 and depth 2 the result is frame 3.
            return callerILoggerIndex == stackFrames.Length ?
                MessageStackTrace.GetFrame(0) :
                MessageStackTrace.GetFrame(callerILoggerIndex + callStackDepth + 1);
        }

        #region Private methods
        /// <summary>
        /// Returns the index of the first frame whose method is declared on a type assignable to
        /// ILogger, or the array length when there is none.
        /// </summary>
        private static int IndexOfFirstILoggerFrame(StackFrame[] stackFrames)
        {
            int i;
            for (i = 0; i < stackFrames.Length; i++)
            {
                if (IsCallerILogger(stackFrames[i]))
                {
                    break;
                }
            }
            return i;
        }

        private static bool IsCallerILogger(StackFrame stackFrame)
        {
            return typeof(ILogger).IsAssignableFrom(stackFrame.GetMethod().DeclaringType);
        }

        private static bool IsAnonymous(MethodBase method)
        {
            // Any method name that is not a valid identifier is treated as anonymous, except a
            // constructor's (.ctor, .cctor), which has no <name> part to recover.
            return !method.IsConstructor && !CodeGenerator.IsValidLanguageIndependentIdentifier(method.Name);
        }

        private static string GetMessageFormatted(
            StackFrame callingFrame, 
            string message)
        {
            MethodBase method = callingFrame.GetMethod();

            string callingMemberName = method.Name;
            // Uses the short Name of the declaring type, without its namespace.
            string callingTypeName = method.DeclaringType.Name;

            return GetMessageFormatted(callingFrame, callingTypeName, callingMemberName, message);
        }

        private static string GetMessageFormatted(
            StackFrame callingFrame, 
            string typeName, 
            string methodName, 
            string message)
        {
            // When the frame carries no file information, the file part is empty and the line is
            // 0.
            return string.Format("[{0}:{1} {2}::{3}] {4}",
                Path.GetFileName(callingFrame.GetFileName()),
                callingFrame.GetFileLineNumber(),
                typeName.Replace(".", "::"),
                methodName,
                message);
        }
        #endregion
    }
}
