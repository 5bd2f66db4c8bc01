// Part of the stand-in for the absent Velletra.Base library.
using System;

namespace Velletra.Base.Core
{
    /// <summary>
    /// Diagnostic messages, one line each on standard error.
    /// </summary>
    public static class DebugOutput
    {
        public static void Warning(string message) => Out("warning", message);
        public static void Error(string message) => Out("error", message);
        public static void Info(string message) => Out("info", message);

        /// <summary>Writes "category: message".</summary>
        public static void Out(string category, string message)
        {
            Console.Error.WriteLine(category + ": " + message);
        }
    }
}
