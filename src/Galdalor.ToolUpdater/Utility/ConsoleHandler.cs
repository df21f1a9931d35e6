/*
 * Implements console line input and in-place row writing over System.Console, plus a masked
 * password read.
 */
using System;
using Galdalor.ToolUpdater.Interface;
using System.Text;






namespace Galdalor.ToolUpdater.Utility
{
    class ConsoleHandler : ConsoleHandable
    {
       
        public string GetUserInput()
        {
            string input = Console.ReadLine();
            return input;
        }

        public void ConsoleWrite(string message, int line)
        {
            try
            {
                // Blanking with a full buffer width of spaces can wrap the cursor, so the row is
                // set again before writing, and the cursor ends at the start of the next row. Any
                // exception, such as a row outside the buffer, is swallowed.
                string blank = new string(' ', Console.BufferWidth);
                Console.SetCursorPosition(0, line);
                Console.Write(blank);
                Console.SetCursorPosition(0, line);
                Console.Write(message);
                Console.SetCursorPosition(0, line + 1);
            }
            catch
            {
            }
        }

        public string GetPassword()
        {
            StringBuilder input = new StringBuilder();
            ConsoleKeyInfo consoleKey;
            // Keys are read without echo, and each key other than Backspace or Enter is kept and
            // shown as '*'. Backspace on empty input is ignored, and Enter ends the loop without
            // being kept. So typing a, b, Backspace, c, Enter returns "ac".
            do
            {
                consoleKey = Console.ReadKey(true);
                if (consoleKey.Key != ConsoleKey.Backspace && consoleKey.Key != ConsoleKey.Enter)
                {
                    input.Append(consoleKey.KeyChar);
                    Console.Write("*");
                }
                else if (consoleKey.Key == ConsoleKey.Backspace && input.Length > 0)
                {
                    input = input.Remove(input.Length - 1, 1);
                    Console.Write("\b \b");
                }
            }
            while (consoleKey.Key != ConsoleKey.Enter);
            return input.ToString();			
        }
    }
}
