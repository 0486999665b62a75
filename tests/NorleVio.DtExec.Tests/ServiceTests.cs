/*
 * Drives the service end to end through its client agent, its test application and its console
 * host. It uses the sample packages under the test assembly's samples folder and packages written
 * to temp files. ServiceFixture starts the Windows service through OnStart once for the whole
 * Service collection and stops it through OnStop after that collection's tests are done. Run fills
 * a PackageInformation, replaces missing logging and events options with empty ones, and collects
 * every streamed LogItem in a list. ConsoleHostTests stays outside the collection and starts its
 * own host, which works only because tests never run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NorleVio.DtExec.Classes;
using NorleVio.DtExec.HostingService;
using NorleVio.DtExec.TestApplication;
using Xunit;

// Every host opens the same endpoint from App.config, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorleVio.DtExec.Tests
{
    /// <summary>
    /// The Windows service, started and stopped through its own OnStart and OnStop.
    /// </summary>
    public class ServiceFixture : NorleVioDtExecService
    {
        public ServiceFixture()
        {
            // OnStart gets no arguments; the host it opens serves every test in the Service
            // collection.
            OnStart(null);
        }

        protected override void Dispose(bool disposing)
        {
            // OnStop closes the host before the component is disposed, so the endpoint is free
            // again once the collection is done.
            OnStop();
            base.Dispose(disposing);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    [Collection("Service")]
    public class ServiceTests
    {
        internal static string Sample(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", name);
        }

        /// <summary>
        /// By default the request targets the Test endpoint, with every log column and event report
        /// off. The configurations, passed last as params, become the package's override list.
        /// </summary>
        internal static string Run(string path, List<LogItem> items, LoggingOptions logging = null, EventsOption events = null,
            string endPoint = "Test", params PackageConfiguration[] configurations)
        {
            PackageInformation package = new PackageInformation
            {
                Path = path,
                EndPointToUse = endPoint,
                Logging = logging ?? new LoggingOptions(),
                Events = events ?? new EventsOption(),
                Configurations = configurations.ToList()
            };
            // The callback may add items while ExecutePackage is still waiting, so each add takes
            // the list's lock. The returned string is the package result, such as Success or
            // Failure, or a text starting with Error: when the call itself fails.
            return ClientAgent.ClientAgent.ExecutePackage(package, item => { lock (items) items.Add(item); });
        }

        [Fact]
        public void ClientAgentRunsPackageOnServiceAndStreamsItsLog()
        {
            List<LogItem> items = new List<LogItem>();
            // The configuration named SourceConnection replaces the sample's connection string,
            // which both the Value set to line and the Connecting to event show.
            string result = Run(Sample("Orders.dtsx"), items, new LoggingOptions { LogMessage = true }, new EventsOption { ReportInformation = true },
                "Test", new PackageConfiguration { Name = "SourceConnection", Value = "Data Source=test;" });

            Assert.Equal("Success", result);
            Assert.Contains(items, i => i.LogType == LogType.Informational && i.Message == "Loading package");
            Assert.Contains(items, i => i.LogType == LogType.Informational && i.Message == "Value set to   : Data Source=test;");
            // LogMessage alone writes the message followed by one tab.
            Assert.Contains(items, i => i.LogType == LogType.Informational && i.Message == "Read 120 orders\t");
            Assert.Contains(items, i => i.LogType == LogType.Event && i.Message == @"Orders\Read orders Connecting to Source: Data Source=test;");
        }

        [Fact]
        public void ClientAgentReturnsErrorWhenNoHostListens()
        {
            // No host listens on the Nowhere endpoint, so the call fails and Run returns an error
            // text instead of a package result.
            Assert.StartsWith("Error: ", Run(Sample("Orders.dtsx"), new List<LogItem>(), endPoint: "Nowhere"));
        }

        [Theory]
        [InlineData(null, "Error during package loading: ")]
        [InlineData("<Package Name='P' Password='secret' />", "Error during package loading: ")]
        [InlineData("<Package Name='P'><Task Name='T' Connection='Nope' /></Package>", "Error: Task 'T' uses connection manager 'Nope'")]
        [InlineData("<Package Name='P'><Configuration Name='C' PackagePath='\\Package.Variables[Nope].Properties[Value]' /></Package>", "Error during package loading: The package path")]
        public void PackagesThatCannotLoadReportFailure(string packageXml, string message)
        {
            string path = Path.GetTempFileName();
            // The null row deletes the temp file so the path names no file at all.
            if (packageXml == null)
                File.Delete(path);
            else
                File.WriteAllText(path, packageXml);
            List<LogItem> items = new List<LogItem>();

            // Every row ends in Failure. The causes are a missing file, a package password the
            // request does not give, a task that names an absent connection manager (kept as a
            // load error and reported with Error:), and a configuration whose package path leads
            // to a missing variable. Only the last package declares the configuration C that the
            // request overrides.
            Assert.Equal("Failure", Run(path, items, configurations: new PackageConfiguration { Name = "C", Value = "V" }));
            Assert.Contains(items, i => i.Message.StartsWith(message));
        }

        [Fact]
        public void TestApplicationRunsExecutablePackagesWithDefaultsIntoFiles()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string settings = Path.Combine(dir, "settings.xml"), log = Path.Combine(dir, "orders.log"), events = Path.Combine(dir, "orders.events"), skipped = Path.Combine(dir, "skipped.log"), both = Path.Combine(dir, "both.log");
            File.WriteAllText(settings, $@"<Configuration>
  <TimeStampFormat>HH:mm:ss</TimeStampFormat><DefaultEndPointToUse>Test</DefaultEndPointToUse>
  <DefaultLogging><LogMessage>true</LogMessage></DefaultLogging><DefaultEvents><ReportPreExecute>true</ReportPreExecute></DefaultEvents>
  <Packages>
    <PackageInformation><Path>{Sample("Orders.dtsx")}</Path><Execute>true</Execute><LogToFileName>{log}</LogToFileName><EventsToFileName>{events}</EventsToFileName></PackageInformation>
    <PackageInformation><Path>{Sample("Cleanup.dtsx")}</Path><LogToFileName>{skipped}</LogToFileName></PackageInformation>
    <PackageInformation><Path>{Sample("Cleanup.dtsx")}</Path><Execute>true</Execute><LogToFileName>{both}</LogToFileName><EventsToFileName>{both}</EventsToFileName></PackageInformation>
  </Packages>
</Configuration>");

            // Calls the entry point of the assembly that defines Configuration, with the settings
            // path as its one argument, as if the program were run from the command line.
            typeof(Configuration).Assembly.EntryPoint.Invoke(null, new object[] { new[] { settings } });

            // The HH:mm:ss format from the settings prefixes each line, followed by a space and
            // the message.
            Assert.Matches(@"^\d\d:\d\d:\d\d Loading package$", File.ReadLines(log).First());
            Assert.Contains(File.ReadLines(log), l => l.EndsWith(" Read 120 orders\t"));
            Assert.Contains(File.ReadLines(events), l => l.EndsWith(" Orders PreExecute"));
            // The second entry leaves Execute unset, so it is skipped and its log file is never
            // created.
            Assert.False(File.Exists(skipped));
            // The third entry names one file for both log and events, and both kinds of line land
            // in it.
            Assert.Contains(File.ReadLines(both), l => l.EndsWith(" Loading package"));
            Assert.Contains(File.ReadLines(both), l => l.EndsWith(" Cleanup PreExecute"));
        }

        [Fact]
        public void SampleSettingsLoadAndDefaultsFillWhatPackagesLack()
        {
            Configuration config = (Configuration)new ObjectXMLSerializer().Load(new Configuration(), Sample("settings.xml"));
            config.ApplyDefaultRules();
            PackageInformation orders = config.Packages[0], cleanup = config.Packages[1];

            Assert.Equal("yyyy-MM-dd HH:mm:ss", config.TimeStampFormat);
            // ApplyDefaultRules copies the default endpoint, logging and events into packages that
            // lack them. The orders package shares the default logging object but keeps its own
            // events, while cleanup takes the default events object itself.
            Assert.All(config.Packages, p => Assert.Equal("NorleVioDtExecLocal", p.EndPointToUse));
            Assert.Same(config.DefaultLogging, orders.Logging);
            Assert.NotSame(config.DefaultEvents, orders.Events);
            Assert.Same(config.DefaultEvents, cleanup.Events);
            Assert.Equal("SourceConnection", orders.Configurations.Single().Name);
        }

        [Fact]
        public void ObjectXMLSerializerRoundTripsSettings()
        {
            Configuration original = new Configuration { TimeStampFormat = "HH:mm" };
            original.Packages.Add(new PackageInformation { Name = "P", Execute = true, Configurations = { new PackageConfiguration { Name = "C", Value = "V" } } });
            string path = Path.GetTempFileName();
            ObjectXMLSerializer serializer = new ObjectXMLSerializer();

            // The Document format writes XML that loads back into a new Configuration with nested
            // packages and configurations intact.
            Assert.True(serializer.Save(original, path, SerializedFormatType.Document));
            Configuration loaded = (Configuration)serializer.Load(new Configuration(), path, SerializedFormatType.Document);

            Assert.Equal("HH:mm", loaded.TimeStampFormat);
            Assert.True(loaded.Packages.Single().Execute);
            Assert.Equal("V", loaded.Packages.Single().Configurations.Single().Value);

            string binary = Path.GetTempFileName(), fresh = Path.GetTempFileName();
            Assert.True(serializer.Save(new string('x', 100), binary, SerializedFormatType.Binary));
            serializer.Save("short", binary, SerializedFormatType.Binary);
            serializer.Save("short", fresh, SerializedFormatType.Binary);
            // A short value saved over a longer one must give the same bytes as saving it to an
            // empty file. This shows that Save truncates the file rather than leaving the tail of
            // the 100-character string behind.
            Assert.Equal(File.ReadAllBytes(fresh), File.ReadAllBytes(binary));
        }
    }

    /// <summary>
    /// Runs outside the service collection: the console host opens the same endpoint.
    /// </summary>
    public class ConsoleHostTests
    {
        class EnterKey : TextReader
        {
            public readonly ManualResetEvent Pressed = new ManualResetEvent(false);

            /// <summary>
            /// Read blocks the host's wait for Enter until the test sets Pressed. It then returns a
            /// newline, so the pending line read ends with an empty line.
            /// </summary>
            public override int Read()
            {
                Pressed.WaitOne();
                return '\n';
            }
        }

        [Fact]
        public void ConsoleHostServesUntilEnterIsPressed()
        {
            EnterKey enter = new EnterKey();
            StringWriter output = new StringWriter();
            TextReader consoleIn = Console.In;
            TextWriter consoleOut = Console.Out;
            Console.SetIn(enter);
            Console.SetOut(output);
            try
            {
                Thread host = new Thread(() => Assembly.Load("NorleVio.DtExec.HostingConsole").EntryPoint.Invoke(null, new object[] { new string[0] }));
                host.Start();
                // Waits up to 30 seconds for the host to print that it is listening before sending
                // a package to it.
                Assert.True(SpinWait.SpinUntil(() => output.ToString().Contains("listening"), 30000));

                Assert.Equal("Success", ServiceTests.Run(ServiceTests.Sample("Orders.dtsx"), new List<LogItem>()));

                // Releasing the key lets the host's read return, after which the host closes,
                // prints its last line and the thread ends.
                enter.Pressed.Set();
                host.Join();
                Assert.EndsWith("Host is closed." + Environment.NewLine, output.ToString());
            }
            finally
            {
                // Console input and output are restored even when an assertion fails, since the
                // tests that follow share the process console.
                Console.SetIn(consoleIn);
                Console.SetOut(consoleOut);
            }
        }
    }
}
