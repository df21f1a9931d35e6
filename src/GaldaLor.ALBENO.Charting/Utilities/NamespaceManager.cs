namespace GaldaLor.ALBENO.Charting.Utilities
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Class to add the XmlNameSpaces Dynamically.
    /// </summary>
    public class NamespaceManager
    {
        /// <summary>
        ///  Used to declare namespace used in the config-file
        /// </summary>
        private static readonly List<string> namespaces = new List<string>
                                        {
                                            "fcache",
                                            "system",
                                            "disk",
                                            "processor",
                                            "ifnet",
                                            "vstorage",
                                            "nfsv3"
                                            ,"nfsv4",
                                            "target",
                                            "lun",
                                            "volume",
                                            "cifs",
                                            "fcp",
                                            "iscsi",
                                            "aggregate",
                                            "qtree",
                                            "quota",
                                            "vfiler",
                                            "ext_cache",
                                            "ext_cache_obj",
                                            "logical_replication_destination",
                                            "logical_replication_source",
                                            "dump",
                                            "ndmp",
                                            "hostadapter",
                                            "audit_ng",
                                            "spinhi",
                                            "incpr_global",
                                            "incpd_global",
                                            "raid",
                                            "perf",
                                            "replication",
                                            "volume_snapmirror_source",
                                            "volume_snapmirror_destination",
                                            "cpu_all",
                                            "pam",
                                            "diskloop",
                                            "lun0x3aconstitient" ////This namespace is to replace :constituent in the config file( As :constituent cannot be defined as a xml prefix)
                                        };

        /// <summary>
        /// The uri to be used
        /// </summary>
        private const string uri = "http://www.w3.org/TR/html4/";

        /// <summary>
        /// Method to add XmlNameSpace to the file and xmlNameSpace should already be defined in the file
        /// </summary>
        /// <param name="xmlFile">The file in which Name Spaces are to be added.</param>
        /// <returns>XmlFile with all the namespaces added.</returns>
        public static string AddNameSpaceAndLoadXml(string xmlFile)
        {
            // User-declared prefixes are read before declarations are stripped, so they can be
            // re-added with the shared URI below.
            List<string> allDefinedNameSpaces = GetAllDefinedNameSpaces(xmlFile);

            // A colon cannot appear inside a prefix, so attribute names such as lun:constituent:x=
            // are rewritten to use the escape 0x3a in place of the inner colon.
            MatchCollection collection = Regex.Matches(xmlFile,@"([\s\n\t]+)([^\s=]+:constituent)(.+?=)",RegexOptions.Singleline); ////a regx to capture namespaces that do not adhere standard rules because they are defined containing constituent:
            foreach (Match match in collection)
            {
                string matchedValue = match.Groups[0].Value;
                string replacedValue = Regex.Replace(matchedValue, @":constituent", "0x3aconstituent");
                // The captured prefix, such as lun0x3aconstituent, is added to the static list so
                // it gets declared; the list is shared and grows across calls.
                string matchedValueForNameSpace = Regex.Matches(replacedValue, @"^[\s\t\n]+([^\s]+constituent)")[0].Groups[1].Value;
                if (!namespaces.Contains(matchedValueForNameSpace))
                {
                    namespaces.Add(matchedValueForNameSpace);
                }

                // Every occurrence of the matched text is replaced, not only the one at this match
                // position.
                xmlFile = xmlFile.Replace(matchedValue, replacedValue);
            }

            List<string> allNameSpaces = GetAllNameSpaces(allDefinedNameSpaces, namespaces);
            StringBuilder builder = new StringBuilder();
            // Each prefix is bound to the fixed URI followed by its own name, giving every prefix
            // a distinct namespace.
            allNameSpaces.ForEach(name => builder.AppendFormat(" xmlns:{0}=\"{1}\"", name, uri + name));

            // All existing xmlns:prefix declarations are removed so the rebuilt set does not
            // produce duplicate attributes on config.
            xmlFile = RemoveAllXmlNameSpaces(xmlFile);
            string replacementValue = string.Format("<config {0} ", builder);
            // This relies on the root tag being written exactly as "<config " with a following
            // space; any other form gets no declarations.
            return xmlFile.Replace("<config ", replacementValue);
        }

        /// <summary>
        /// Method to remove namespace from the file
        /// </summary>
        /// <param name="xmlFile">XmlName space as a string</param>
        /// <returns>XmlFile with namespace removed</returns>
        private static string RemoveAllXmlNameSpaces(string xmlFile)
        {
            return Regex.Replace(xmlFile, @"xmlns:.*?"".*?""", string.Empty);
        }

        /// <summary>
        /// Method to get All NameSpaces.
        /// </summary>
        /// <param name="allDefinedNameSpaces">NameSpaces found in the Xml which is declared by user</param>
        /// <param name="namespaces">namespaces to be defined find in the Xml.</param>
        /// <returns>Combined List of all namespaces.</returns>
        private static List<string> GetAllNameSpaces(List<string> allDefinedNameSpaces, List<string> namespaces)
        {
            List<string> combined = allDefinedNameSpaces.Concat(namespaces).ToList();
            // Distinct keeps the first occurrence, so a prefix both declared and listed appears
            // only once.
            return combined.Distinct().ToList();
        }

        /// <summary>
        /// Method to find all namespace defined by the user in the Xml.
        /// </summary>
        /// <param name="xmlFile">Xml file value as String.</param>
        /// <returns>List of all namespaces defined by user in array in config tag.</returns>
        private static List<string> GetAllDefinedNameSpaces(string xmlFile)
        {
            List<string> nameSpaces = new List<string>();

            // Declarations on every tag are read, since all of them are removed and re-added on
            // the config tag.
            MatchCollection collection = Regex.Matches(xmlFile, @"xmlns:(.*?)\s*\=");
            
            foreach (Match match in collection)
            {
                nameSpaces.Add(match.Groups[1].Value);
            }
           
            return nameSpaces;
        }
    }
}
