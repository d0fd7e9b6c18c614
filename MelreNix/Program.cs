/*
 * Runs the backup with the process arguments, then waits for Enter so the console output stays
 * visible.
 */
using System;

namespace MelreNix
{
    class Program
    {
        static void Main(string[] args)
        {
           var dataEngine = new BackupEngine();
           dataEngine.BackupData(args);

           Console.ReadLine();
        }
    }
}
