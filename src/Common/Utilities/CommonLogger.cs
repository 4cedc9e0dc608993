/*
 * Provides console loggers from one shared factory, thin wrappers that fix the common log calls to
 * plain string arguments, and two string tests for case-insensitive equality and zero answers.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Pegasus.Common.Utilities
{
    /// <summary>Loggers from one factory that writes to the console (standard error).</summary>
    public static class CommonLogger
    {
        /// <summary>
        /// Created once, when the class is first used. A standard-error threshold of Trace, the
        /// lowest level, sends every message to standard error instead of standard output.
        /// </summary>
        private static readonly ILoggerFactory Factory =
            LoggerFactory.Create(builder => builder.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));

        public static ILogger GetCurrent(Type type)
        {
            return Factory.CreateLogger(type);
        }

        public static ILogger GetCurrent(string name)
        {
            return Factory.CreateLogger(name);
        }
    }

    public static class CommonLoggerExtensions
    {
        public static void LogInformation(this ILogger logger, string message)
        {
            // Fully qualified, because an extension call here would bind to this same wrapper and
            // recurse without end.
            Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(logger, message);
        }

        public static void LogDebug(this ILogger logger, string message)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(logger, message);
        }

        public static void LogError(this ILogger logger, string template, object arg0, object arg1)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(logger, template, arg0, arg1);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Despite the name, this compares ordinally, ignoring case. Two nulls are equal, and null
        /// never equals a non-null string.
        /// </summary>
        public static bool EqualsWithUpperInvariant(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the answer is empty or a number equal to 0.</summary>
        public static bool IsZeroResult(this string answerResult)
        {
            // NumberStyles.Any accepts spaces, signs, thousands separators and parentheses. " 0.00
            // ", "-0" and null all give true, while "abc" and "0.5" give false.
            return string.IsNullOrEmpty(answerResult) ||
                   double.TryParse(answerResult, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) && value == 0.0;
        }
    }
}
