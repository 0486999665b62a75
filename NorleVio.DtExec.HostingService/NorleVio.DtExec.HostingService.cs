using System.ComponentModel;
using System.ServiceModel;
using System.ServiceProcess; 
using NorleVio.DtExec.Services;

namespace NorleVio.DtExec.HostingService {
    /// <summary>
    /// Service implementation of NorleVio.DtExec Service
    /// </summary>
    public class NorleVioDtExecService : ServiceBase {

        private IContainer components = null;
        private ServiceHost serviceHost = null;

        public NorleVioDtExecService() {
            InitializeComponent();
        }

        protected override void OnStart(string[] args) {
            // Endpoints and bindings for ServiceNorleVioDtExec come from the configuration file;
            // Open throws if they are invalid, which makes the service manager report a failed
            // start.
            serviceHost = new ServiceHost(typeof(ServiceNorleVioDtExec));
            serviceHost.Open();
        }

        protected override void OnStop() {
            // Close is called only when the host reached Opened; a host that is null (OnStart
            // never ran) or Faulted is skipped, because Close on a faulted host throws.
            if ((serviceHost != null) && (serviceHost.State == CommunicationState.Opened)) {
                serviceHost.Close();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            ServiceName = "NorleVioDtExec";
        }

        #endregion
    }

    static class Program {
        /// <summary>
        /// Main entry point for Service
        /// </summary>
        static void Main() {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new NorleVioDtExecService() };
            // Blocks until the service manager stops every listed service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
