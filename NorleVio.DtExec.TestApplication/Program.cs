using System;
using System.Collections.Generic;
using System.IO;
using NorleVio.DtExec.ClientAgent;
using NorleVio.DtExec.Classes;

namespace NorleVio.DtExec.TestApplication
{
    class Program
    {
        /// <summary>
        /// RunPackage rebuilds this list for each package. LogMessage writes each message to every
        /// writer in the list that matches its type.
        /// </summary>
        static List<StreamWriter> LogStream = new List<StreamWriter>();
        static List<StreamWriter> EventStream = new List<StreamWriter>();

        /// <summary>
        /// LoadConfiguration replaces this with the deserialized instance. LogMessage reads its
        /// timestamp format.
        /// </summary>
        static Configuration Config=new Configuration();

        /// <summary>
        /// The file names opened so far in this run. A package that names one of them again appends
        /// to it, so the lines of the packages before it are kept.
        /// </summary>
        static HashSet<string> FilesOpened = new HashSet<string>();

        static void Main(string[] args)
        {
            // The settings file path must be the first argument. With no arguments this throws
            // IndexOutOfRangeException.
            LoadConfiguration(args[0]);

            foreach (PackageInformation package in Config.Packages)
            {
                // Packages run one at a time, in file order.
                if (package.Execute)
                {
                    RunPackage(Config, package);
                }
            }
        }

        static void LoadConfiguration(string fileName)
        {
            ObjectXMLSerializer serializer = new ObjectXMLSerializer();
            // Load returns a new object rather than filling Config, so the result has to be
            // assigned.
            Config = (Configuration)serializer.Load(Config, fileName);
            // Runs before any package, so every package already has logging, events and an
            // endpoint when its streams are opened.
            Config.ApplyDefaultRules();
        }

        public static void LogMessage(LogItem logItem)
        {
            // A log type other than Informational or Event writes nothing.
            switch (logItem.LogType)
            {
                case LogType.Informational:
                    foreach(StreamWriter writer in LogStream )
                    {
                        writer.WriteLine(logItem.TimeStamp.ToString(Config.TimeStampFormat) +" "+ logItem.Message);
                    }
                    break;
                case LogType.Event:
                    foreach (StreamWriter writer in EventStream)
                    {
                        writer.WriteLine(logItem.TimeStamp.ToString(Config.TimeStampFormat) + " " + logItem.Message);
                    }
                    break;
            }
        }

        static void RunPackage(Configuration config, PackageInformation package)
        {
            try
            {
                // The writers from the previous package were closed in its finally block. Clearing
                // the list keeps them from being written to again.
                EventStream.Clear();

                if (package.EventsToConsole == true)
                {
                    EventStream.Add( new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
                }
                if (package.EventsToFileName != "")
                {
                    EventStream.Add(new StreamWriter(package.EventsToFileName, !FilesOpened.Add(package.EventsToFileName)));
                }

                LogStream.Clear();

                if (package.LogToConsole == true)
                {
                    LogStream.Add(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
                }
                if (package.LogToFileName != "")
                {
                    // A log file that is also the events file shares the events writer, as a second
                    // writer could not open the file while the first holds it.
                    LogStream.Add(package.LogToFileName == package.EventsToFileName ? EventStream[EventStream.Count - 1]
                        : new StreamWriter(package.LogToFileName, !FilesOpened.Add(package.LogToFileName)));
                }
                ClientAgent.ClientAgent.ExecutePackage(package, LogMessage);
            }
            finally
            {
                // Close flushes each writer. Until then, buffered lines may not have appeared in
                // the file; the console writers flush each line as it comes.
                foreach (StreamWriter writer in LogStream)
                {
                    writer.Close();
                }
                foreach (StreamWriter writer in EventStream)
                {
                    writer.Close();
                }
            }
        }

    }
}
