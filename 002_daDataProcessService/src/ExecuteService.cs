/*
 * Runs a list of configured external programs on a schedule measured in days, from a worker built
 * on DGSleeperBase. Init reads the mail addresses, proxy, cycle length and ExeConfig lines once.
 * After that, each call to the RunThreadCycle override passes every line to ProcessConfig.
 * ProcessConfig uses the line's in-memory last-run time to decide whether the program is due, then
 * starts it and waits for it to exit. It then updates the line's last run and failure count and
 * sends mail through EmailSend. On a line's first cycle, if the line is enabled and below its fail
 * limit, it runs at once with a connection-test flag so that a last-run time is established.
 */
using DG.Common.Bases;
using DG.Utils;
using da_DataProcessService.Configs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Linq;
using System.Globalization;

namespace da_DataProcessService
{
    class ExecuteService : DGSleeperBase
    {
        private DateTime dtServiceInit = DateTime.Now;
        /// <summary>
        /// Defaults to 300000 ms (5 minutes) and is replaced by SleepMillis when that setting
        /// parses above zero; half of this value is the execute window on each side of the target
        /// time.
        /// </summary>
        private int iSleep = 300000;  //  Cycle frequency.
        private string sEmailFrom = "";
        private string sErrorContact = "";
        private string sInfoContact = "";

        /// <summary>
        /// Filled by Init; the same ExeElement objects carry each line's last-run time and failure
        /// count from one cycle to the next.
        /// </summary>
        private List<ExeElement> lstExes = new List<ExeElement>();

        //-----------------------------------------------------------------------------------------
        public bool Init()
        {
            // bRet is never changed, so Init returns true; a bad ExecutionTime instead makes
            // ActualExecutionTime throw inside the loop below, and Service1.OnStart logs and
            // rethrows that exception.
            bool bRet = true;
            string sMsg = "da_DataProcessService initialized.  \n";
            dtServiceInit = DateTime.Now;
            sEmailFrom =
                ConfigurationManager.AppSettings["EmailFrom"];
            sErrorContact =
                ConfigurationManager.AppSettings["ErrorContact"];
            sInfoContact =
                ConfigurationManager.AppSettings["InfoContact"];

            sMsg += "EmailFrom: " + sEmailFrom + "\n";
            sMsg += "ErrorContact: " + sErrorContact + "\n";
            sMsg += "InfoContact: " + sInfoContact + "\n";

            //
            //  Exes.
            //
            ExeConfigSection oExeConfigSection =
                ConfigurationManager.GetSection("ExeConfig") as ExeConfigSection;
            // The section is null when ExeConfig is absent, which leaves the list empty and makes
            // every cycle do nothing.
            if (oExeConfigSection != null)
            {
                sMsg += "Lines:\n";
                foreach (ExeElement oExe in oExeConfigSection.Lines)
                {
                    lstExes.Add(oExe);
                    sMsg +=
                        "\t" + oExe.Path + " " + oExe.CmdLine + "\n";
                    sMsg +=
                        "\tExecute every " + oExe.ExecutionFrequencyDays + " days " + "\n";
                    sMsg +=
                        "\tat " + ActualExecutionTime(oExe.ExecutionTime).ToShortTimeString() + "\n";
                    sMsg +=
                        "\tAlert after " + oExe.ConsecutiveFailThreshhold + " failures" + "\n";
                    sMsg +=
                        "\tShut down after " + oExe.ConsecutiveFailLimit + " failures" + "\n";
                    sMsg +=
                        "\tVerbose " + (oExe.Verbose ? "is on" : "is off") + "\n\n";
                }
            }

            //
            //  Proxy.
            //
            string sProxyAddress =
                ConfigurationManager.AppSettings["ProxyAddress"];
            int iProxyPort = 0;
            // A missing or non-numeric ProxyPort leaves the port at 0, so the proxy is set only
            // when both the address and the port are usable.
            Int32.TryParse(ConfigurationManager.AppSettings["ProxyPort"], out iProxyPort);
            if (!string.IsNullOrEmpty(sProxyAddress) && iProxyPort > 0)
            {
                // Sets the process-wide default proxy used by WebRequest.
                GlobalProxySelection.Select = new WebProxy(sProxyAddress, iProxyPort);
                sMsg += "Proxy Setup: " + sProxyAddress + ":" + iProxyPort + "\n";
            }

            //
            //  Service sleep.
            //
            int iCfgSleep = 0;
            Int32.TryParse(ConfigurationManager.AppSettings["SleepMillis"], out iCfgSleep);
            if (iCfgSleep > 0) iSleep = iCfgSleep;
            sMsg += "Check cycle frequency: " + iSleep + " milliseconds.\n";

            // All the collected settings go out as a single message, which Service1 writes to the
            // event log.
            OnMessage(sMsg);
            return bRet;
        }

        //-----------------------------------------------------------------------------------------
        protected override int RunThreadCycle()
        {
            try
            {
                // Lines run one after another on this thread; an exception escaping one line is
                // logged, and the lines after it are skipped until the next cycle.
                foreach (ExeElement oExe in lstExes)
                {
                    ProcessConfig(oExe, sEmailFrom, sErrorContact, sInfoContact);
                }
            }
            catch (Exception oEx)
            {
                OnMessage(oEx.ToString());
            }

            // The same iSleep value is returned whether or not a line failed.
            return iSleep;
        }

        //-----------------------------------------------------------------------------------------
        private void ProcessConfig(
            ExeElement exe, string sEmailFrom, string sErrorContact, string sInfoContact)
        {
            // Checked before Enabled, so a line at its fail limit stays skipped until the process
            // restarts and its in-memory count starts over at 0.
            if (exe.ConsecutiveFailCount >= exe.ConsecutiveFailLimit)
            {
                if (exe.Verbose)
                    OnMessage(exe.Path + " shut down, not executing.");
                return;
            }

            if (!exe.Enabled)
            {
                if (exe.Verbose)
                    OnMessage(exe.Path + " disabled, not executing.");
                return;
            }


            //
            //  Non-interactive execution. 
            //  Necessary for full server reboots.
            //
            bool bExecutedNonInteractively = false;
            System.DateTime dtNow = DateTime.Now;
            // Only the time of day of the parsed value is kept; dtNextExecute starts as that time
            // on today's date.
            DateTime dtCandidate = ActualExecutionTime(exe.ExecutionTime);
            DateTime dtNextExecute = 
                new DateTime(
                    dtNow.Year,
                    dtNow.Month,
                    dtNow.Day,
                    dtCandidate.Hour, dtCandidate.Minute, dtCandidate.Second);
            DateTime dtLastRun = exe.dateLastRun;
            TimeSpan tsTargetTime = dtNextExecute.TimeOfDay;
            // Half the cycle length: with the default 300000 ms this is 150 seconds, so the window
            // opens 2.5 minutes before the target time.
            TimeSpan tsExecuteWindow = new TimeSpan(0, 0, 0, 0, iSleep / 2);

            // First cycle for this line. Example with ExecutionTime 2:00 AM and 1 day: at 10:30
            // the back-dating test fails, so the last run becomes today 02:00, which equals the
            // target and pushes the target to tomorrow 02:00. At 01:00 the last run becomes
            // yesterday 02:00 and the target stays today 02:00.
            if (dtLastRun == DateTime.MinValue)
            {
                bExecutedNonInteractively = true;

                DateTime dtNowToMinute = 
                    new DateTime(
                        dtNow.Year,
                        dtNow.Month,
                        dtNow.Day,
                        dtNow.Hour, dtNow.Minute, 0);

                dtLastRun = 
                    new DateTime(
                        dtNow.Year,
                        dtNow.Month,
                        dtNow.Day,
                        dtCandidate.Hour, dtCandidate.Minute, dtCandidate.Second);

                // Comparing to the minute means that during the target minute itself, say
                // 02:00:40, the last run is still back-dated and the run stays due today.
                if (dtNowToMinute <= dtNextExecute)
                    dtLastRun = dtLastRun.AddDays(-1 * exe.ExecutionFrequencyDays);

                if (dtLastRun >= dtNextExecute)
                {
                    //  Obvious oversleep?  Reschedule.
                    dtNextExecute = dtLastRun.AddDays(exe.ExecutionFrequencyDays);
                }

                OnMessage(
                    "Calculated last run: " + dtLastRun.ToString("MMM d, yyyy HH:mm:ss"));
            }
            else
            {
                //  Normal scheduling.  Next execution is a fixed number of days after last.
                dtNextExecute = dtLastRun.AddDays(exe.ExecutionFrequencyDays);
            }

            // The window is built from the last run's date plus the frequency and the configured
            // time, so the time of day a run actually happened does not shift later targets. Only
            // the start is compared below; dtTargetEnd appears only in the verbose log.
            DateTime dtTargetStart = (dtLastRun.Date).AddDays(exe.ExecutionFrequencyDays).Add(tsTargetTime);
            DateTime dtTargetEnd = (dtLastRun.Date).AddDays(exe.ExecutionFrequencyDays).Add(tsTargetTime);
            dtTargetStart = dtTargetStart.Subtract(tsExecuteWindow);
            dtTargetEnd = dtTargetEnd.Add(tsExecuteWindow);
            if (exe.Verbose)
            {
                OnMessage(
                    "Timestamps:" + "\n"
                    + "\tNow:\t" + dtNow.ToString("MMM d, yyyy HH:mm:ss") + "\n"
                    + "\tTarget:\t" + dtNextExecute.ToString("MMM d, yyyy HH:mm:ss") + "\n"
                    + "\tLastRun:\t" + dtLastRun.ToString("MMM d, yyyy HH:mm:ss") + "\n"
                    + "\tRange:\t" + dtTargetStart.ToString("MMM d, yyyy HH:mm:ss") + " - "
                    + dtTargetEnd.ToString("MMM d, yyyy HH:mm:ss"));
            }
            // Example: a last run of today 02:00:30 with 1 day and a 300000 ms cycle gives a start
            // of tomorrow 01:57:30, so every cycle before then returns here.
            if (dtTargetStart > dtNow)
            {
                //  Progress not ready to execute yet.  Possibly hang-down from reboot.
                if (exe.Verbose)
                    OnMessage(
                        exe.Path + " not ready to execute until "
                        + dtNextExecute.ToString("MMM d, yyyy HH:mm:ss"));
                // On the first cycle the line runs even before its window, as a connection test.
                if (!bExecutedNonInteractively)
                    return;
            }
            if (exe.Verbose)
                OnMessage(exe.Path + " executing now.");

            //
            //  Execute the external process and wait for it to exit.
            //
            string sErrorMessage = "";
            bool bError = false;
            DateTime dtSubExecutionStart = DateTime.Now;
            try
            {
                // The first-run call appends --mode:ConnectionTest to the configured command line.
                ProcessStartInfo psi =
                    new ProcessStartInfo()
                    {
                        Arguments = 
                            exe.CmdLine + (bExecutedNonInteractively ? " --mode:ConnectionTest" : ""),
                        FileName = exe.Path,
                        UseShellExecute = true
                    };
                Process p = Process.Start(psi);
                // Polls once a second until the program exits, which holds up this cycle and every
                // later line for the program's whole run time. The exit code is not read, so only
                // an exception in this block counts as a failure.
                while (!p.HasExited)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                //  If this guy executed noninteractively, annihilate the LastRun evidence 
                //  because it was not run for real and we still must run it tonight.
                if (!bExecutedNonInteractively)
                    exe.dateLastRun = dtNow;
                else
                    exe.dateLastRun = dtNextExecute.AddDays(-1 * exe.ExecutionFrequencyDays);

                // The log shows the recorded last run, which after a connection test is the
                // back-dated value rather than the current time.
                TimeSpan oTimeSpan = DateTime.Now - dtSubExecutionStart;
                OnMessage(
                    exe.Path 
                    + " executed at " + exe.dateLastRun.ToString() 
                    + " Elapsed: " 
                    + oTimeSpan.TotalSeconds.ToString() 
                    + " seconds.");
            }
            catch (Exception oException)
            {
                // dateLastRun is left unchanged on failure, so the next cycle finds the line still
                // due and tries again; after a failed connection test it stays MinValue and the
                // first-run path repeats.
                bError = true;
                sErrorMessage = oException.ToString();
            }
            if (bError)
            {
                // Example with threshold 1 and limit 10: failures 1 through 9 each send an
                // Execution failed mail, and the 10th sends the shutdown mail, after which the
                // check at the top skips the line.
                exe.ConsecutiveFailCount = exe.ConsecutiveFailCount + 1;
                if (exe.ConsecutiveFailCount >= exe.ConsecutiveFailThreshhold)
                {
                    if (exe.ConsecutiveFailCount >= exe.ConsecutiveFailLimit)
                    {
                        String sShutdownSubject = Environment.MachineName + " " 
                            + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " Service: ";
                        sShutdownSubject = sShutdownSubject
                            + "Execution shutting down, consecutive fail limit reached.  "
                            + "Restart service to begin execution again.";
                        OnMessage(sShutdownSubject + " " + exe.Path + " " + sErrorMessage);
                        // Mail goes to ErrorContact with the program path as its body; the
                        // exception text reaches only the event log.
                        if (!EmailSend(sEmailFrom, sErrorContact, sShutdownSubject, exe.Path))
                        {
                            OnMessage("Attempt to send error email failed.");
                            return;
                        }
                    }
                    else
                    {
                        String sFailedSubject = Environment.MachineName + " " 
                            + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " Service: ";
                        sFailedSubject = sFailedSubject
                            + "Execution failed";
                        OnMessage(
                            sFailedSubject + " " + exe.Path + " " + sErrorMessage);
                        if (!EmailSend(sEmailFrom, sErrorContact, sFailedSubject, exe.Path))
                        {
                            OnMessage("Attempt to send error email failed.");
                            return;
                        }
                    }
                }
            }
            else
            {
                // Any success, a connection test included, clears the failure streak and mails
                // InfoContact. With InfoContact blank, EmailSend returns false and the failed-send
                // message is logged after each success.
                exe.ConsecutiveFailCount = 0;
                String sCompletedSubject = Environment.MachineName + " "
                    + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " Service: ";
                sCompletedSubject = sCompletedSubject + "Execution completed";
                if(exe.Verbose)
                    OnMessage(
                        sCompletedSubject + " " + exe.Path + " " + sErrorMessage);
                if (!EmailSend(sEmailFrom, sInfoContact, sCompletedSubject, exe.Path))
                {
                    OnMessage("Attempt to send info email failed.");
                }
            }
        }//ProcessConfig


        //------------------------------------------------------------------------------------------------
        private bool EmailSend(string sEmailFrom, string sTo, string sSubject, string sBody)
        {
            // A blank sender or recipient returns false before anything is built, and callers log
            // that as a failed send.
            if (string.IsNullOrWhiteSpace(sEmailFrom)
            || string.IsNullOrWhiteSpace(sTo))
                return false;

            // Created with no arguments, SmtpClient takes its host and port from the application's
            // mail settings in config.
            SmtpClient smtp = new SmtpClient();

            // Building the message sits outside the try, so a malformed address throws out to the
            // catch in RunThreadCycle instead of returning false.
            MailMessage message = new MailMessage();
            message.From = new MailAddress(sEmailFrom);
            // The recipient string may hold several addresses separated by commas.
            message.To.Add(sTo);
            message.Subject = sSubject;
            message.Body = sBody;
            message.IsBodyHtml = false;

            try
            {
                smtp.Send(message);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, and the caller then logs its own
                // failed-send line.
                OnMessage(ex.Message);
                return false;
            }
            return true;
        }//EmailSend

        /// <summary>
        /// A time-only string parses to today's date at that time, e.g. "2:00 AM" gives today
        /// 02:00:00. A string ending in AM or PM parses with en-US, anything else with the
        /// current culture. Called on every cycle.
        /// </summary>
        private DateTime ActualExecutionTime(string executionTime)
        {
            DateTime er;
            string sSuffixCheck = executionTime.ToLower().Trim();
            // Example: "2:00 am" takes the en-US path after lower-casing and trimming, while
            // "14:30" is parsed with the server's current culture.
            if (sSuffixCheck.EndsWith("am") || sSuffixCheck.EndsWith("pm"))
            {
                var culture = new CultureInfo("en-US", true);
                er = DateTime.Parse(executionTime, culture);
            }
            else
                er = DateTime.Parse(executionTime);

            return er;
        }
    }//class Service
}//namespace da_DataProcessService
