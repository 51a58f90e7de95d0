/*
 * Writes updater messages to the System.Diagnostics trace listeners under one category, and
 * defines the updater's exception types.
 */
using System;
using System.Diagnostics;

namespace melmenex.uab
{
    /// <summary>
    /// The updater's log, written to the trace.
    /// </summary>
    public static class Logger
    {
        public static void LogInformation(string message)
        {
            Trace.WriteLine(message, "melmenex.uab");
        }

        public static void LogAndThrowException(Exception exception)
        {
            // The full exception text, with its type and stack, is written before the same
            // exception object is thrown.
            Trace.WriteLine(exception.ToString(), "melmenex.uab");
            throw exception;
        }
    }

    public class ApplicationUpdaterException : Exception
    {
        public ApplicationUpdaterException(string message) : base(message) { }
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
