using System;
using Galdalor.CmDownload.Constants;

namespace Galdalor.CmDownload.Utilities
{
    /// <summary>
    /// Shared state for placing text on fixed console rows from several threads.
    /// </summary>
    public static class ConsoleWriter
    {

        private static readonly object consoleWriterLock = new object();

        private static bool lineSet = false;
        private static int line = 0;
        /// <summary>
        /// Gets and sets the Current console writer's current line
        /// </summary>
        public static int Line 
        {
            get { return line; }
            set { line = value; }
        }
         
        private static object sync = new object();

        /// <summary>
        /// The console writer lock object
        /// </summary>
        public static object Sync
        {
            get { return sync; }
        }

        public static void SetLine()
        {
            // A tall buffer keeps rows valid while many rows are handed out; where the console
            // cannot resize its buffer (Mono's buffer is the window), rows past it are not shown.
            try
            {
                Console.SetBufferSize(CmDownloadConst.MaxWidth, CmDownloadConst.MaxHeight);
            }
            catch
            {
            }
            // Rows start just below the current cursor.
            line = Console.CursorTop;
            line++;
        }

        public static void ResetLine()
        {
            lineSet = false;
            line = 0;
        }

        public static void ConsoleWrite(string message, int left, int line, CmLogger Logger=null, bool clearLine = true)
        {
            // Console errors, such as a row past the console's buffer, are ignored; the message
            // still goes to the log.
            try
            {
                if (clearLine)
                {
                    // Clearing writes a full buffer width of spaces over the row before the new text.
                    string clearString = new string(' ', Console.BufferWidth);
                    lock (consoleWriterLock)
                    {
                        Console.SetCursorPosition(0, line);
                        Console.Write(clearString);
                    }
                }
                lock (consoleWriterLock)
                {
                    Console.SetCursorPosition(left, line);
                    Console.Write(message);
                    // The cursor is parked on the row after the last one handed out, not on the
                    // caller's row.
                    Console.SetCursorPosition(0, ConsoleWriter.line + 1);
                }
            }
            catch
            {
            }
            if (Logger != null)
                Logger.Write(message);
        }
    }
}
