/*
 * Writes a log to the file named by the first argument and echoes every entry to the console. It
 * then logs each installed 1C base with its connection string, and each configuration in the given
 * folder (or the current directory) with the editions it supports. Any exception is caught and
 * logged, so Log.Shutdown still runs. Exit code 1 means only that the log file argument was
 * missing.
 */
using System;
using System.Collections.Generic;
using Alnotor;
using Alnotor.ZalvaVik.Desktop;
using InstallWizard.SampleWizard;

namespace Example
{
    /// <summary>
    /// Logs the installed 1C bases and the supported configurations, and prints each entry.
    /// Usage: Example.exe LOGFILE [FOLDER]
    /// </summary>
    class Program
    {
        /// <summary>
        /// The names are matched by position to the row's boolean sub-items: sub-item i maps to
        /// editions[i - 1].
        /// </summary>
        static readonly string[] editions = { "Mini", "Standard", "Adv", "Full" };

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: Example.exe LOGFILE [FOLDER]");
                return 1;
            }

            Log.Initialize(args[0]);
            // This handler is attached before the first write, so every later entry also reaches
            // the console.
            Log.WriteLogEvent += Console.WriteLine;
            try
            {
                foreach (OneCBase oneCBase in OneCBase.GetInstalledBases())
                    Log.Write(string.Format("1C base {0}: {1}", oneCBase, oneCBase.ConnectionString));

                string folder = args.Length > 1 ? args[1] : Environment.CurrentDirectory;
                foreach (OneCConfigurationElement element in OneCConfigurationElement.GetAvaliableList(folder))
                {
                    ListViewConfigurationItem row = new ListViewConfigurationItem(element, true);
                    List<string> supported = new List<string>();
                    // Index 0 of a ListView item's SubItems is the item's own text, so the loop
                    // starts at 1. Each later sub-item is cast to ListViewSubItemBool.
                    for (int i = 1; i < row.SubItems.Count; i++)
                        if (((ListViewSubItemBool)row.SubItems[i]).IsTrue)
                            supported.Add(editions[i - 1]);

                    Log.Write(string.Format("Configuration {0}: {1}", row.Text, string.Join(", ", supported)));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            Log.Shutdown();
            return 0;
        }
    }
}
