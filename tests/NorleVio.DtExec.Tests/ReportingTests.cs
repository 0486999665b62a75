/*
 * Runs one shared package through the running service and checks how EventsOption and
 * LoggingOptions shape the LogItems that come back. The package's single task performs every kind
 * of step and then fails. Its XML is written once to a temp file held in a static field and reused
 * by every test. The Service collection gives these tests the host that ServiceFixture started.
 * Because the task ends in an Error step, each run returns Failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorleVio.DtExec.Classes;
using Xunit;

namespace NorleVio.DtExec.Tests
{
    [Collection("Service")]
    public class ReportingTests
    {
        static readonly string Package = WritePackage(@"<Package Name='All'>
  <Connection Name='Db' ConnectionString='Data Source=db;' />
  <Variable Name='Rows' Value='0' />
  <Task Name='Work' Connection='Db'>
    <Progress Percent='50'>Copying</Progress>
    <Information Code='1'>Copied</Information>
    <Warning Code='2'>Slow</Warning>
    <CustomEvent Name='Copied'>5 rows</CustomEvent>
    <SetVariable Name='Rows'>5</SetVariable>
    <Error Code='3'>Broken</Error>
  </Task>
</Package>");

        static string WritePackage(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return path;
        }

        [Theory]
        [InlineData("ReportPreValidate", @"All pre validate|All\Work pre validate")]
        [InlineData("ReportPostValidate", @"All\Work post validate|All post validate")]
        [InlineData("ReportPreExecute", "Package All started.|Connection Managers used in package:|\tDb: Data Source=db;|All PreExecute|All\\Work PreExecute")]
        [InlineData("ReportPostExecute", @"All\Work post execution|All post execution")]
        [InlineData("ReportInformation", @"All\Work Connecting to Db: Data Source=db;|All\Work Copied")]
        [InlineData("ReportWarnings", @"All\Work Warning: Work 0x2 : Slow")]
        [InlineData("ReportProgress", @"All\Work Progress: Copying - 50% complete.")]
        [InlineData("ReportCustomEvents", @"All\Work Custom Event: Copied - 5 rows")]
        [InlineData("ReportVariableValueChanged", @"All\Work Variable Rows changed value to 5")]
        [InlineData("ReportErrors", @"All\Work Error: Work 0x3 : Broken")]
        [InlineData("ReportTaskFailed", @"All\Work Task FAILED")]
        public void EachReportFlagLetsOnlyItsOwnEventsThrough(string flag, string expected)
        {
            EventsOption events = new EventsOption();
            // The flag is named by string and set through reflection, so each InlineData row turns
            // on exactly one report flag and leaves the others false.
            typeof(EventsOption).GetProperty(flag).SetValue(events, true);
            List<LogItem> items = new List<LogItem>();

            Assert.Equal("Failure", ServiceTests.Run(Package, items, events: events));
            // Only Event items are compared, as a whole sequence and in order. For example,
            // ReportPreValidate gives the package line before the task's, while ReportPostValidate
            // gives the task's line first, matching the order in which the package raises them. A
            // task appears as package\task, here All\Work.
            Assert.Equal(expected.Split('|'), items.Where(i => i.LogType == LogType.Event).Select(i => i.Message));
        }

        [Fact]
        public void LoggingFlagsSelectTheColumnsOfEachLogLine()
        {
            List<LogItem> all = new List<LogItem>(), nameAndMessage = new List<LogItem>(), none = new List<LogItem>();
            ServiceTests.Run(Package, all, new LoggingOptions
            {
                LogName = true, LogStartAndEndTime = true, LogComputer = true, LogOperator = true,
                LogSourcename = true, LogSourceGUID = true, LogExecutionGUID = true, LogMessage = true
            });
            ServiceTests.Run(Package, nameAndMessage, new LoggingOptions { LogName = true, LogMessage = true });
            ServiceTests.Run(Package, none, new LoggingOptions());

            // With all eight column flags set, each selected column is followed by a tab, so
            // splitting on tab gives nine columns plus an empty tenth. The Information step with
            // text Copied is the one line that matches both tests. Columns 1 and 2 only need to
            // parse as times.
            string[] columns = all.Select(i => i.Message.Split('\t')).Single(c => c.Length == 10 && c[8] == "Copied");
            Assert.Equal("OnInformation", columns[0]);
            DateTime.Parse(columns[1]);
            DateTime.Parse(columns[2]);
            Assert.Equal(new[] { Environment.MachineName, Environment.UserName, "Work" }, columns.Skip(3).Take(3));
            Assert.True(Guid.TryParse(columns[6], out _) && Guid.TryParse(columns[7], out _));
            // With two flags, each line is name, tab, message, tab. So an event with no text, such
            // as OnPreExecute, still ends in two tabs.
            Assert.Contains(nameAndMessage, i => i.Message == "OnInformation\tCopied\t");
            Assert.Contains(nameAndMessage, i => i.Message == "OnPreExecute\t\t");
            // With no column flag set no column is written, so no message ends with the separator
            // tab.
            Assert.DoesNotContain(none, i => i.Message.EndsWith("\t"));
        }
    }
}
