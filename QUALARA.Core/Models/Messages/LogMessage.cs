/*
 * Log entry built only through the Info, Warning and Error factories, since both constructors are
 * private. Each factory records the message, level and the calling member, file and line, which
 * the C# caller-info attributes fill in at the call site. The constructor keeps just the file name
 * from the path and the exception's full ToString text. Properties are get-only; Timestamp is
 * local time at creation.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace QUALARA.Core.Models.Messages
{
    public class LogMessage : MessageBase
    {
        public DateTime Timestamp { get; } = DateTime.Now;

        private LogMessage()
        {
        }

        private LogMessage(
            string message,
            LogMessageLevel level,
            string emitter,
            string sourceFilePath,
            int sourceLineNumber,
            Exception exception = null)
        {
            // Splits on both separators so Windows and Unix paths work: "C:\src\App/Foo.cs" gives
            // "Foo.cs"; an empty path gives "".
            var pathComponents = sourceFilePath.Split('\\', '/');

            Message = message;
            Level = level;
            Emitter = emitter;
            SourceFile = pathComponents.Last();
            SourceLineNumber = sourceLineNumber;
            // Null when no exception is passed, as in Info and Warning.
            ExceptionInfo = exception?.ToString();
        }

        public static LogMessage Info(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
            => new LogMessage(message, LogMessageLevel.Info, memberName, sourceFilePath, sourceLineNumber);

        public static LogMessage Warning(string message,
        [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
            => new LogMessage(message, LogMessageLevel.Warning, memberName, sourceFilePath, sourceLineNumber);

        public static LogMessage Error(string message, Exception exception = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
            => new LogMessage(message, LogMessageLevel.Error, memberName, sourceFilePath, sourceLineNumber, exception);

        public enum LogMessageLevel
        {
            Info,
            Warning,
            Error,
        }

        public string Message { get; }
        public LogMessageLevel Level { get; }
        public string Emitter { get; }
        public string SourceFile { get; }
        public int SourceLineNumber { get; }
        public string ExceptionInfo { get; }
    }
}
