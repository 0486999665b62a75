/*
 * Hosts the ServiceNorleVioDtExec WCF service in this console process, keeping it open until
 * console input arrives and then shutting it down.
 */
using System;
using NorleVio.DtExec.Services;
using System.ServiceModel;

namespace NorleVio.DtExec.HostingConsole {
    class Program {
        static void Main(string[] args) {
            Console.WriteLine("Host is opening...");
            ServiceHost host = new ServiceHost(typeof(ServiceNorleVioDtExec));
            host.Open();
            Console.WriteLine("Host is listening... press ENTER to close");
            Console.Read();
            Console.WriteLine("Host is closing...");
            // Close is only attempted while the host is still Opened, so a host that has faulted
            // or already closed is left alone.
            if (host.State == CommunicationState.Opened)
                host.Close();
            Console.WriteLine("Host is closed.");
        }
    }
}
