/*
 * Rewrites a StringBuilder in place, replacing each character from Path.GetInvalidFileNameChars
 * with an underscore so the text can serve as a file or folder name.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace MelreNix
{
    public static class StringBuilderExtensions
    {
       public static void ToSafeFileName(this StringBuilder builder)
       {
          Path.GetInvalidFileNameChars().Run(ch =>
             {
                builder.Replace(ch, GlobalConstants.SAFE_FILE_PATH_CHAR);
             });
       }
    }
}
