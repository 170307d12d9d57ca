/*
 * Appends timestamped lines to a per-day text file in the Logs folder beside the application. A
 * shared lock serializes writers from all threads, and write failures are ignored.
 */
using System;
using System.IO;
using Starter.Library.CO.Lib;

namespace Starter.Sync.Lib
{
    internal static class LogHelper
    {
        static readonly object s_locker = new object();

        public static void InitFolder()
        {
            LogManager.InitFolder();
        }
        public static void Write(string message, Exception ex)
        {
            // Message, exception text and stack trace are joined into one entry.
            Write(message + $"\nException: {ex.Message}\n" + ex.StackTrace);
        }
        public static void Write(string message)
        {
            lock (s_locker)
            {
                try
                {
                    // Opened in append mode on each call and closed right away, so each day's file
                    // gathers every line written that day.
                    using (var sr = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", $"StarterSync_{DateTime.Now:yyyy-MM-dd}.txt"), true))
                    {
                        sr.WriteLine($"[{DateTime.Now.ToString()}] {message}");
                    }
                }
                catch
                {
                }
            }
        }
    }
}
