/*
 * Holds settings read from XML by XmlSerializer: a package list plus default events, logging,
 * endpoint and timestamp format. ApplyDefaultRules then fills each package's unset settings from
 * those defaults, so it must run after the whole document is read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using NorleVio.DtExec.Classes;

namespace NorleVio.DtExec.TestApplication
{
    [XmlRoot("Configuration")]
    public class Configuration
    {
        /// <summary>
        /// Starts empty, so a document with no packages gives an empty list.
        /// </summary>
        private List<PackageInformation> packages = new List<PackageInformation>();
        private EventsOption defaultEvents = new EventsOption();
        private LoggingOptions defaultLogging = new LoggingOptions();
        private string defaultEndPointToUse = "";
        /// <summary>
        /// A .NET custom date and time format string; a TimeStampFormat element in the document
        /// replaces it.
        /// </summary>
        private string timeStampFormat = "MM/dd/yyyy HH:mm";

        public string TimeStampFormat
        {
            get { return timeStampFormat; }
            set { timeStampFormat = value; }
        }

        public string DefaultEndPointToUse
        {
            get { return defaultEndPointToUse; }
            set { defaultEndPointToUse = value; }
        }

        public EventsOption DefaultEvents
        {
            get { return defaultEvents; }
            set { defaultEvents = value; }
        }

        public LoggingOptions DefaultLogging
        {
            get { return defaultLogging; }
            set { defaultLogging = value; }
        }

        public List<PackageInformation> Packages
        {
            get { return packages; }
            set { packages = value; }
        }

        /// <summary>
        /// Where settings are not defined in each package, replace them with the defaults
        /// </summary>
        public void ApplyDefaultRules()
        {
            foreach (PackageInformation p in Packages)
            {
                // A package's own setting is kept whole; it is never merged with the default.
                if(p.Logging==null)
                    p.Logging = DefaultLogging;
                if (p.Events == null)
                    p.Events = DefaultEvents;
                // Null and empty both count as unset; a whitespace-only endpoint is kept.
                if (p.EndPointToUse == "" || p.EndPointToUse==null)  
                    p.EndPointToUse = DefaultEndPointToUse;
            }
        }
    }
}
