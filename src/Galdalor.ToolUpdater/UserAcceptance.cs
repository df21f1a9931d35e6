/*
 * Prints the update messages straight to the console and reads a yes/no answer through the
 * injected console handler.
 */
using System;
using System.Text.RegularExpressions;
using Galdalor.ToolUpdater.Interface;

namespace Galdalor.ToolUpdater
{
    class UserAcceptance
    {
        private ConsoleHandable consoleHandler=null;

        internal UserAcceptance(ConsoleHandable consoleHandler)
        {
            this.consoleHandler = consoleHandler;
        }

        internal void ShowUpdateMessage(Version currentVersion, Version latestVersion, String description)
        {
            // The arguments fill the {0}, {1} and {2} placeholders in order, and the description
            // is printed as given.
            Console.WriteLine("An updated version of the tool is available\r\n" +
                      "The current running version is {0}\r\n" +
                      "The latest version available is {1} with changes for {2}",currentVersion.ToString(),latestVersion.ToString(),description);
        }

        internal void ShowMandatoryUpdateMessage()
        {
            Console.WriteLine("This is a mandatory update for the tool.");
            Console.WriteLine("Please update and reexecute the command");
        }

        internal void ShowNormalUpdateMessage()
        {
            Console.WriteLine("Please download and update from the tool site opened in your favourite browser");
        }

        /// <summary>
        /// Prints a prompt and returns true only when the next input line starts with Y or y after
        /// optional whitespace.
        /// </summary>
        internal bool GetUserAcceptance()
        {
            return GetApprovalForUpdate();
        }
        private bool GetApprovalForUpdate()
        {
            Console.WriteLine("Do you want to update?");
            return HasUserApproved();

        }

        private bool HasUserApproved()
        {
            string input = consoleHandler.GetUserInput();
            // ReadLine gives null at end of input, which counts as a refusal.
            if (input != null && Regex.IsMatch(input, "^\\s*Y", RegexOptions.IgnoreCase))
            {
                return true;
            }
            return false;
        }

    }
}
