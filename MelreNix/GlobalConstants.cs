/*
 * Holds the console messages and the replacement character for file names. The format strings
 * take, in turn, the switch key, the post title and thread id, and the post count.
 */
namespace MelreNix
{
    public static class GlobalConstants
    {
        public static readonly string INVALID_CML_SWITCH_FORMAT_STRING_EX = "Invalid switch {0}";
        /// <summary>
        /// ToSafeFileName puts this character in place of every character that is invalid in a file
        /// name.
        /// </summary>
        public static readonly char SAFE_FILE_PATH_CHAR = '_';
        public static readonly string POST_BACKUP_MESSAGE_FORMAT = "Processing post: {0}  - in thread {1}";
        public static readonly string FINAL_BACKUP_MESSAGE_FORMAT = "Total posts: {0}";
        public static readonly string CMDLINE_SHOW_USAGE =
           @"Usage: 
MelreNix.exe -u:<posterous user name> -p:<posterous password> -bd:<backup directory>
Example:MelreNix.exe -u:jdoe@mail.example -p:Rubicon -bd:c:\PosterousBackup
MelreNix.exe -?  - show this help";
        
    }
}
