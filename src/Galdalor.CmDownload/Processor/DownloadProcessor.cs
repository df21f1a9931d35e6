/*
 * Drives a whole run: it parses the command line into Options, splits the lookup values, and runs
 * one FilerInfo per value on the thread manager with FilerInfoMaxThread. The constructor raises
 * the process-wide HTTP connection limits and, through reflection, switches on the framework's
 * useUnsafeHeaderParsing setting; the finalizer switches it back off. Any exception from parsing
 * or from the run is swallowed, so help, version and bad arguments end after their own output.
 */
using System;
using System.Linq;
using Galdalor.CmDownload.Utilities;
using System.Net.Configuration;
using System.Net;
using System.Reflection;

using GaldaLor.Framework.Threading;
using GaldaLor.Framework.Threading.Types;

namespace Galdalor.CmDownload.Processor
{
    public class DownloadProcessor
    {

        public DownloadProcessor()
        {
            ToggleAllowUnsafeHeaderParsing(true);
            // ServicePointManager settings are process-wide and affect service points created
            // afterwards, so they are set before any request is made.
            ServicePointManager.DefaultConnectionLimit = 1000;
            ServicePointManager.MaxServicePoints = 2000;
        }

        public void Start(string[] args)
        {
            try
            {
                Options.SetAllOptions(args);
                ConsoleWriter.SetLine();
                string[] allFilers = GetAllFilers();
                // Each value from -filer or -serial becomes one work item, handled by its own
                // FilerInfo.
                ThreadManager<string,bool> tm = new ThreadManager<string, bool>(Constants.CmDownloadConst.FilerInfoMaxThread,allFilers.Length,allFilers,CreateDelegate(allFilers), false);
                tm.StartThreads();
                tm.WaitAllThread();

            }
            catch
            {
            }
            finally
            {
                // isHelpVersion is also set when an argument error prints the help, because
                // printHelp goes through PrintVersion.
                if (Options.isHelpVersion)
                    ConsoleWriter.SetLine();
                // Puts the cursor below all reserved progress rows so later output does not
                // overwrite them; a row past the console's buffer is ignored.
                try
                {
                    Console.CursorTop = ConsoleWriter.Line;
                }
                catch
                {
                }
            }
        }
        ~DownloadProcessor()
        {
            ToggleAllowUnsafeHeaderParsing(false);
        }

        private  ThreadAction<string, bool>[] CreateDelegate(string[] allParams)
        {
            // Uses one FilerInfo per value, because a FilerInfo keeps the value, host and serial
            // it looked up in instance fields.
            ThreadAction<string, bool>[] delegates = new ThreadAction<string, bool>[allParams.Count()];
            for (int i = 0; i < allParams.Count(); i++)
            {
                FilerInfo filerinfo = new FilerInfo();

                delegates[i] = new ThreadAction<string, bool>(filerinfo.Invoke);
            }
            return delegates;
        }

        private  bool ToggleAllowUnsafeHeaderParsing(bool enable)
        {
            // Walks through the internals of System.Net in four steps: the assembly holding
            // SettingsSection, its internal SettingsSectionInternal type, the static non-public
            // Section property, and finally the private useUnsafeHeaderParsing field. If any step
            // finds nothing it returns false without changing anything; the callers ignore the
            // result.
            Assembly assembly = Assembly.GetAssembly(typeof(SettingsSection));
            if (assembly != null)
            {
                Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    object anInstance = settingsSectionType.InvokeMember("Section", BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, enable);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

       
        private string[] GetAllFilers()
        {
            // Splits on commas only. For system IDs, Options has already padded each entry and
            // dropped the empty ones.
            return Options.Params.Split(',');
        }

    }

}
