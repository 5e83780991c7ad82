/*
 * Runs da_Configure in two ways: as a separate process under mono that talks to the DGServer
 * program over TCP, and in process through reflection on its private static methods. BinDir is
 * found once by walking up from the test's base directory, and the other test classes use it and
 * FreePort as well. A test that starts a server process kills it in a finally block.
 * MessageBoxWatcher lets the test thread read and dismiss a modal message box that the code under
 * test shows on its own STA thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DG.Utils.UI.Logon;
using Xunit;

namespace da.Tests
{
    // da_Configure (003) and its hand-over to da_ConfigureAPP (004), run from the shared bin/ folder.
    public class ConfigureTests
    {
        /// <summary>
        /// A static readonly field, so FindBin runs once when the class is first used. If it
        /// throws, the class's first use fails with a TypeInitializationException.
        /// </summary>
        internal static readonly string BinDir = FindBin();

        private static string FindBin()
        {
            // Climbs through parent folders until one holds bin/da_Configure.exe. The root's
            // Parent is null, which ends the loop.
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            {
                if (File.Exists(Path.Combine(d.FullName, "bin", "da_Configure.exe")))
                    return Path.Combine(d.FullName, "bin");
            }
            throw new InvalidOperationException("bin/da_Configure.exe not found");
        }

        internal static int FreePort()
        {
            // Port 0 makes the operating system choose a free port. The listener is stopped at
            // once so that the server process can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static Process Mono(string exe, string args)
        {
            // The exe path is quoted so that a BinDir containing spaces stays a single argument.
            // The args are appended unchanged.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = BinDir
            };
            // MONO_IOMAP=all makes Mono ignore differences in path case and separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        private static object Call(string method, params object[] args)
        {
            // Loads da_Configure by assembly name from the test's probing path.
            Type program = Assembly.Load("da_Configure").GetType("da_Configure.Program");
            try
            {
                return program.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the inner exception, so Assert.Throws sees the method's own exception
                // type rather than TargetInvocationException.
                throw ex.InnerException;
            }
        }

        [Fact]
        public void CommandLineLogonReachesTheDGServerAndHandsOverToMain2()
        {
            int port = FreePort();
            Process server = Mono("DGServer.exe", port.ToString());
            List<string> seen = new List<string>();
            // Output lines arrive on another thread, so the list is locked both when adding and
            // when reading. A null Data value marks the end of the stream.
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (seen) seen.Add(e.Data); };
            server.BeginOutputReadLine();
            try
            {
                // Gives the server time to start listening before the client connects.
                Thread.Sleep(1500);
                // No SQL Server here: Main2 connects to the DG server, then its SQL connection fails and it exits.
                Process app = Mono("da_Configure.exe", "--dgs:127.0.0.1 --dgsp:" + port + " --sqs:127.0.0.1 --co:ABC --u:bob --p:x");
                // A message box would keep the process from exiting. After 60 s the process is
                // killed, and the assert below reports that.
                bool exited = app.WaitForExit(60000);
                if (!exited)
                    app.Kill();
                Assert.True(exited, "da_Configure did not end (a message box is up)");
                Assert.Equal(0, app.ExitCode);
                lock (seen)
                {
                    // 003's logon (application 1, the user and company given), then Main2's ConnectToSystem (application 0).
                    Assert.Contains(seen, l => l.StartsWith("HELLO") && l.Contains("application 1, user bob, company ABC, SQL server 127.0.0.1"));
                    // These match the server's "application N, user ..." log format, so both the
                    // logon (application 1) and ConnectToSystem (application 0) must have reached
                    // it.
                    Assert.Contains(seen, l => l.StartsWith("HELLO") && l.Contains("application 0,"));
                }
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void BadCommandArgumentsAreReportedAsOneError()
        {
            // The unknown --xx switch makes ParseCommandLine throw a single ApplicationException.
            // Its message holds a general heading followed by the specific reason.
            ApplicationException ex = Assert.Throws<ApplicationException>(() => Call("ParseCommandLine", "--dgs:srv --u:bob --xx:1"));
            Assert.StartsWith("There is a problem with the given command arguments!", ex.Message);
            Assert.Contains("Unknown command parameter.", ex.Message);
        }

        [Fact]
        public void ACommandLineValueKeepsItsColons()
        {
            // The result maps switch names such as Password to their values. Here --p:a:b keeps
            // everything after its first colon.
            Dictionary<string, string> args = (Dictionary<string, string>)Call("ParseCommandLine", "--dgs:srv --co:ABC --u:bob --p:a:b");
            Assert.Equal("a:b", args["Password"]);
        }

        [Fact]
        public void NoDGServerShowsCouldNotContact()
        {
            // The port from FreePort has no listener, so the connection attempt is refused.
            clsLogonProfile profile = new clsLogonProfile { SQLServer = "127.0.0.1", DGServer = "127.0.0.1", DGServerPort = FreePort(), CurrentUser = "bob", Company = "ABC" };
            string shown = null;
            bool result = true;
            // PerformInitialConnection blocks on a message box, so it runs on its own STA thread
            // while the test thread waits for the box.
            Thread ui = new Thread(() => result = (bool)Call("PerformInitialConnection", profile));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Closing the box lets the call return. If no box appears within 30 s, shown stays
            // null and the StartsWith check fails.
            shown = MessageBoxWatcher.CloseNext(30000);
            Assert.True(ui.Join(10000));
            Assert.False(result);
            Assert.StartsWith("Could not contact the DG server at 127.0.0.1:" + profile.DGServerPort, shown);
        }
    }

    // Reads and closes the next message box (Mono's WinForms MessageBox form), so the code's modal
    // messages can be checked without hanging a test.
    internal static class MessageBoxWatcher
    {
        /// <summary>
        /// Polls every 100 ms for a visible form whose type name is MessageBoxForm. It reads the
        /// box's private msgbox_text before queuing Close on the thread that owns the box. It
        /// returns null on timeout.
        /// </summary>
        public static string CloseNext(int timeoutMs)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                Form box = null;
                try
                {
                    // OpenForms can change while this thread enumerates it, which throws
                    // InvalidOperationException. That pass is skipped and retried.
                    box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                }
                catch (InvalidOperationException)
                {
                }
                if (box != null)
                {
                    string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                    box.BeginInvoke((MethodInvoker)box.Close);
                    return text;
                }
                Thread.Sleep(100);
            }
            return null;
        }
    }
}
