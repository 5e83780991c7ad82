/*
 * Tests the data process up to the point where it needs SQL Server. The options file is read
 * inside a separate AppDomain whose base is a temp copy of the test binaries. AnalyticsDataProcess
 * and DigitalAnalyticsLicense are exercised directly, and the launcher's Main is run in process
 * with its event log sent to files that are read back. MONO_EVENTLOG_TYPE is set to a local folder
 * for each run and restored in a finally block, because the environment is shared by the whole
 * process. The EventLog collection keeps these tests from running alongside others in that
 * collection.
 */
using da_DataProcessAPP;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            // Searches both instance and static fields, so one helper reads either kind. For a
            // static field, o is not used.
            return typeof(AnalyticsDataProcess).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(o);
        }

        // Runs in the domain of da_DataProcess.exe (see below): reads the options as the data
        // process does and hands back what it set.
        private static void ReadOptions()
        {
            // No SQL Server: an instance without its connections, as the options need none.
            object adp = FormatterServices.GetUninitializedObject(typeof(AnalyticsDataProcess));
            // The options are loaded on an uninitialized instance. Their values are then stored
            // with SetData, because this method runs in the other domain and the test reads them
            // there with GetData.
            typeof(AnalyticsDataProcess).GetMethod("InitializeDataProcessOptions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(adp, null);
            foreach (string name in new[] { "_SQLTimeoutMultiplier", "_oldestDateTimeValue", "_latestDateTimeValue", "_regularTimeoutInSeconds",
                                            "_hugeTimeoutInSeconds", "_diagnosticsEnabled", "_keepIntermediateTablesIfExceptionThrown", "_keepIntermediateTablesAlways" })
                AppDomain.CurrentDomain.SetData(name, Field(adp, name));
        }

        [Fact]
        public void OptionsFileBesideTheExeIsReadIntoTheProcessSettings()
        {
            // The program's folder, with its own options file.
            string folder = Path.Combine(Path.GetTempPath(), "da_dp_" + Guid.NewGuid().ToString("N"));
            // Copies every dll and exe from the test folder, so the new domain loads the same
            // assemblies from a folder that holds its own options file.
            Directory.CreateDirectory(folder);
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
            // Each value tests a parse. The multiplier is 2.5, and "bad" falls back to now.
            // "0:10:0" gives 600 seconds and "1:0:0" gives 3600. NONE turns diagnostics off, "no"
            // reads as false and "Yes" reads as true.
            File.WriteAllText(Path.Combine(folder, "DigitalAnalyticsOptions.xml"), "<DigitalAnalytics><Options>" +
                "<SQLCommandTimeOutMultiplier>2.5</SQLCommandTimeOutMultiplier>" +
                "<OldestCutoffDateTime>2024-01-31 10:00</OldestCutoffDateTime>" +
                "<ProcessingCutoffDateTime>bad</ProcessingCutoffDateTime>" +
                "<RegularSQLTimeout>0:10:0</RegularSQLTimeout><HugeSQLTimeout>1:0:0</HugeSQLTimeout>" +
                "<DiagnosticsFileName>NONE</DiagnosticsFileName>" +
                "<KeepIntermediateTablesIfExceptionThrown>no</KeepIntermediateTablesIfExceptionThrown>" +
                "<KeepIntermediateTablesAlways>Yes</KeepIntermediateTablesAlways></Options></DigitalAnalytics>");
            // With ApplicationBase set to the folder, the domain resolves its assemblies and its
            // options file from the copy.
            AppDomain program = AppDomain.CreateDomain("da_DataProcess", null, new AppDomainSetup { ApplicationBase = folder });
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // Set before the program runs, so its event log is written as files under the temp
            // folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "evlog"));
            try
            {
                // The program starts (and stops at its arguments), so its exe is the entry assembly.
                program.ExecuteAssembly(Path.Combine(folder, "da_DataProcess.exe"), new[] { "--xx:1" });
                // Taken after the program ran, so a "now" fallback set during ReadOptions must be
                // at or after this value.
                DateTime before = DateTime.Now;
                // DoCallBack runs ReadOptions inside the other domain. It takes a static method,
                // so no test instance has to cross the domain boundary.
                program.DoCallBack(ReadOptions);

                Assert.Equal(2.5m, program.GetData("_SQLTimeoutMultiplier"));
                Assert.Equal(new DateTime(2024, 1, 31, 10, 0, 0), program.GetData("_oldestDateTimeValue"));
                Assert.True((DateTime)program.GetData("_latestDateTimeValue") >= before);   // unreadable: now
                Assert.Equal(600, program.GetData("_regularTimeoutInSeconds"));
                Assert.Equal(3600, program.GetData("_hugeTimeoutInSeconds"));
                Assert.Equal(false, program.GetData("_diagnosticsEnabled"));
                Assert.Equal(false, program.GetData("_keepIntermediateTablesIfExceptionThrown"));
                Assert.Equal(true, program.GetData("_keepIntermediateTablesAlways"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
                // The domain is unloaded before its folder is deleted, so it no longer uses the
                // copied assemblies.
                AppDomain.Unload(program);
                Directory.Delete(folder, true);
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
            // The constructor opens both databases. With no SQL Server available, it throws an
            // ApplicationException with this message prefix.
            ApplicationException ex = Assert.Throws<ApplicationException>(() =>
                new AnalyticsDataProcess("127.0.0.1", "CoABC", "127.0.0.1", "DA_ABC", "sa", "x"));
            Assert.StartsWith("Failed to open e-automate database: ", ex.Message);
        }

        private static string[] RunLauncher(params string[] args)
        {
            // Each run gets its own log folder. If nothing was logged, the folder does not exist
            // and an empty array is returned.
            string folder = Path.Combine(Path.GetTempPath(), "da_evlog_" + Guid.NewGuid().ToString("N"));
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                // Main runs in this process, so its static state (the profile, Common and
                // DGClient) can still be inspected afterwards.
                da_DataProcess.Program.Main(args);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
                // Main2 hooks ErrForm's message boxes to the static relays; the process would end here.
                DG.Utils.ErrMod.Error -= DG.Utils.UI.ErrForm.ErrMod_Error;
                DG.Utils.ErrMod.MessageRelay -= DG.Utils.UI.ErrForm.ErrMod_MessageRelay;
                DG.Utils.ErrMod.QuestionRelay -= DG.Utils.UI.ErrForm.ErrMod_QuestionRelay;
                DG.Controls.DGControlErrors.Errors -= DG.Utils.UI.ErrForm.DGControlErrors_Errors;
            }
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray()
                : new string[0];
        }

        [Fact]
        public void ServiceCommandLineRunsTheConnectionTestUpToSqlServer()
        {
            int port = ConfigureTests.FreePort();
            string dgServer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DGServer.exe");
            // The extra arguments become the server's INFO reply. That is where the SqlPassword of
            // execValue, checked below, comes from.
            Process server = Process.Start(new ProcessStartInfo("mono", "\"" + dgServer + "\" " + port + " execValue readValue") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // The server prints this line after its listener starts, so reading it guarantees
                // the server is listening before the launcher connects.
                server.StandardOutput.ReadLine();   // listening

                // ConfigFileEntry's command line, as the service's first pass runs it.
                string[] entries = RunLauncher("--dgs:127.0.0.1", "--dgsp:" + port, "--sqs:127.0.0.1", "--db:CoABC", "--u:bob", "--p:x:y", "--mode:ConnectionTest");

                // The --mode:ConnectionTest switch shows up as the profile name CONNECTIONTEST.
                Assert.Equal("CONNECTIONTEST", ((DG.Utils.UI.Logon.clsLogonProfile)typeof(da_DataProcess.Program)
                    .GetField("_oProfile", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).ProfileName);
                // No --co switch was given, so company ABC is derived from --db:CoABC.
                Assert.Equal("ABC", DG.Environment.Common.Company);
                Assert.Equal("bob", DG.Environment.Common.AppUserName);
                Assert.Equal("x:y", DG.Environment.Common.AppPassword);
                // The run takes the execution login, with the value the DG server hands out.
                Assert.Equal(DG.Environment.Common.DEFAULTSQLEXECUSERNAME, DG.Environment.Common.SqlUserName);
                Assert.Equal("execValue", DG.Environment.Common.SqlPassword);
                Assert.Null(DG.Utils.Net.DGClient.Instance.Connection);   // released after Main2
                // The joined entries serve as the failure message, so a miss shows what was
                // actually logged.
                Assert.True(entries.Any(e => e.Contains("Unable to connect to sql server...")), string.Join("|", entries));
            }
            finally
            {
                // Kill throws if the process has already exited, hence the check.
                if (!server.HasExited) server.Kill();
            }
        }

        [Fact]
        public void LauncherRecordsBadArgumentsInTheEventLog()
        {
            // The unknown --xx switch is written to the event log rather than thrown to the
            // caller.
            string[] entries = RunLauncher("--dgs:127.0.0.1", "--sqs:127.0.0.1", "--xx:1");
            Assert.Contains(entries, e => e.Contains("There is a problem with the given command arguments!"));
        }
    }
}
