/*
 * Turns arguments of the form -key:value into a dictionary keyed by the trimmed, lowercased text
 * before the first colon, with the trimmed rest as the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriteLin.Posterous.API;

namespace MelreNix
{
   public class CommandLineParser
   {
      public static readonly char COMMAND_PARTS_SEPARATOR = '-';
      public static readonly char COMMAND_VALUE_SEPARATOR = ':';
      public const Int32 MIN_KEY_PARTS = 1;
      public const Int32 MAX_KEY_PARTS = 2;

      public virtual Dictionary<string, string> Parse(string[] commandLine)
      {
         if (commandLine == null)
            throw new ArgumentNullException("commandLine");

         return parseInner(commandLine);
      }

      private Dictionary<string, string> parseInner(string[] commandLine)
      {
         // Splitting into at most MAX_KEY_PARTS pieces keeps later colons in the value, so
         // "-bd:c:\PosterousBackup" gives the key "-bd" and the value "c:\PosterousBackup". An
         // argument without a colon yields one part and an empty value.
         var cmSwitches = from part in commandLine
                          let keyValuePair = part.Split(new char[] { CommandLineParser.COMMAND_VALUE_SEPARATOR }
                          , CommandLineParser.MAX_KEY_PARTS)
                          select new
                          {
                             Key = keyValuePair.First().Trim().ToLower(),
                             Value = keyValuePair.Length > CommandLineParser.MIN_KEY_PARTS ? keyValuePair.Last().Trim() : string.Empty
                          };

         // A switch given twice, even in different case, makes ToDictionary throw an
         // ArgumentException.
         return cmSwitches.ToDictionary(kvKeySelector => kvKeySelector.Key, kvValueSelector => kvValueSelector.Value);

      }
   }
}
