using da_DataProcessAPP;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace da.Tests
{
    // 001 and its launcher, up to where SQL Server (not here) is needed.
    [Collection("EventLog")]
    public class DataProcessTests
    {
        private static object Field(object o, string name)
        {
            return typeof(AnalyticsDataProcess).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void OptionsFileBesideTheExeIsReadIntoTheProcessSettings()
        {
            string optionFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "DigitalAnalyticsOptions.xml");
            string shipped = File.Exists(optionFile) ? File.ReadAllText(optionFile) : null;
            File.WriteAllText(optionFile, "<DigitalAnalytics><Options>" +
                "<SQLCommandTimeOutMultiplier>2.5</SQLCommandTimeOutMultiplier>" +
                "<OldestCutoffDateTime>2024-01-31 10:00</OldestCutoffDateTime>" +
                "<ProcessingCutoffDateTime>bad</ProcessingCutoffDateTime>" +
                "<RegularSQLTimeout>0:10:0</RegularSQLTimeout><HugeSQLTimeout>1:0:0</HugeSQLTimeout>" +
                "<DiagnosticsFileName>NONE</DiagnosticsFileName>" +
                "<KeepIntermediateTablesIfExceptionThrown>no</KeepIntermediateTablesIfExceptionThrown>" +
                "<KeepIntermediateTablesAlways>Yes</KeepIntermediateTablesAlways></Options></DigitalAnalytics>");
            try
            {
                // No SQL Server: an instance without its connections, as the options need none.
                object adp = FormatterServices.GetUninitializedObject(typeof(AnalyticsDataProcess));
                DateTime before = DateTime.Now;
                typeof(AnalyticsDataProcess).GetMethod("InitializeDataProcessOptions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(adp, null);

                Assert.Equal(2.5m, Field(adp, "_SQLTimeoutMultiplier"));
                Assert.Equal(new DateTime(2024, 1, 31, 10, 0, 0), Field(adp, "_oldestDateTimeValue"));
                Assert.True((DateTime)Field(adp, "_latestDateTimeValue") >= before);   // unreadable: now
                Assert.Equal(600, Field(adp, "_regularTimeoutInSeconds"));
                Assert.Equal(3600, Field(adp, "_hugeTimeoutInSeconds"));
                Assert.False((bool)Field(adp, "_diagnosticsEnabled"));
                Assert.False((bool)Field(null, "_keepIntermediateTablesIfExceptionThrown"));
                Assert.True((bool)Field(null, "_keepIntermediateTablesAlways"));
            }
            finally
            {
                if (shipped != null) File.WriteAllText(optionFile, shipped); else File.Delete(optionFile);
                typeof(AnalyticsDataProcess).GetField("_keepIntermediateTablesAlways", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }
        }

        [Fact]
        public void LicensedModulesStayOffWithoutTheDealerSettings()
        {
            // No company database, so no vendor connector key: Initialize enables nothing.
            Assert.ThrowsAny<Exception>(() => DigitalAnalyticsLicense.Initialize());
            Assert.False(DigitalAnalyticsLicense.ServiceCallMetricsEnabled);
            Assert.False(DigitalAnalyticsLicense.MeterCollectionMetricsEnabled);
            Assert.False(DigitalAnalyticsLicense.MIFMetricsEnabled);
        }

        [Fact]
        public void DataProcessFailsWhenTheDatabasesCannotBeOpened()
        {
            ApplicationException ex = Assert.Throws<ApplicationException>(() =>
                new AnalyticsDataProcess("127.0.0.1", "CoABC", "127.0.0.1", "DA_ABC", "sa", "x"));
            Assert.StartsWith("Failed to open e-automate database: ", ex.Message);
        }

        private static string[] RunLauncher(params string[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), "da_evlog_" + Guid.NewGuid().ToString("N"));
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                da_DataProcess.Program.Main(args);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
            }
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray()
                : new string[0];
        }

        [Fact]
        public void ServiceCommandLineRunsTheConnectionTestUpToSqlServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dgServer = Path.Combine(Path.GetDirectoryName(typeof(DataProcessTests).Assembly.Location), "DGServer.exe");
            Process server = Process.Start(new ProcessStartInfo("mono", "\"" + dgServer + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                server.StandardOutput.ReadLine();   // listening

                // ConfigFileEntry's command line, as the service's first pass runs it.
                string[] entries = RunLauncher("--dgs:127.0.0.1", "--dgsp:" + port, "--sqs:127.0.0.1", "--db:CoABC", "--u:bob", "--p:x", "--mode:ConnectionTest");

                Assert.Equal("CONNECTIONTEST", ((DG.Utils.UI.Logon.clsLogonProfile)typeof(da_DataProcess.Program)
                    .GetField("_oProfile", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).ProfileName);
                Assert.Equal("ABC", DG.Environment.Common.Company);
                Assert.Equal("bob", DG.Environment.Common.AppUserName);
                Assert.Contains(entries, e => e.Contains("Unable to connect to sql server..."));
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void LauncherRecordsBadArgumentsInTheEventLog()
        {
            string[] entries = RunLauncher("--dgs:127.0.0.1", "--sqs:127.0.0.1", "--xx:1");
            Assert.Contains(entries, e => e.Contains("There is a problem with the given command arguments!"));
        }
    }
}
