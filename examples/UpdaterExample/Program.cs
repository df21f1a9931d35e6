using System;
using System.Reflection;
using Galdalor.ToolUpdater;
using Galdalor.ToolUpdater.Interface;

namespace UpdaterExample
{
    /// <summary>
    /// A tool that checks itself for updates: its id in the update description and the
    /// description's URL come from the arguments, its file version (1.5.0.0) from this assembly.
    /// </summary>
    public class Program : Updatable
    {
        public string ApplicationID { get; private set; }
        public Uri ServerXmlUrl { get; private set; }
        public Assembly ApplicationAssembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: UpdaterExample.exe <application id> <update description URL>");
                return;
            }
            new Updater().Update(new Program { ApplicationID = args[0], ServerXmlUrl = new Uri(args[1]) });
            Console.WriteLine("The tool goes on after the update check.");
        }
    }
}
