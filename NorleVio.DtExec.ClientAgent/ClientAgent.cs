using System;
using System.ServiceModel;
using NorleVio.DtExec.Classes;
using NorleVio.DtExec.Contracts;

namespace NorleVio.DtExec.ClientAgent
{
    public class ClientAgent
    {
        public static string ExecutePackage(PackageInformation package, OnLogMessage logMessage)
        {
            string result = "Error during call of the service";

            try
            {
                CallbackListener objServiceCallbackClass = new CallbackListener(logMessage);
                InstanceContext callbackContext = new InstanceContext(objServiceCallbackClass);
                // The endpoint configuration name comes from the package itself, so each package
                // can target a different service.
                DuplexChannelFactory<IServiceNorleVioDtExec> objDuplexChannelFactory = new DuplexChannelFactory<IServiceNorleVioDtExec>(callbackContext, package.EndPointToUse);

                try
                {
                    IServiceNorleVioDtExec objService = objDuplexChannelFactory.CreateChannel();
                    result = objService.RunPackage(package);
                }
                catch
                {
                    // A failed call can leave the channel faulted, and Close would then throw in
                    // place of the original error. Abort releases the factory, and the original
                    // error is passed on.
                    objDuplexChannelFactory.Abort();
                    throw;
                }
                finally
                {
                    // Closes the factory after a successful call; after Abort it does nothing. A
                    // Close failure is caught below like any other.
                    objDuplexChannelFactory.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures become result text, so callers never see an exception.
                result = "Error: " + ex.Message;
            }

            return result;
        }
    }
}
