// Stand-in for the SSIS managed runtime (Microsoft.SqlServer.Dts.Runtime), which needs SQL Server on
// Windows. It holds only the members that NorleVio DtExec calls, and it loads and runs packages
// written in a small XML format of its own:
//
//   <Package Name="Orders" Password="(optional)">
//     <Connection Name="Source" ConnectionString="Data Source=...;" />
//     <Variable Name="RowCount" Value="0" />
//     <Configuration Name="SourceConnection" ConfigurationString="Orders.dtsConfig"
//                    PackagePath="\Package.Connections[Source].Properties[ConnectionString]" />
//     <Task Name="Read orders" Connection="(optional, a connection manager above)">
//       <Information Code="1">text</Information>   <Warning Code="2">text</Warning>
//       <Progress Percent="50">text</Progress>     <CustomEvent Name="RowsRead">text</CustomEvent>
//       <SetVariable Name="RowCount">value</SetVariable>
//       <Error Code="3">text</Error>  (the task fails; the tasks after it do not run)
//     </Task>
//   </Package>
//
// Package paths reach a variable's or a connection manager's properties:
// \Package.Variables[Name].Properties[Value], \Package.Connections[Name].Properties[ConnectionString].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.SqlServer.Dts.Runtime
{
    public enum DTSExecResult { Success, Failure }

    public abstract class DtsObject { }

    public abstract class Executable : DtsObject { }

    public abstract class DtsContainer : Executable, IDisposable
    {
        /// <summary>
        /// Each object draws a new ID when it is created, so loading the same file twice gives
        /// different IDs. In SSIS, a container's ID is stored in the package file and stays the
        /// same from load to load.
        /// </summary>
        internal readonly string ID = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string Name { get; set; }
        public DtsContainer Parent { get; internal set; }

        /// <summary>
        /// The stand-in holds no native or COM resources, so there is nothing to release.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventsProvider : DtsContainer { }

    public class TaskHost : EventsProvider
    {
        internal string Connection;
        internal List<XElement> Steps;
    }

    public class ConnectionManager
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }
    }

    public class Variable
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Configuration
    {
        public string Name { get; set; }
        public string ConfigurationString { get; set; }
        public string PackagePath { get; set; }
    }

    public class DtsError
    {
        public string Description { get; set; }
    }

    public class Connections : List<ConnectionManager> { }
    public class Variables : List<Variable> { }
    public class Configurations : List<Configuration> { }
    public class DtsErrors : List<DtsError> { }

    /// <summary>
    /// A property of a package object, reached through Package.GetObjectFromPackagePath.
    /// </summary>
    public class DtsProperty
    {
        private readonly PropertyInfo property;

        internal DtsProperty(PropertyInfo property)
        {
            this.property = property;
        }

        public void SetValue(object o, object value)
        {
            property.SetValue(o, value);
        }
    }

    public interface IDTSLogging
    {
        bool Enabled { get; }

        void Log(string eventName, string computerName, string operatorName, string sourceName,
            string sourceGuid, string executionGuid, string messageText, DateTime startTime, DateTime endTime,
            int dataCode, ref byte[] dataBytes);
    }

    /// <summary>
    /// Receives the events of a running package; each method does nothing until overridden.
    /// </summary>
    public class DefaultEvents
    {
        public virtual void OnPreValidate(Executable exec, ref bool fireAgain) { }
        public virtual void OnPostValidate(Executable exec, ref bool fireAgain) { }
        public virtual void OnPreExecute(Executable exec, ref bool fireAgain) { }
        public virtual void OnPostExecute(Executable exec, ref bool fireAgain) { }
        public virtual void OnInformation(DtsObject source, int informationCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError, ref bool fireAgain) { }
        public virtual void OnWarning(DtsObject source, int warningCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError) { }
        public virtual bool OnError(DtsObject source, int errorCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError) { return false; }
        public virtual void OnProgress(TaskHost taskHost, string progressDescription, int percentComplete, int progressCountLow, int progressCountHigh, string subComponent, ref bool fireAgain) { }
        public virtual void OnCustomEvent(TaskHost taskHost, string eventName, string eventText, ref object[] arguments, string subComponent, ref bool fireAgain) { }
        public virtual void OnVariableValueChanged(DtsContainer DtsContainer, Variable variable, ref bool fireAgain) { }
        public virtual void OnTaskFailed(TaskHost taskHost) { }
    }

    public class Application
    {
        public string PackagePassword { get; set; }

        /// <summary>
        /// Reads a package file. Tasks that name a connection manager or a variable the package lacks
        /// are load errors, kept in Errors; events is not used here.
        /// </summary>
        public Package LoadPackage(string fileName, DefaultEvents events)
        {
            XElement root = XDocument.Load(fileName).Root;
            string password = (string)root.Attribute("Password") ?? "";
            if (password != "" && password != PackagePassword)
            {
                throw new UnauthorizedAccessException("The package password is missing or does not match.");
            }

            Package package = new Package { Name = (string)root.Attribute("Name") };
            foreach (XElement e in root.Elements("Connection"))
            {
                package.Connections.Add(new ConnectionManager { Name = (string)e.Attribute("Name"), ConnectionString = (string)e.Attribute("ConnectionString") });
            }
            foreach (XElement e in root.Elements("Variable"))
            {
                package.Variables.Add(new Variable { Name = (string)e.Attribute("Name"), Value = (string)e.Attribute("Value") });
            }
            foreach (XElement e in root.Elements("Configuration"))
            {
                package.Configurations.Add(new Configuration { Name = (string)e.Attribute("Name"), ConfigurationString = (string)e.Attribute("ConfigurationString"), PackagePath = (string)e.Attribute("PackagePath") });
            }
            foreach (XElement e in root.Elements("Task"))
            {
                TaskHost task = new TaskHost { Name = (string)e.Attribute("Name"), Parent = package, Connection = (string)e.Attribute("Connection"), Steps = e.Elements().ToList() };
                package.Tasks.Add(task);
                if (task.Connection != null && package.Connections.Find(c => c.Name == task.Connection) == null)
                {
                    package.Errors.Add(new DtsError { Description = string.Format("Task '{0}' uses connection manager '{1}', which the package does not have.", task.Name, task.Connection) });
                }
                foreach (XElement step in e.Elements("SetVariable").Where(s => package.Variables.Find(v => v.Name == (string)s.Attribute("Name")) == null))
                {
                    package.Errors.Add(new DtsError { Description = string.Format("Task '{0}' sets variable '{1}', which the package does not have.", task.Name, (string)step.Attribute("Name")) });
                }
            }
            return package;
        }
    }

    public class Package : EventsProvider
    {
        public Connections Connections { get; } = new Connections();
        public Variables Variables { get; } = new Variables();
        public Configurations Configurations { get; } = new Configurations();
        public DtsErrors Errors { get; } = new DtsErrors();
        internal readonly List<TaskHost> Tasks = new List<TaskHost>();

        /// <summary>
        /// Finds the object that a package path leads to, and the property at its end.
        /// </summary>
        public object GetObjectFromPackagePath(string packagePath, out DtsProperty property)
        {
            Match m = Regex.Match(packagePath ?? "", @"^\\Package\.(Variables|Connections)\[([^\]]+)\]\.Properties\[([^\]]+)\]$");
            string name = m.Groups[2].Value;
            object target = !m.Success ? null
                : m.Groups[1].Value == "Variables" ? (object)Variables.Find(v => v.Name == name)
                : Connections.Find(c => c.Name == name);
            PropertyInfo info = target == null ? null : target.GetType().GetProperty(m.Groups[3].Value);
            if (info == null)
            {
                throw new ArgumentException(string.Format("The package path '{0}' leads to nothing in package '{1}'.", packagePath, Name));
            }
            property = new DtsProperty(info);
            return target;
        }

        /// <summary>
        /// Validates the package and its tasks, then runs the tasks in order until one fails. Every
        /// event is raised on events and passed to log when it is enabled.
        /// </summary>
        public DTSExecResult Execute(Connections connections, Variables variables, DefaultEvents events, IDTSLogging log, object transaction)
        {
            string executionGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            bool fireAgain = true;
            DefaultEvents receiver = events ?? new DefaultEvents();
            void Raise(string eventName, DtsContainer source, string message, int code, Action<DefaultEvents> raise)
            {
                raise(receiver);
                if (log != null && log.Enabled)
                {
                    byte[] dataBytes = new byte[0];
                    log.Log(eventName, Environment.MachineName, Environment.UserName, source.Name, source.ID, executionGuid, message, DateTime.Now, DateTime.Now, code, ref dataBytes);
                }
            }

            // Nothing is validated here. The validate events are raised for the package and for
            // each task, and execution always follows. SSIS, by contrast, validates the package
            // during Execute and returns Failure without running tasks when validation fails.
            Raise("OnPreValidate", this, "", 0, e => e.OnPreValidate(this, ref fireAgain));
            foreach (TaskHost task in Tasks)
            {
                Raise("OnPreValidate", task, "", 0, e => e.OnPreValidate(task, ref fireAgain));
                Raise("OnPostValidate", task, "", 0, e => e.OnPostValidate(task, ref fireAgain));
            }
            Raise("OnPostValidate", this, "", 0, e => e.OnPostValidate(this, ref fireAgain));

            DTSExecResult result = DTSExecResult.Success;
            Raise("OnPreExecute", this, "", 0, e => e.OnPreExecute(this, ref fireAgain));
            foreach (TaskHost task in Tasks)
            {
                Raise("OnPreExecute", task, "", 0, e => e.OnPreExecute(task, ref fireAgain));
                ConnectionManager connection = Connections.Find(c => c.Name == task.Connection);
                if (connection != null)
                {
                    string text = string.Format("Connecting to {0}: {1}", connection.Name, connection.ConnectionString);
                    Raise("OnInformation", task, text, 0, e => e.OnInformation(task, 0, task.Name, text, "", 0, "", ref fireAgain));
                }
                foreach (XElement step in task.Steps)
                {
                    string text = step.Value;
                    int code = (int?)step.Attribute("Code") ?? 0;
                    switch (step.Name.LocalName)
                    {
                        case "Information":
                            Raise("OnInformation", task, text, code, e => e.OnInformation(task, code, task.Name, text, "", 0, "", ref fireAgain));
                            break;
                        case "Warning":
                            Raise("OnWarning", task, text, code, e => e.OnWarning(task, code, task.Name, text, "", 0, ""));
                            break;
                        case "Progress":
                            int percent = (int)step.Attribute("Percent");
                            Raise("OnProgress", task, text, percent, e => e.OnProgress(task, text, percent, 0, 0, task.Name, ref fireAgain));
                            break;
                        case "CustomEvent":
                            string eventName = (string)step.Attribute("Name");
                            object[] arguments = new object[0];
                            Raise(eventName, task, text, code, e => e.OnCustomEvent(task, eventName, text, ref arguments, task.Name, ref fireAgain));
                            break;
                        case "SetVariable":
                            Variable variable = Variables.Find(v => v.Name == (string)step.Attribute("Name"));
                            variable.Value = text;
                            Raise("OnVariableValueChanged", task, variable.Name + " = " + text, 0, e => e.OnVariableValueChanged(task, variable, ref fireAgain));
                            break;
                        case "Error":
                            result = DTSExecResult.Failure;
                            Raise("OnError", task, text, code, e => e.OnError(task, code, task.Name, text, "", 0, ""));
                            break;
                    }
                }
                if (result == DTSExecResult.Failure)
                {
                    Raise("OnTaskFailed", task, "", 0, e => e.OnTaskFailed(task));
                }
                Raise("OnPostExecute", task, "", 0, e => e.OnPostExecute(task, ref fireAgain));
                if (result == DTSExecResult.Failure)
                {
                    break;
                }
            }
            Raise("OnPostExecute", this, "", 0, e => e.OnPostExecute(this, ref fireAgain));
            return result;
        }
    }
}
