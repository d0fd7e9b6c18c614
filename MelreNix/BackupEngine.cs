/*
 * Backs up a Posterous account to disk, driven by command-line switches. BackupData parses the
 * arguments and prints usage if a help switch is present or the user, password or backup directory
 * is missing or empty. Otherwise it passes the switches to backupDataInner. That method gets the
 * account with the given credentials and creates a run folder named after the current time, with
 * one Site_<id> folder per site. It then walks the posts in parallel and writes each post body,
 * its media and its comments into a folder for that post. Every generated name goes through
 * ToSafeFileName, and errors during the backup are printed, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BriteLin.Posterous.API;
using System.IO;
using System.Threading;
using System.Diagnostics;


namespace MelreNix
{
   public class BackupEngine
   {
      /// <summary>
      /// These are compared against the parser's keys, which are trimmed and lowercased and keep
      /// their leading dash, so they must stay lowercase with the dash; for example "-bd:c:\x"
      /// yields the key "-bd".
      /// </summary>
      public static readonly string POSTEROUS_USER = "-u";
      public static readonly string POSTEROUS_PASSWORD = "-p";
      public static readonly string BACKUP_DIRECTORY = "-bd";
      public static readonly string HELP_KEY = "-?";
      public static readonly string HELP_ALT_KEY = "-h";
      /// <summary>
      /// Post bodies go to &lt;postId&gt;.posterous, while media and comment files are named with
      /// these prefixes plus a new Guid.
      /// </summary>
      public static readonly string POSTEROUS_FILE_EXTENSION = ".posterous";
      public static readonly string POSTEROUS_MEDIA_FORMAT = "Media_{0}";
      public static readonly string POSTEROUS_COMMENT_FORMAT = "Comment_{0}";
      public static readonly string POSTEROUS_SITE_FORMAT = "Site_{0}";

      /// <summary>
      /// A help switch wins even when all required switches are present. A null array throws here,
      /// and a switch repeated in the arguments makes the parser throw, uncaught, because only
      /// backupDataInner has a try block.
      /// </summary>
      public void BackupData(string[] commandLine)
      {
         if (commandLine == null)
            throw new ArgumentNullException("commandLine");

         var parser = new CommandLineParser();
         var cmSwitches = parser.Parse(commandLine);

         if (cmSwitches.Keys.Any(key => key.Equals(HELP_KEY, StringComparison.OrdinalIgnoreCase)
                                       || key.Equals(HELP_ALT_KEY, StringComparison.OrdinalIgnoreCase)))
         {
            logMessage(GlobalConstants.CMDLINE_SHOW_USAGE);
            return;
         }

         if (!checkSwitches(cmSwitches))
         {
            logMessage(GlobalConstants.CMDLINE_SHOW_USAGE);
            return;
         }

         backupDataInner(cmSwitches);
      }

      private void backupDataInner(Dictionary<string, string> cmSwitches)
      {
         // These indexers cannot miss, because checkSwitches has already required a non-empty
         // value for each key.
         string userName = cmSwitches[POSTEROUS_USER];
         string password = cmSwitches[POSTEROUS_PASSWORD];
         string backupDir = cmSwitches[BACKUP_DIRECTORY];

         try
         {
            IPosterousAccount account = PosterousApplication.Current.GetPosterousAccount(userName, password);

            if (!Directory.Exists(backupDir))
               Directory.CreateDirectory(backupDir);

            // The run folder is named after the local time; on Windows "3/14/2011 10:05:00 AM"
            // becomes "3_14_2011 10_05_00 AM" once the slashes and colons are replaced.
            StringBuilder backupDirectoryName = new StringBuilder(DateTime.Now.ToLocalTime().ToString());
            backupDirectoryName.ToSafeFileName();

            var currentBackupDir = Path.Combine(backupDir, backupDirectoryName.ToString());

            // create folder for each site
            account.Sites.Run(site =>
            {
               // The post loop below rebuilds this same Site_<id> path, so the two formats must
               // stay identical.
               var siteDirPath = Path.Combine(currentBackupDir, String.Format(POSTEROUS_SITE_FORMAT, site.Id.ToString()));
               Directory.CreateDirectory(siteDirPath);
            });

            // Sites and their posts are walked in parallel, and the result selector keeps only the
            // post, so allPosts holds the posts of all sites and its Count is the total logged at
            // the end. Console output order and thread ids vary between runs.
            var allPosts = account.Sites.AsParallel().SelectMany(site => site.Posts.AsParallel().Do(post =>
                     {
                        Console.WriteLine(string.Format(GlobalConstants.POST_BACKUP_MESSAGE_FORMAT, post.Title
                                                        , Thread.CurrentThread.ManagedThreadId));
                     }).Do(post =>
                     {
                        var siteDirName = Path.Combine(currentBackupDir, String.Format(POSTEROUS_SITE_FORMAT, site.Id.ToString()));
                        StringBuilder postBuilder = new StringBuilder(post.Id.ToString());

                        // The sanitized post id names both the post folder and its file, so id 42
                        // on site 7 gives Site_7\42\42.posterous.
                        postBuilder.ToSafeFileName();

                        var postDirName = Path.Combine(siteDirName, postBuilder.ToString());
                        Directory.CreateDirectory(postDirName);

                        var postFileName = Path.Combine(postDirName, postBuilder.ToString() + POSTEROUS_FILE_EXTENSION);
                        // FileMode.Create overwrites any file of the same name left there before.
                        using (FileStream fileStream = File.Open(postFileName, FileMode.Create))
                        using (StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                           streamWriter.Write(post.Body);

                        // Media and comments of one post are written concurrently into the same
                        // folder; the Guid in each name keeps parallel writers off the same file.
                        // Media files get no extension.
                        post.Media.AsParallel().Run(media =>
                        {
                           StringBuilder mediaPath = new StringBuilder(String.Format(POSTEROUS_MEDIA_FORMAT, Guid.NewGuid()));
                           mediaPath.ToSafeFileName();
                           var mediaFileName = Path.Combine(postDirName, mediaPath.ToString());

                           using (FileStream mediaStream = File.Open(mediaFileName, FileMode.Create))
                              media.Content.CopyToStream(mediaStream);
                        });

                        post.Comments.AsParallel().Run(comment =>
                           {
                              StringBuilder commentPath = new StringBuilder(String.Format(POSTEROUS_COMMENT_FORMAT, Guid.NewGuid()));
                              commentPath.ToSafeFileName();
                              var commentFileName = Path.Combine(postDirName, commentPath.ToString());
                              using (FileStream commentStream = File.Open(commentFileName, FileMode.Create))
                              using (StreamWriter commentWriter = new StreamWriter(commentStream, Encoding.UTF8))
                              {
                                 // A comment file holds the author's name on its first line and
                                 // the comment body after it.
                                 commentWriter.WriteLine(comment.Author.Name);
                                 commentWriter.Write(comment.Body);
                              }
                           });
                     }), (site, post) => post)
                       .ToList();

            logMessage(String.Format(GlobalConstants.FINAL_BACKUP_MESSAGE_FORMAT, allPosts.Count));
         }
         catch (Exception exp)
         {
            // Any failure, such as the account lookup or a file write, is only traced and printed.
            // PLINQ delivers worker exceptions wrapped in an AggregateException. The run stops,
            // leaving the files already written.
            Trace.WriteLine(exp);
            Console.WriteLine(exp);
         }

      }

      private bool checkSwitches(Dictionary<string, string> cmSwitches)
      {
         // && short-circuits, so only the first missing or empty switch is reported.
         return checkIfSwitchNullOrEmpty(POSTEROUS_USER, cmSwitches)
                  && checkIfSwitchNullOrEmpty(POSTEROUS_PASSWORD, cmSwitches)
                  && checkIfSwitchNullOrEmpty(BACKUP_DIRECTORY, cmSwitches);
      }

      private bool checkIfSwitchNullOrEmpty(string switchKey, Dictionary<string, string> cmSwitches)
      {
         string switchValue = null;
         // TryGetValue leaves null when the key is absent, and the parser stores an empty string
         // for a switch given without a colon, so both cases fail here.
         cmSwitches.TryGetValue(switchKey, out switchValue);

         if (String.IsNullOrEmpty(switchValue))
         {
            logMessage(String.Format(GlobalConstants.INVALID_CML_SWITCH_FORMAT_STRING_EX, switchKey));
            return false;
         }
         return true;
      }

      private void logMessage(string message)
      {
         Console.WriteLine(message);
      }

   }
}
