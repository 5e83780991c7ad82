/*
 * Runs the data-processing service's worker by reflection, the way the host would. The configured
 * lines are reset, an instance is created and initialised, and each call of the returned delegate
 * runs one cycle. The tests then check each line's recorded run time, its fail count and the
 * messages the worker raised. One line runs a small shell script and another names a program that
 * does not exist.
 */
using da_DataProcessService.Configs;
using DG.Common.Bases;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace da.Tests
{
    // 002's cycle through ExecuteService as the service runs it: Init reads the ExeConfig lines
    // of tests/App.config, each RunThreadCycle runs them once.
    public class ServiceTests
    {
        private readonly List<string> _messages = new List<string>();

        private Func<int> StartService()
        {
            // The cached section's elements keep the run time and fail count in memory: clear them
            // as a service restart would.
            foreach (ExeElement e in ((ExeConfigSection)ConfigurationManager.GetSection("ExeConfig")).Lines)
            {
                // Otherwise state left by an earlier test in this process would carry into this
                // one.
                e.dateLastRun = DateTime.MinValue;
                e.ConsecutiveFailCount = 0;
            }
            // The worker type is looked up by name in the service assembly, and its cycle method
            // is non-public, so both are reached through reflection.
            Type t = typeof(da_DataProcessService.Service1).Assembly.GetType("da_DataProcessService.ExecuteService");
            DGSleeperBase svc = (DGSleeperBase)Activator.CreateInstance(t);
            svc.Message += _messages.Add;
            // Init must report success before any cycle is run.
            Assert.True((bool)t.GetMethod("Init").Invoke(svc, null));
            MethodInfo cycle = t.GetMethod("RunThreadCycle", BindingFlags.Instance | BindingFlags.NonPublic);
            // Each call runs one cycle and returns the int it yields; the first test expects
            // 300000.
            return () => (int)cycle.Invoke(svc, null);
        }

        private static ExeElement Line(string key)
        {
            // Single fails the test if the key is absent or appears twice.
            return ((ExeConfigSection)ConfigurationManager.GetSection("ExeConfig")).Lines
                .Cast<ExeElement>().Single(e => e.Key == key);
        }

        [Fact]
        public void FirstCycleRunsTheProgramInTestModeAndRecordsIt()
        {
            // A relative Path is found in the working folder, as with `cd bin && mono-service ...`.
            string script = Path.GetFullPath("da_svc_probe.sh");
            // The script writes its arguments to a file beside itself, so the test can read back
            // the command line the service built.
            File.WriteAllText(script, "#!/bin/sh\necho \"$*\" > \"$0.args\"\n");
            // The script is made executable because the service is expected to start it directly.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            try
            {
                Assert.Equal(300000, StartService()());

                ExeElement ok = Line("ok");
                Assert.Equal(0, ok.ConsecutiveFailCount);
                // The recorded run time is expected to fall at 02:00.
                Assert.Equal(new TimeSpan(2, 0, 0), ok.dateLastRun.TimeOfDay);
                Assert.Contains(_messages, m => m.StartsWith("da_svc_probe.sh executed at " + ok.dateLastRun));
                Assert.Equal("--dgs:127.0.0.1 --sqs:localhost --co:DEMO --u:sa --mode:ConnectionTest",
                    File.ReadAllText(script + ".args").Trim());
            }
            finally
            {
                File.Delete(script);
                File.Delete(script + ".args");
            }
        }

        [Fact]
        public void MissingProgramFailsUpToItsLimitThenIsShutDown()
        {
            Func<int> cycle = StartService();
            // The first failure counts 1 and the second reaches the limit; the third cycle leaves
            // the count at 2 and reports the program as shut down instead of trying it.
            cycle();
            Assert.Equal(1, Line("missing").ConsecutiveFailCount);
            Assert.Contains(_messages, m => m.Contains("Execution failed da_svc_missing.exe"));
            cycle();
            Assert.Contains(_messages, m => m.Contains("consecutive fail limit reached"));
            cycle();
            Assert.Equal(2, Line("missing").ConsecutiveFailCount);
            Assert.Contains("da_svc_missing.exe shut down, not executing.", _messages);
        }
    }
}
