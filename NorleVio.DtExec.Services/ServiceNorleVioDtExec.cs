using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.SqlServer.Dts.Runtime;
using NorleVio.DtExec.Classes;
using NorleVio.DtExec.Contracts;

namespace NorleVio.DtExec.Services
{
    public class ServiceNorleVioDtExec : IServiceNorleVioDtExec
    {
        private ILogCallback callback;

        /// <summary>
        /// Sends a text message back to the calling client from this service.
        /// </summary>
        /// <param name="type">The log type of the message.</param>
        /// <param name="message">The message</param>
        public void SendBackMessage(LogType type, string message)
        {
            lock (this)
            {
                // Create the Log Item
                LogItem item = new LogItem();
                item.TimeStamp = DateTime.Now;
                item.Message = message;
                item.LogType = type;

                // Send the log item to the client
                callback.OnLogMessage(item);
            }
        }

        /// <summary>
        /// Called by the client to start executing a SSIS package.
        /// </summary>
        /// <param name="package">The information about the package</param>
        /// <returns>The result of the execution</returns>
        public string RunPackage(PackageInformation package)
        {
            // First, get the callback
            callback = OperationContext.Current.GetCallbackChannel<ILogCallback>();
            Package sqlPackage = null;

            try
            {
                this.SendBackMessage(LogType.Informational, "Loading package");
                Microsoft.SqlServer.Dts.Runtime.Application sqlApplication = new Microsoft.SqlServer.Dts.Runtime.Application();
                if (package.Password != "")
                {
                    // Set the password on the application
                    sqlApplication.PackagePassword = package.Password;
                }

                // Now, Load the package
                sqlPackage = sqlApplication.LoadPackage(package.Path, null);

                // Check for any applied configurations
                this.SendBackMessage(LogType.Informational, "Package configurations: ");
                foreach (Configuration config in sqlPackage.Configurations)
                {
                    this.SendBackMessage(LogType.Informational, "Configuration: " + config.Name);
                    this.SendBackMessage(LogType.Informational, "    points to: " + config.ConfigurationString);
                    foreach (PackageConfiguration pc in package.Configurations)
                    {
                        if (pc.Name == config.Name)
                        {
                            DtsProperty dtsProperty = null;
                            // Found the package configuration
                            object containerObject = sqlPackage.GetObjectFromPackagePath(config.PackagePath, out dtsProperty);

                            // Set the value
                            dtsProperty.SetValue(containerObject, pc.Value);
                            this.SendBackMessage(LogType.Informational, "Value set to   : " + pc.Value);
                            break;
                        }
                    }
                }
                this.SendBackMessage(LogType.Informational, "End of Package configurations");

                // Check for loading erorrs
                if (sqlPackage.Errors.Count > 0)
                {
                    this.SendBackMessage(LogType.Informational, string.Format("There were errors during the loading of '{0}'", package.Name));
                    foreach (DtsError er in sqlPackage.Errors)
                    {
                        this.SendBackMessage(LogType.Informational, "Error: " + er.Description);
                    }

                    return "Failure";
                }
                else
                {
                    // Run the package
                    LoggingHandler sqlLoggingHandler = new LoggingHandler(this, package.Logging);
                    EventHandler sqlEventHandler = new EventHandler(this, package.Events);

                    DTSExecResult executionResult = sqlPackage.Execute(null, null, sqlEventHandler, sqlLoggingHandler, null);
                    return executionResult.ToString();
                }
            }
            catch (Exception e)
            {
                // Error during loading
                this.SendBackMessage(LogType.Informational, "Error during package loading: " + e.Message);
                return "Failure";
            }
            finally
            {
                // Releases the runtime's resources of the package on every path.
                if (sqlPackage != null)
                    sqlPackage.Dispose();
            }
        }
    }
}
