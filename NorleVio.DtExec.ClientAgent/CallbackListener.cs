/*
 * Hands each log item the service pushes over the duplex channel to the delegate given at
 * construction, running on pool threads rather than the caller's synchronization context.
 */
using System.ServiceModel;
using NorleVio.DtExec.Classes;
using NorleVio.DtExec.Contracts;

namespace NorleVio.DtExec.ClientAgent
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    class CallbackListener : ILogCallback
    {
        internal OnLogMessage callbackDelegate = null;

        public CallbackListener(OnLogMessage parCallbackDelegate)
        {
            callbackDelegate = parCallbackDelegate;
        }

        public void OnLogMessage(LogItem logItem)
        {
            // A null delegate drops the log item silently.
            if (callbackDelegate != null)
            {
                callbackDelegate(logItem);
            }
        }
    }
}
