using System.ServiceModel;
using NorleVio.DtExec.Classes;

namespace NorleVio.DtExec.Contracts
{
    /// <summary>
    /// The service that runs a package and streams its log items back through ILogCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ILogCallback))]
    public interface IServiceNorleVioDtExec
    {
        [OperationContract]
        string RunPackage(PackageInformation package);
    }

    /// <summary>
    /// One-way, so the service can call back while RunPackage is still running.
    /// </summary>
    public interface ILogCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnLogMessage(LogItem logItem);
    }
}
