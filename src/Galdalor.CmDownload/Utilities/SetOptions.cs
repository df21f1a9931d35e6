/*
 * Parses command-line words into a name-to-value map read through the indexer, which returns null
 * for absent names. A word with one or two leading dashes names a parameter, and the next plain
 * word becomes its value with surrounding quotes stripped. A name given more than once joins its
 * values with commas, and a name with no value gets "true".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galdalor.CmDownload.Utilities
{
     public class SetOptions
     {
         private Dictionary<string, string> parameters; 

         /// <summary>
         /// The order of these names decides which one an abbreviation expands to when several
         /// match.
         /// </summary>
         private String[] parameterNames = new[] { Constants.CmDownloadConst.ParamFiler, Constants.CmDownloadConst.ParamSerial, Constants.CmDownloadConst.ParamCommand, Constants.CmDownloadConst.ParamDirSerial, Constants.CmDownloadConst.ParamZip, Constants.CmDownloadConst.ParamWeeks, Constants.CmDownloadConst.ParamHelp, Constants.CmDownloadConst.ParamVersion};

         public SetOptions(string[] args)
         {
             Parse(args);
         }

         public string this[string Param]
         {
             get
             {
                 if (parameters.ContainsKey(Param))
                     return parameters[Param];
                 else
                     return null;

             }
         }

         private void Parse(string[] args)
         {
             parameters = new Dictionary<string, string>();
             // Split with a limit of 2 gives two parts ("" and the name) for a dashed word, e.g.
             // "--zip" gives "zip", and one part for a plain word.
             Regex spliter = new Regex(@"^-{1,2}",
                 RegexOptions.IgnoreCase | RegexOptions.Compiled);

             // Drops one optional quote at each end, e.g. "'abc'" gives "abc".
             Regex remover = new Regex(@"^['""]?(.*?)['""]?$",
                 RegexOptions.IgnoreCase | RegexOptions.Compiled);

             string Parameter = null;

             foreach (string Word in args)
             {
                 string[] Parts = spliter.Split(Word, 2); 
                 switch (Parts.Length)
                 {
                     case 1:
                         // A plain word with no pending parameter is ignored.
                         if (Parameter != null)
                         {
                             Parts[0] = remover.Replace(Parts[0], "$1");

                             if (!parameters.ContainsKey(Parameter))
                                 parameters.Add(Parameter, Parts[0]);
                             else
                             {
                                 // Repeats accumulate, e.g. "-s a -s b" gives "a,b".
                                 string tempvalue = parameters[Parameter];
                                 tempvalue = tempvalue + "," + Parts[0];
                                 parameters[Parameter] = tempvalue;
                             }
                             // A parameter takes one value only; a second plain word after it is
                             // ignored.
                             Parameter = null;
                         }
                         break;

                     case 2:
                         if (Parameter != null)
                         {
                             // A parameter followed directly by another parameter is a flag and
                             // gets "true", unless it already has a value.
                             if (!parameters.ContainsKey(Parameter))
                                 parameters.Add(Parameter, "true");
                         }
                         Parameter = Parts[1];
                         // The lowercased name expands to the first known name starting with it,
                         // e.g. "-Ser" could become the serial parameter; a name that matches
                         // nothing is kept as typed.
                         var conditionalParameter = parameterNames.Where(arg => arg.StartsWith(Parameter.ToLower()));
                         if (conditionalParameter != null)
                         {
                             if (conditionalParameter.Count() > 0)
                                 Parameter = conditionalParameter.First();
                         }
                         break;
                     default:
                         break;
                 }

             }
             // A parameter at the very end of the arguments is a flag and gets "true".
             if (Parameter != null)
             {
                 if (!parameters.ContainsKey(Parameter))
                     parameters.Add(Parameter, "true");
             }
         }
      
     }
}
