/*
 * Drives the service-settings editor forms from the test thread and checks what they write, both
 * through the configuration API and through the ConfigFileEntry class. The editor's static entry
 * method runs modally on its own STA thread. The test finds each form in Application.OpenForms,
 * fills its private text boxes and queues its private click handlers with BeginInvoke, so a
 * handler that opens a modal dialog does not block the test. The steps depend on order and timing:
 * each click waits briefly, so the next Find can see the dialog it opened. The other tests parse a
 * single add element and check how its CmdLine and other attributes are rebuilt when written back.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using da_ConfigureAPP;
using da_DataProcessService.Configs;
using Xunit;

namespace da.Tests
{
    // 004's editor of the data-process service's settings (menu job eDPSP) on 002's App.config.
    public class ConfigureAppTests
    {
        /// <summary>
        /// Polls every 100 ms, so the default 20000 ms allows 200 tries. It returns the first
        /// visible form of type T, which means a form that exists but is still hidden is passed
        /// over. If none appears, it throws a TimeoutException naming the type.
        /// </summary>
        private static T Find<T>(int timeoutMs = 20000) where T : Form
        {
            for (int i = 0; i < timeoutMs / 100; i++)
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                    return form;
                Thread.Sleep(100);
            }
            throw new TimeoutException(typeof(T).Name + " not shown");
        }

        /// <summary>
        /// Reads a private instance field by its exact name. GetField returns null for a wrong
        /// name, so a misspelt field fails here with a NullReferenceException.
        /// </summary>
        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        // Runs a handler of the form on its own thread, without waiting (it may open a modal dialog).
        private static void Click(Form form, string handler)
        {
            // The handler must be a non-public instance method. It is called with the form itself
            // as the sender and EventArgs.Empty as the arguments.
            MethodInfo m = form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            // BeginInvoke queues the call on the form's UI thread and returns at once. Invoke
            // would wait until any modal dialog that the handler opens is closed, which would
            // stall the test.
            form.BeginInvoke((MethodInvoker)(() => m.Invoke(form, new object[] { form, EventArgs.Empty })));
            // This fixed pause is the only synchronisation between steps; it gives the queued
            // handler time to run before the next step looks for its effects.
            Thread.Sleep(300);
        }

        /// <summary>
        /// Selects every item whose text equals the key and deselects all others. This runs on the
        /// UI thread because the ListView belongs to it.
        /// </summary>
        private static void Select(frmServiceConfigSettings form, string key)
        {
            form.Invoke((MethodInvoker)(() =>
            {
                ListView list = (ListView)Field(form, "listDatabaseEntries");
                foreach (ListViewItem item in list.Items)
                    item.Selected = item.Text == key;
            }));
        }

        /// <summary>
        /// Invoke waits until all the fields are set, so they hold their values before the OK click
        /// that follows. The database is "Co" plus the company, so company ABC gives CoABC, which
        /// the first test expects back as --db:CoABC.
        /// </summary>
        private static void Fill(frmDataProcessSettings dlg, string key, string sql, string company)
        {
            dlg.Invoke((MethodInvoker)(() =>
            {
                ((TextBox)Field(dlg, "txtEntryIdentifier")).Text = key;
                ((TextBox)Field(dlg, "txtDGServerName")).Text = "127.0.0.1";
                ((TextBox)Field(dlg, "txtSQLServerName")).Text = sql;
                ((TextBox)Field(dlg, "txtCompany")).Text = company;
                ((TextBox)Field(dlg, "txtDatabaseName")).Text = "Co" + company;
                ((TextBox)Field(dlg, "txtDAProcessPath")).Text = "da_DataProcess.exe";
                ((TextBox)Field(dlg, "txtUsername")).Text = "bob";
            }));
        }

        [Fact]
        public void ServiceSettingsEditorAddsEditsAndDeletesLinesThatTheServiceReadsBack()
        {
            // The editor works on a copy in a uniquely named temp file, so the project's
            // App.config is never changed.
            string file = Path.Combine(Path.GetTempPath(), "da_cfg_" + Guid.NewGuid().ToString("N") + ".config");
            File.Copy(Path.Combine(ConfigureTests.BinDir, "..", "002_daDataProcessService", "App.config"), file);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                // The Lines node under ExeConfig is the collection the editor changes and the
                // ExeConfig section reads back afterwards.
                XmlNode lines = doc.DocumentElement["ExeConfig"]["Lines"];
                // Puts a comment node first in appSettings, so the editor runs over an appSettings
                // that holds a non-element child.
                doc.DocumentElement["appSettings"].PrependChild(doc.CreateComment(" mail settings "));
                bool changed = false;
                // The static method shows the editor modally and returns whether anything changed.
                // Running it on its own thread leaves the test thread free to drive the form.
                Thread ui = new Thread(() => changed = frmServiceConfigSettings.ServiceConfigSettingsChanged(doc, doc.DocumentElement["appSettings"], lines, null));
                // WinForms forms need a single-threaded apartment thread.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                frmServiceConfigSettings form = Find<frmServiceConfigSettings>();

                Click(form, "btnAdd_Click");
                frmDataProcessSettings dlg = Find<frmDataProcessSettings>();
                Fill(dlg, "NEW", "127.0.0.1", "ABC");
                Click(dlg, "btnOK_Click");
                Click(form, "btnUpdate_Click");

                // The line just written is edited again in the same dialog, and the old one deleted.
                Select(form, "NEW");
                Click(form, "btnEdit_Click");
                dlg = Find<frmDataProcessSettings>();
                Fill(dlg, "NEW", "sqlhost", "ABC");
                Click(dlg, "btnOK_Click");
                Select(form, "DEMO");
                Click(form, "btnDelete_Click");
                Click(form, "btnUpdate_Click");
                Click(form, "btnClose_Click");
                // Close ends the modal editor, which lets its thread finish. Join returns false if
                // that does not happen within 20 s.
                Assert.True(ui.Join(20000));
                Assert.True(changed);
                // Only the in-memory XmlDocument was edited, so it is saved to the temp file
                // before the configuration API reads it.
                doc.Save(file);

                // The mapped file map makes the configuration API read the temp file instead of
                // the test host's own configuration.
                ExeConfigSection section = (ExeConfigSection)ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None).GetSection("ExeConfig");
                // Single throws unless exactly one line is left. That requires DEMO to be deleted
                // and NEW to be present only once after its edit.
                ExeElement line = section.Lines.Cast<ExeElement>().Single();
                Assert.Equal("NEW", line.Key);
                Assert.Equal("da_DataProcess.exe", line.Path);
                // The SQL server comes from the edit (sqlhost) and the database from "Co" plus
                // ABC. The expected string has neither a --co nor a --p switch.
                Assert.Equal("--dgs:127.0.0.1 --sqs:sqlhost --db:CoABC --u:bob", line.CmdLine);
                Assert.True(line.Enabled);
            }
            finally
            {
                // Runs even when an assertion fails, so no temp file is left behind.
                File.Delete(file);
            }
        }

        [Fact]
        public void ConfigFileEntryRebuildsTheCommandLineItParsed()
        {
            XmlDocument doc = new XmlDocument();
            // The password switch --p:p:w keeps everything after its first colon, so the password
            // read is p:w. Verbose "yes" is read as true.
            doc.LoadXml("<Lines><add Key=\"K\" Path=\"p.exe\" CmdLine=\"--dgs:dg --sqs:sq --db:Data1 --co:ABC --u:bob --p:p:w\" " +
                "ExecutionTime=\"2:00 AM\" ExecutionFrequencyDays=\"7\" Verbose=\"yes\" Enabled=\"False\" /></Lines>");
            ConfigFileEntry entry = new ConfigFileEntry(doc.DocumentElement.FirstChild);
            Assert.Equal("ABC", entry.CompanyID);
            Assert.Equal("Data1", entry.DatabaseName);
            Assert.Equal("p:w", entry.Password);
            Assert.True(entry.InVerboseMode);
            Assert.False(entry.IsEnabled);

            // The lowercase "coabc" still comes out as --db:CoABC with no --co switch. This shows
            // the match against "Co" plus the company ignores case.
            entry.DatabaseName = "coabc";
            entry.Password = "";
            // UpdateToConfiguration returns true when it has written the entry back into the node.
            Assert.True(entry.UpdateToConfiguration(doc, doc.DocumentElement));
            XmlElement node = (XmlElement)doc.DocumentElement.FirstChild;
            // The database "Co" + company is written in its short form, and an empty password is left out.
            Assert.Equal("--dgs:dg --sqs:sq --db:CoABC --u:bob", node.GetAttribute("CmdLine"));
            // Attributes that were not edited, such as the frequency, are written back unchanged.
            Assert.Equal("7", node.GetAttribute("ExecutionFrequencyDays"));
            // Parsing the written line again still yields company ABC, even though --co was
            // dropped, so the company is recovered from the database name.
            Assert.Equal("ABC", new ConfigFileEntry(node).CompanyID);

            // A line whose time alone is edited (frmDataProcessSettings' time picker) is written.
            ConfigFileEntry timeOnly = new ConfigFileEntry(node);
            // The line was read with "2:00 AM". The expected "03:30:00" shows that only the time
            // of day is written, in 24-hour form.
            timeOnly.TimeOfDay = new DateTime(2000, 1, 1, 3, 30, 0);
            Assert.True(timeOnly.UpdateToConfiguration(doc, doc.DocumentElement));
            Assert.Equal("03:30:00", node.GetAttribute("ExecutionTime"));

            // A line without a company switch, whose database does not name one, is written back without one.
            node.SetAttribute("CmdLine", "--dgs:dg --sqs:sq --db:Data1 --u:bob");
            ConfigFileEntry noCompany = new ConfigFileEntry(node);
            noCompany.SQLServer = "sq2";
            Assert.True(noCompany.UpdateToConfiguration(doc, doc.DocumentElement));
            // With no company to match, Data1 stays the database and no --co switch is added. Only
            // --sqs changes.
            Assert.Equal("--dgs:dg --sqs:sq2 --db:Data1 --u:bob", node.GetAttribute("CmdLine"));
        }

        [Fact]
        public void AnUnknownSwitchInAServiceLineFailsTheLoad()
        {
            XmlDocument doc = new XmlDocument();
            // The line holds a --mode switch, which the entry parser does not accept.
            doc.LoadXml("<add Key=\"K\" Path=\"p.exe\" CmdLine=\"--dgs:dg --sqs:sq --co:ABC --u:bob --mode:ConnectionTest\" " +
                "ExecutionTime=\"2:00 AM\" ExecutionFrequencyDays=\"1\" Verbose=\"False\" Enabled=\"True\" />");
            ApplicationException ex = Assert.Throws<ApplicationException>(() => new ConfigFileEntry(doc.DocumentElement));
            Assert.Equal("Unknown Data Process command parameter.", ex.Message);
        }
    }
}
