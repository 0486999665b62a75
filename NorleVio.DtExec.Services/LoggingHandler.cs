using System;
using Microsoft.SqlServer.Dts.Runtime;
using NorleVio.DtExec.Classes;

namespace NorleVio.DtExec.Services
{
    public class LoggingHandler : IDTSLogging
    {
        /// <summary>
        /// Information on what should be logged.
        /// </summary>
        private LoggingOptions Logging;

        /// <summary>
        /// Object to call back to.
        /// </summary>
        private ServiceNorleVioDtExec Caller = null;

        /// <summary>
        /// Instantiates a new logging handler object.
        /// </summary>
        /// <param name="caller">The caller object to call back to.</param>
        /// <param name="logging">The information for logging.</param>
        public LoggingHandler(ServiceNorleVioDtExec caller, LoggingOptions logging)
        {
            this.Caller = caller;
            this.Logging = logging;
        }

        /// <summary>
        /// Gets whether this instance is enabled.
        /// </summary>
        /// <returns>True always</returns>
        public bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Is called to tell the logger the source objects for thegiven events.
        /// </summary>
        /// <param name="eventNames">The names of the events</param>
        /// <returns>Status of each event</returns>
        public bool[] GetFilterStatus(ref string[] eventNames)
        {
            bool[] result = new bool[eventNames.Length];
            for (int i = 0; i < eventNames.Length; i++)
            {
                result[i] = false;
            }
            return result;
        }

        /// <summary>
        /// Gets called when a log event occurs
        /// </summary>
        /// <param name="eventName">Name of the event</param>
        /// <param name="computerName">Name of the computer on which the event occured</param>
        /// <param name="operatorName">Name of the operator on which said event operated</param>
        /// <param name="sourceName">Name of the object that caused the event</param>
        /// <param name="sourceGuid">Guid of the object that caused the event</param>
        /// <param name="executionGuid">Guid of the execution</param>
        /// <param name="messageText">Text of the meessage</param>
        /// <param name="startTime">Start time of the event</param>
        /// <param name="endTime">End time of the event</param>
        /// <param name="dataCode">Data code of the event</param>
        /// <param name="dataBytes">Data bytes of the event</param>
        public void Log(string eventName, string computerName, string operatorName, string sourceName,
            string sourceGuid, string executionGuid, string messageText, DateTime startTime, DateTime endTime,
            int dataCode, ref byte[] dataBytes)
        {
            string text = "";

            if (this.Logging.LogName)
            {
                text += eventName + "\t";
            }

            if (this.Logging.LogStartAndEndTime)
            {
                text += startTime.ToShortTimeString() + "\t";
                text += endTime.ToShortTimeString() + "\t";
            }

            if (this.Logging.LogComputer)
            {
                text += computerName + "\t";
            }

            if (this.Logging.LogOperator)
            {
                text += operatorName + "\t";
            }

            if (this.Logging.LogSourcename)
            {
                text += sourceName + "\t";
            }

            if (this.Logging.LogSourceGUID)
            {
                text += sourceGuid + "\t";
            }

            if (this.Logging.LogExecutionGUID)
            {
                text += executionGuid + "\t";
            }

            if (this.Logging.LogMessage)
            {
                text += messageText + "\t";
            }

            if (text != "")
            {
                Caller.SendBackMessage(LogType.Informational, text);
            }
        }
    }
}
