using System;

namespace TALLENEX.Shared.Utility
{
    /// <summary>
    /// Reports errors to the user; here on the error console.
    /// </summary>
    public class ErrorHandler
    {
        public enum ErrorLevel { Error }

        public static readonly ErrorHandler Instance = new ErrorHandler();

        public void ReportErrorMessageBoxNoLog(string message, Exception exception, ErrorLevel level)
        {
            Console.Error.WriteLine(level + ": " + message + (exception == null ? "" : " (" + exception.Message + ")"));
        }
    }
}
