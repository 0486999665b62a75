/*
 * Relays the events the SSIS runtime raises during one package run to the service's client as
 * Event-type log messages. The runtime calls the overrides, and each one first checks its own flag
 * in the EventsOption passed to the constructor. When the flag is set, the override builds a text
 * and hands it to LogEventsProviderEvent, which prefixes the sender's container path from
 * GetNameFor and sends the line through the caller's SendBackMessage. When the flag is clear,
 * every override that takes a fireAgain argument sets it to false, so the runtime can stop raising
 * that event to this handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Dts.Runtime;
using NorleVio.DtExec.Classes;

namespace NorleVio.DtExec.Services
{
    /// <summary>
    /// Receives runtime callbacks as a DefaultEvents subclass, so only the overridden events
    /// produce output.
    /// </summary>
    public class EventHandler : DefaultEvents
    {
        /// <summary>
        /// Information on what events are needed to be caught.
        /// </summary>
        private EventsOption EventOptions;

        /// <summary>
        /// Caller ServiceNorleVioDtExec
        /// </summary>
        private ServiceNorleVioDtExec Caller = null;

        /// <summary>
        /// Instantiates the object
        /// </summary>
        /// <param name="caller">The callback our service</param>
        /// <param name="eventOptions">The information for setting up for the events.</param>
        public EventHandler(ServiceNorleVioDtExec caller, EventsOption eventOptions)
        {
            // Both values are used on every logged event: a null caller throws on the first
            // message, and a null options object throws on the first callback.
            this.Caller = caller;
            this.EventOptions = eventOptions;
        }

        /// <summary>
        /// Gets the name for the event given
        /// </summary>
        /// <param name="eventsProvider">The object that created the event.</param>
        /// <returns>The name of the object, prefixed by the path leading to the event.</returns>
        private string GetNameFor(Microsoft.SqlServer.Dts.Runtime.EventsProvider eventsProvider)
        {
            // Collects names from the sender up to the root of its Parent chain, so the list runs
            // from innermost to outermost.
            List<string> container = new List<string>();
            string result = "";
            EventsProvider cur = eventsProvider;
            do
            {
                container.Add(cur.Name);
                // The loop ends when a container has no parent, which is normally the package
                // itself.
                cur = (EventsProvider)cur.Parent;
            } while (cur != null);

            // Joins the names outermost first, e.g. ["Load","Seq","Pkg"] becomes "Pkg\Seq\Load\".
            for (int i = container.Count - 1; i >= 0; --i)
            {
                result += container[i] + "\\";
            }

            // Drops the trailing backslash; the do-while always adds at least one name, so result
            // is never empty here.
            return result.Substring(0, result.Length - 1);
        }

        public override void OnPreExecute(Executable exec, ref bool fireAgain)
        {
            base.OnPreExecute(exec, ref fireAgain);

            if (this.EventOptions.ReportPreExecute)
            {
                // A Package is also an EventsProvider, so a package start produces the package
                // summary and then the ordinary PreExecute line.
                if (exec is Package)
                {
                    this.LogPackageStart(exec as Package);
                }
                if (exec is EventsProvider)
                {
                    this.LogEventsProviderEvent(exec as EventsProvider, "PreExecute");
                }
            }
            else
            {
                // Tells the runtime this handler does not need further PreExecute events.
                fireAgain = false;
            }
        }

        public override void OnInformation(DtsObject source, int informationCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError, ref bool fireAgain)
        {
            base.OnInformation(source, informationCode, subComponent, description, helpFile, helpContext, idofInterfaceWithError, ref fireAgain);

            if (this.EventOptions.ReportInformation)
            {
                
                if (source is EventsProvider)
                {
                    this.LogEventsProviderEvent(source as EventsProvider, description);
                }
            }
            else
            {
                fireAgain = false;
            }
        }

        public override bool OnError(DtsObject source, int errorCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError)
        {
            // The base result is returned unchanged, so whether errors are reported has no effect
            // on what the runtime is told.
            bool result = base.OnError(source, errorCode, subComponent, description, helpFile, helpContext, idofInterfaceWithError);

            if (this.EventOptions.ReportErrors)
            {
                if (source is EventsProvider)
                {
                    // "X" formats the code in hex, e.g. 255 prints as "0xFF"; negative codes print
                    // as eight hex digits.
                    this.LogEventsProviderEvent(source as EventsProvider, string.Format("Error: {0} 0x{1} : {2}", subComponent, errorCode.ToString("X"), description));
                }
            }
            return result;
        }

        public override void OnPostValidate(Executable exec, ref bool fireAgain)
        {
            base.OnPostValidate(exec, ref fireAgain);

            if (this.EventOptions.ReportPostValidate)
            {
                if (exec is EventsProvider)
                {
                    this.LogEventsProviderEvent(exec as EventsProvider, "post validate");
                }
            }
            else
            {
                fireAgain = false;
            }
        }

        public override void OnPreValidate(Executable exec, ref bool fireAgain)
        {
            base.OnPreValidate(exec, ref fireAgain);

            if (this.EventOptions.ReportPreValidate)
            {
                if (exec is EventsProvider)
                {
                    this.LogEventsProviderEvent(exec as EventsProvider, "pre validate");
                }
            }
            else
            {
                fireAgain = false;
            }
        }

        public override void OnVariableValueChanged(DtsContainer DtsContainer, Variable variable, ref bool fireAgain)
        {
            // Unlike the validate and execute handlers, this one calls the base implementation
            // only when the flag is set.
            if (this.EventOptions.ReportVariableValueChanged)
            {
                base.OnVariableValueChanged(DtsContainer, variable, ref fireAgain);

                if (DtsContainer is EventsProvider)
                {
                    string value = "";
                    // A variable with no value is shown as "(NULL)" instead of throwing on
                    // ToString.
                    if (variable.Value == null)
                    {
                        value = "(NULL)";
                    }
                    else
                    {
                        value = variable.Value.ToString();
                    }
                    this.LogEventsProviderEvent(DtsContainer as EventsProvider, string.Format("Variable {0} changed value to {1}", variable.Name, value));
                }
            }
            else
            {
                fireAgain = false;
            }
        }

        public override void OnCustomEvent(TaskHost taskHost, string eventName, string eventText, ref object[] arguments, string subComponent, ref bool fireAgain)
        {
            if (this.EventOptions.ReportCustomEvents)
            {
                base.OnCustomEvent(taskHost, eventName, eventText, ref arguments, subComponent, ref fireAgain);

                // A TaskHost is passed straight through without a type check, since it is itself
                // an EventsProvider.
                this.LogEventsProviderEvent(taskHost, string.Format("Custom Event: {0} - {1}", eventName, eventText));
            }
            else
            {
                fireAgain = false;
            }
        }

        /// <summary>
        /// This event has no fireAgain argument, so when the flag is clear it is silently ignored.
        /// </summary>
        public override void OnTaskFailed(TaskHost taskHost)
        {
            if (this.EventOptions.ReportTaskFailed)
            {
                base.OnTaskFailed(taskHost);
            
                this.LogEventsProviderEvent(taskHost, "Task FAILED");
            }
        }

        public override void OnProgress(TaskHost taskHost, string progressDescription, int percentComplete, int progressCountLow, int progressCountHigh, string subComponent, ref bool fireAgain)
        {
            if (this.EventOptions.ReportProgress)
            {
                base.OnProgress(taskHost, progressDescription, percentComplete, progressCountLow, progressCountHigh, subComponent, ref fireAgain);

                // percentComplete is printed as given, e.g. "Progress: Validating - 40% complete."
                this.LogEventsProviderEvent(taskHost, string.Format("Progress: {0} - {1}% complete.", progressDescription, percentComplete));
            }
            else
            {
                fireAgain = false;
            }
        }

        public override void OnPostExecute(Executable exec, ref bool fireAgain)
        {
            base.OnPostExecute(exec, ref fireAgain);

            if (this.EventOptions.ReportPostExecute)
            {
                if (exec is EventsProvider)
                {
                    this.LogEventsProviderEvent(exec as EventsProvider, "post execution");
                }
            }
            else
            {
                fireAgain = false;
            }
        }

        /// <summary>
        /// Like OnError, the base call runs whether or not warnings are reported.
        /// </summary>
        public override void OnWarning(DtsObject source, int warningCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError)
        {
            base.OnWarning(source, warningCode, subComponent, description, helpFile, helpContext, idofInterfaceWithError);

            if (this.EventOptions.ReportWarnings)
            {
                if (source is EventsProvider)
                {
                    this.LogEventsProviderEvent(source as EventsProvider, string.Format("Warning: {0} 0x{1} : {2}", subComponent, warningCode.ToString("X"), description));
                }
            }
        }


        /// <summary>
        /// Logs an event from an EventProvider object
        /// </summary>
        /// <param name="exec">The object providing the event</param>
        /// <param name="eventDescription">The description of the event</param>
        private void LogEventsProviderEvent(EventsProvider exec, string eventDescription)
        {
            // Produces lines of the form "<path> <description>", e.g. "Pkg\Seq\Load post
            // execution".
            this.Caller.SendBackMessage(LogType.Event, string.Format("{0} {1}", GetNameFor(exec), eventDescription));
        }

        /// <summary>
        /// Logs the start of a package.
        /// </summary>
        /// <param name="package">The package to log.</param>
        private void LogPackageStart(Package package)
        {
            // Sends the package name, then one tab-indented "name: connection string" line for
            // each connection manager, so the client sees which connections the run uses.
            this.Caller.SendBackMessage(LogType.Event, string.Format("Package {0} started.", package.Name));
            this.Caller.SendBackMessage(LogType.Event, "Connection Managers used in package:");
            foreach (ConnectionManager cm in package.Connections)
            {
                this.Caller.SendBackMessage(LogType.Event, string.Format("\t{0}: {1}", cm.Name, cm.ConnectionString));
            }
        }
    }
}
