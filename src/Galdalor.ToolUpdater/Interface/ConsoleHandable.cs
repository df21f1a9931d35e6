/*
 * Defines console line input and writing a message at a given screen row.
 */
namespace Galdalor.ToolUpdater.Interface
{
    public interface ConsoleHandable
    {
        string GetUserInput();
        void ConsoleWrite(string message, int line);
    }
}
