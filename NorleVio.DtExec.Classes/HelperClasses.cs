/*
 * Holds the settings for one package run and the records that report on it, as plain serializable
 * data with no behavior. PackageInformation is the XmlSerializer root; it nests LoggingOptions and
 * EventsOption flag sets and a list of PackageConfiguration name/value pairs. Every flag defaults
 * to false until it is read in or set. LogItem carries a timestamped message and its LogType
 * through DataContractSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace NorleVio.DtExec.Classes
{
    #region Package Information

    /// <summary>
    /// XmlRoot names the element only when this type is the document root. Public read/write
    /// properties, not the private fields, become child elements. The implicit parameterless
    /// constructor lets XmlSerializer create the object.
    /// </summary>
    [XmlRoot("Package")]
    public class PackageInformation
    {
        string name = "";
        string path = "";
        bool execute = false;
        int order = 0;
        /// <summary>
        /// Logging and Events start as null, so readers must check them before use. XmlSerializer
        /// writes no element for a null member.
        /// </summary>
        LoggingOptions logging = null;
        EventsOption events = null;
        bool logToConsole = false;
        bool eventsToConsole = false;
        string logToFileName = "";
        string password = "";
        string eventsToFileName = "";
        /// <summary>
        /// Unlike the other strings, this one has no initializer, so it is null rather than empty
        /// until set.
        /// </summary>
        string endPointToUse;
        /// <summary>
        /// Starts as an empty list so callers can add items without a null check. The setter can
        /// still replace it with null.
        /// </summary>
        List<PackageConfiguration> configurations = new List<PackageConfiguration>();


        public List<PackageConfiguration> Configurations
        {
            get { return configurations; }
            set { configurations = value; }
        }
        public string EndPointToUse
        {
            get { return endPointToUse; }
            set { endPointToUse = value; }
        }
        public bool LogToConsole
        {
            get { return logToConsole; }
            set { logToConsole = value; }
        }
        public bool EventsToConsole
        {
            get { return eventsToConsole; }
            set { eventsToConsole = value; }
        }
        public string LogToFileName
        {
            get { return logToFileName; }
            set { logToFileName = value; }
        }
        public string EventsToFileName
        {
            get { return eventsToFileName; }
            set { eventsToFileName = value; }
        }
        public LoggingOptions Logging
        {
            get { return logging; }
            set { logging = value; }
        }
        public EventsOption Events
        {
            get { return events; }
            set { events = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        public bool Execute
        {
            get { return execute; }
            set { execute = value; }
        }
        public int Order
        {
            get { return order; }
            set { order = value; }
        }
    }

    /// <summary>
    /// When nested in PackageInformation, the element name comes from the Logging property, not
    /// from this XmlRoot. Each flag defaults to false, so an element that leaves a flag out keeps
    /// it off.
    /// </summary>
    [XmlRoot("Logging")]
    public class LoggingOptions
    {
        bool logName = false;
        bool logComputer = false;
        bool logOperator = false;
        bool logSourcename = false;
        bool logSourceGUID = false;
        bool logExecutionGUID = false;
        bool logMessage = false;
        bool logStartAndEndTime = false;

        public bool LogName
        {
            get { return logName; }
            set { logName = value; }
        }
        public bool LogComputer
        {
            get { return logComputer; }
            set { logComputer = value; }
        }
        public bool LogOperator
        {
            get { return logOperator; }
            set { logOperator = value; }
        }
        public bool LogSourcename
        {
            get { return logSourcename; }
            set { logSourcename = value; }
        }
        public bool LogSourceGUID
        {
            get { return logSourceGUID; }
            set { logSourceGUID = value; }
        }
        public bool LogExecutionGUID
        {
            get { return logExecutionGUID; }
            set { logExecutionGUID = value; }
        }
        public bool LogMessage
        {
            get { return logMessage; }
            set { logMessage = value; }
        }
        public bool LogStartAndEndTime
        {
            get { return logStartAndEndTime; }
            set { logStartAndEndTime = value; }
        }
    }

    /// <summary>
    /// As with LoggingOptions, the Events property name decides the nested element name. Any report
    /// flag missing from the XML stays false.
    /// </summary>
    [XmlRoot("Events")]
    public class EventsOption
    {
        bool reportPreValidate = false;
        bool reportPostValidate = false;
        bool reportPreExecute = false;
        bool reportPostExecute = false;
        bool reportErrors = false;
        bool reportVariableValueChanged = false;
        bool reportCustomEvents = false;
        bool reportTaskFailed = false;
        bool reportInformation = false;
        bool reportWarnings = false;
        bool reportProgress = false;

        public bool ReportProgress
        {
            get { return reportProgress; }
            set { reportProgress = value; }
        }
        public bool ReportPreValidate
        {
            get { return reportPreValidate; }
            set { reportPreValidate = value; }
        }
        public bool ReportPostValidate
        {
            get { return reportPostValidate; }
            set { reportPostValidate = value; }
        }
        public bool ReportPreExecute
        {
            get { return reportPreExecute; }
            set { reportPreExecute = value; }
        }
        public bool ReportPostExecute
        {
            get { return reportPostExecute; }
            set { reportPostExecute = value; }
        }
        public bool ReportErrors
        {
            get { return reportErrors; }
            set { reportErrors = value; }
        }
        public bool ReportVariableValueChanged
        {
            get { return reportVariableValueChanged; }
            set { reportVariableValueChanged = value; }
        }
        public bool ReportCustomEvents
        {
            get { return reportCustomEvents; }
            set { reportCustomEvents = value; }
        }
        public bool ReportTaskFailed
        {
            get { return reportTaskFailed; }
            set { reportTaskFailed = value; }
        }

        public bool ReportInformation
        {
            get { return reportInformation; }
            set { reportInformation = value; }
        }
        public bool ReportWarnings
        {
            get { return reportWarnings; }
            set { reportWarnings = value; }
        }
    }

    /// <summary>
    /// A single name/value pair; both strings are null until set. Nothing here checks that a Name
    /// is unique within a Configurations list.
    /// </summary>
    public class PackageConfiguration
    {
        string name;
        string value;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Value
        {
            get { return value; }
            // Inside a setter, the name value means the incoming argument, so the field of the
            // same name is reached through this. In the getter above there is no parameter, so
            // value is the field.
            set { this.value = value; }
        }
    }

    #endregion


    /// <summary>
    /// DataContractSerializer writes only the members marked DataMember, which here are the three
    /// properties, not the fields behind them.
    /// </summary>
    [DataContract]
    public class LogItem
    {
        string message;
        LogType logType;
        /// <summary>
        /// If never set, TimeStamp stays DateTime.MinValue and LogType stays Informational, the
        /// enum's zero value.
        /// </summary>
        DateTime timeStamp;

        
        [DataMember]
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        [DataMember]
        public LogType LogType
        {
            get { return logType; }
            set { logType = value; }
        }

        [DataMember]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }

    /// <summary>
    /// With no explicit values, Informational is 0 and Event is 1. Because the enum has no
    /// DataContract attribute, DataContractSerializer serializes all of its members by name.
    /// </summary>
    public enum LogType
    {
        Informational, Event
    }
}
