/*
 * Parses the command line once into static settings that every other part reads. SetAllOptions
 * reads the switches through SetOptions, decides whether the lookup is by system ID, host name or
 * serial number, normalizes the values, and derives a date range that ends now from the week
 * count. Help and version print their text and then throw an ApplicationException with an empty
 * message, which the caller catches to stop the run. Other argument errors print the message and
 * the help, and are rethrown.
 */
using System;
using System.Linq;
using Galdalor.CmDownload.Constants;

namespace Galdalor.CmDownload.Utilities
{
    public static class Options
    {
        private static readonly string releaseDate = "18 December 2013";
        /// <summary>
        /// Set by PrintVersion, which printHelp also calls, so it is true after help, after
        /// version, or after any argument error.
        /// </summary>
        public static bool isHelpVersion = false;
        public static string Field
        {
            get;
            set;
        }

        /// <summary>
        /// Comma-separated lookup values for the REST field named in Field.
        /// </summary>
        public static string Params
        {
            get;
            set;
        }

        public static int Weeks
        {
            get;
            set;
        }

        public static string command
        {
            get;
            set;

        }

        public static bool zip
        {
            get;
            set;
        }

        public static bool dirserial
        {
            get;
            set;
        }

        /// <summary>
        /// StartDate is always EndDate minus Weeks times 7 days; EndDate is the local time at which
        /// the options are parsed.
        /// </summary>
        public static DateTime StartDate
        {
            get;
            set;
        }

        public static DateTime EndDate
        {
            get;
            set;
        }

        public static string EndDateStr
        {
            get
            {
                return EndDate.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// True when -command was given with a value; it selects command URLs instead of meta and
        /// stats URLs.
        /// </summary>
        public static bool dwnldCommand
        {
            get;
            set;
        }

        public static void SetAllOptions(string[] args)
        {
            SetOptions op = new SetOptions(args);
            try
            {
                // A switch is present when the indexer returns non-null. Help is checked before
                // version, so when both are given only the help is printed.
                if (op[CmDownloadConst.ParamHelp] != null)
                {
                    printHelp();
                    throw new ApplicationException("");
                }
                if(op[CmDownloadConst.ParamVersion]!=null)
                {
                    PrintVersion();
                    throw new ApplicationException("");
                }
                string val = string.Empty;
                val = Normalizestr(op[CmDownloadConst.ParamFiler]);
                if (val != null)
                {
                    // Commas are removed only for the digit test; the value itself keeps them.
                    string withoutCommas = System.Text.RegularExpressions.Regex.Replace(val, ",", "");
                    // All digits means system IDs. A value made only of commas becomes empty after
                    // trimming and also passes, since IsDigitsOnly returns true for an empty
                    // string; that leaves Params empty.
                    if (IsDigitsOnly(withoutCommas))
                    {
                        Options.Field = CmDownloadConst.FieldSysId;
                        string[] vals = val.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        val = string.Empty;
                        Boolean anyAdded = false;
                        foreach (string s in vals)
                        {
                            string v = Normalizestr(s);
                            // Each ID is left-padded with zeros to 10 digits: 12345 becomes
                            // 0000012345, and 123,45 becomes 0000000123,0000000045. Longer IDs are
                            // kept as they are.
                            v = v.PadLeft(10, '0');
                            if (anyAdded)
                                val = val + "," + v;
                            else
                            {
                                val += v;
                                anyAdded = true;
                            }

                        }
                        Options.Params = val;
                    }
                    else
                    {
                        // Anything else, such as a value containing spaces or letters, is taken as
                        // host names.
                        Options.Field = CmDownloadConst.FieldHostName;
                        Options.Params = val;
                    }
                }
                else
                {
                    // -serial is read only when -filer is absent. With neither, the error path
                    // prints the help.
                    val = Normalizestr(op[CmDownloadConst.ParamSerial]);
                    if (val != null)
                    {
                        Options.Field = CmDownloadConst.FieldSysSerialNo;
                        Options.Params = val;
                    }
                    else
                        throw new Exception("No Filer information provided");
                }
                val = op[CmDownloadConst.ParamWeeks];
                val = Normalizestr(val);
                // Defaults to 1 week. 0 is allowed: StartDate then equals EndDate, so no command
                // or stats chunk is built and, outside command mode, only meta URLs remain.
                if (val != null)
                    Options.Weeks = ValidateWeeks(val);
                else
                    Options.Weeks = 1;
                Options.EndDate = DateTime.Now;
                Options.StartDate = EndDate.AddDays(-Options.Weeks*7);
                val = op[CmDownloadConst.ParamCommand];
                Options.command = Normalizestr(val);
                // Normalizestr returns null for a missing or empty value, so an empty -command
                // leaves command mode off.
                if (Options.command != null)
                    Options.dwnldCommand = true;
                else
                    Options.dwnldCommand = false;
                // zip and dirserial are presence flags; any value given with them is ignored.
                if (op[CmDownloadConst.ParamZip] != null)
                    Options.zip = true;
                else
                    Options.zip = false;
                if (op[CmDownloadConst.ParamDirSerial] != null)
                    Options.dirserial = true;
                else
                    Options.dirserial = false;
            }
            catch (ApplicationException)
            {
                // Help and version are rethrown unchanged, so they skip the error message below.
                throw;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                printHelp();
                throw;
            }
        }

        private static int ValidateWeeks(string value)
        {
            int weeks = 0;
            try
            {
                // Non-numeric or out-of-range text makes Convert throw, and that exception is
                // replaced by a message for the user.
                weeks = Convert.ToInt32(value);
            }
            catch
            {
                throw new Exception("Invalid weeks entered");
            }
            if (weeks < 0)
                throw new Exception("Weeks cannot be lesser than 0");
            return weeks;
        }

        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                // Only ASCII 0 to 9 pass; other Unicode digits, signs and spaces fail.
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        private static string Normalizestr(string str)
        {
            if (str== null || str.Equals(string.Empty))
                return null;
            // Only leading commas are removed; empty entries of a list are dropped when it is
            // split.
            str = str.TrimStart(',');
            return str;
        }
        
        private static void PrintVersion()
        {
            isHelpVersion = true;
            var fileVersion = Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyFileVersionAttribute)) as System.Reflection.AssemblyFileVersionAttribute;
            var version = fileVersion.Version;
            var description = Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute)) as System.Reflection.AssemblyDescriptionAttribute;
            Console.WriteLine(description.Description);
            Console.WriteLine("GaldaLor," + releaseDate);
            Console.WriteLine(version);
        }
        private static void printHelp()
        {
            PrintVersion();
            Console.WriteLine("Usage: -\n\n" +
                "cmdownload [-filer system_ID_or_hostname] [-serial system_serial_number]\n           [-weeks number_of_weeks] [-command command_name]\n           [-zip]\n\t\t\t\n" +
                "-filer   Specifies the system ID or hostname you wish to search for. It is\n" +
                "         highly recommended to use system ID as hostnames can be ambiguous.\n" +
                "         System IDs shorter than 10 digits will be padded with zeros.\n" +
                "         \n" +
                "-serial\t Specifies that you wish to search by system serial number.\n" +
                "\n" +
                "-weeks   The number of weeks to download. Defaults to 1.\n" +
                "\n" +
                "-command Search for the output of a specific command. Specify command\n" +
                "         several times if you want the output from several commands. \n" +
                "         Using this option prevents the download of the CM-HOURLY-STATS.gz.\n" +
                "         \n" +
                "-zip     Adds all the downloaded files into a zip file. Not recommended when\n" +
                "         searching for CM-HOURLY-STATS.gz files.\n" +
                "         \n" +
                "-dirserial The parameter forces CmDownload to make directory for placing downloaded files with name as serial number.\n" +
                "         \n" +
                "-version Print version information\n" +
                "\n" +
                "-help    Print this information\r\n\r\n            ");
        }
    }


}
