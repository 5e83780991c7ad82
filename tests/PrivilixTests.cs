/*
 * Exercises EFT file creation and the folder-locked file dialogs from end to end. EFTCreator is
 * fed by an in-memory repository and writes into a fresh temporary folder, and its output is read
 * back and compared field by field. ErrMod messages and questions are captured through its static
 * relays, and every question is answered Yes, so the tests can check what the user would have been
 * told or asked. The dialog tests show each modal dialog for real and drive its controls from a
 * timer inside the dialog's message loop, then check what the dialog returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using DG.Utils;
using DG.Utils.UI.EFT;
using privilix.mivonex.ui.SecureFileDialogs;
using Xunit;

namespace da.Tests
{
    // ErrMod's relays are static: tests that answer them must not run side by side.
    [Collection("ErrMod relays")]
    public class PrivilixTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own empty folder, kept
        /// unique by a GUID; Dispose deletes the folder with everything inside it.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "privilix-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<string> _messages = new List<string>();
        private readonly List<string> _questions = new List<string>();

        public PrivilixTests()
        {
            // Subscribing here and unsubscribing in Dispose means each test's lists hold only what
            // its own run relayed.
            ErrMod.MessageRelay += OnMessage;
            ErrMod.QuestionRelay += OnQuestion;
        }

        public void Dispose()
        {
            ErrMod.MessageRelay -= OnMessage;
            ErrMod.QuestionRelay -= OnQuestion;
            Directory.Delete(_dir, true);
        }

        private void OnMessage(string message) => _messages.Add(message);

        private ErrMod.DGDialogButton OnQuestion(string question)
        {
            _questions.Add(question);
            // Answering Yes lets the code under test go past its confirmation, so a test sees the
            // posting path: check IDs are returned and the batch number is saved.
            return ErrMod.DGDialogButton.DGDialogButtonYes;
        }

        /// <summary>
        /// Serves fixed in-memory data in place of a database, and only SavedBatch records a write.
        /// Asking VendorBanks for a vendor ID it was not given throws KeyNotFoundException.
        /// </summary>
        private class MemoryRepository : IEftRepository
        {
            public string Format = "US";
            public EftMasterRecord Master;
            public List<EftCheckDetailRecord> Checks = new List<EftCheckDetailRecord>();
            public Dictionary<int, (string, string)> VendorBanks = new Dictionary<int, (string, string)>();
            public string SavedBatch;

            public string DesiredFormatTypeText() => Format;
            /// <summary>
            /// Both FileOfToday and the expected saved batch number carry this 0.
            /// </summary>
            public string LastBatchFileID() => "0";
            public EftMasterRecord HeaderInformation(int accountID) => Master;
            public List<EftCheckDetailRecord> CheckDetailInformation(string orderByCode) => Checks;
            public (string accountNumber, string routingNumber) VendorAccountAndRoutingNumbers(int vendorID) => VendorBanks[vendorID];
            public List<EftPreNoteRecord> PreNoteInformation() => new List<EftPreNoteRecord>();
            public EftSelfDebitRecord SelfDebitInformation(string selfDebitColumn, int accountID) => null;
            public void UpdatePrenoteVendors(string vendorList) { }
            public void UpdateLastBatchNumber(string batchNumber) => SavedBatch = batchNumber;
        }

        /// <summary>
        /// Builds one vendor check (ID 501, vendor 7) against a fixed company bank record; the
        /// tests vary only the format, the amount and the notification email.
        /// </summary>
        private static MemoryRepository Repository(string format, decimal amount, string email)
        {
            var repository = new MemoryRepository
            {
                Format = format,
                Master = new EftMasterRecord
                {
                    BankRouterNumber = "021000021",
                    BankAccountNumber = "12345678",
                    EFTCompanyID = "1234567890",
                    EFTCompanyName = "ACME LTD",
                    EFTDestination = " 091000019",
                    EFTDestinationName = "FIRST BANK",
                    EFTOrigin = "1234567890",
                    EFTOriginName = "ACME LTD"
                }
            };
            repository.Checks.Add(new EftCheckDetailRecord
            {
                CheckID = 501, Name = "Widget Supply", CheckAmount = amount, VendorID = 7, VendorNumber = "V7",
                EFTNotificationEmail = email, Code = "22", InvoiceNumber = "INV-9", DueDate = new DateTime(2024, 3, 1)
            });
            repository.VendorBanks[7] = ("87654321", "11000015");
            return repository;
        }

        /// <summary>
        /// The file is named after today's date, not after either date passed to CreateEFTFile.
        /// </summary>
        private string FileOfToday => Path.Combine(_dir, DateTime.Now.ToString("yyyyMMdd") + "-0-0.eft");

        [Fact]
        public void CreateEFTFile_US_WritesTheNachaFileInTheFolderAndPostsOnYes()
        {
            // 12.995 tests rounding: the entry and batch lines below expect 1300 cents.
            var repository = Repository("US", 12.995m, "ap@widget.test");

            List<int> checkIDs = new EFTCreator(repository).CreateEFTFile(1, "2", new DateTime(2024, 3, 14), new DateTime(2024, 3, 15), _dir);

            Assert.Equal(new[] { 501 }, checkIDs);
            Assert.Single(_questions);
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "-0", repository.SavedBatch);
            string[] lines = File.ReadAllLines(FileOfToday);
            // Ten lines of 94 characters match a NACHA file padded out to a whole block of ten
            // records.
            Assert.Equal(10, lines.Length);
            Assert.All(lines, line => Assert.Equal(94, line.Length));
            // The entry detail is record type 6 with transaction code 22 from the check's Code,
            // vendor routing 11000015 left-padded to 011000015, the account padded to 17, vendor
            // ID 7 padded to 15 and the name padded to 22. It ends with the company routing
            // 021000021 cut to its first 8 digits and trace sequence 1.
            Assert.Equal("622" + "011000015" + "87654321         " + "0000001300" + "7              " + "Widget Supply         " + "  0" + "02100002" + "0000001", lines[2]);
            // The batch control holds service class 200, one entry, and entry hash 01100001 padded
            // to 10 (the sum of the single entry's 8-digit routing). Then come totals of 1300 and
            // 0 cents and the company ID.
            Assert.StartsWith("8200" + "000001" + "0001100001" + "000000001300" + "000000000000" + "1234567890", lines[3]);
        }

        [Fact]
        public void CreateEFTFile_UK_WritesOneDomesticPaymentLine()
        {
            var repository = Repository("UK", 250.5m, "ap@widget.test");
            // The dashes in both sort codes are expected to be dropped: 40-47-84 plus account
            // 12345678 becomes 40478412345678, and 20-00-00 becomes 200000.
            repository.Master.BankRouterNumber = "40-47-84";
            repository.VendorBanks[7] = ("87654321", "20-00-00");

            // On a machine whose decimal separator is a comma the amount is still written with a point.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture formats 250.5 as 250,5, which would also split a CSV field; the
            // finally block restores the culture so later tests are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new EFTCreator(repository).CreateEFTFile(1, "2", new DateTime(2024, 3, 14), new DateTime(2024, 3, 15), _dir);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // The expected line is three leading empty fields followed by 82 mostly empty columns.
            // The name is upper-cased, the amount has two decimals, and the second date appears as
            // 15032024 in day-month-year order.
            var columns = new string[82];
            columns[0] = "01"; columns[5] = "WIDGET SUPPLY"; columns[9] = "40478412345678"; columns[12] = "GBP"; columns[13] = "250.50";
            columns[15] = "15032024"; columns[21] = "200000"; columns[27] = "87654321"; columns[29] = "WIDGET SUPPLY"; columns[33] = "INV-9";
            Assert.Equal(new[] { ",,," + string.Join(",", columns) }, File.ReadAllLines(FileOfToday));
        }

        [Fact]
        public void CreateEFTFile_CheckWithoutNotificationAddress_IsNotPosted()
        {
            // An empty notification email is the only fault, and the creator must stop before
            // asking, saving a batch number or writing a file.
            var repository = Repository("US", 10m, "");

            List<int> checkIDs = new EFTCreator(repository).CreateEFTFile(1, "2", DateTime.Today, DateTime.Today, _dir);

            Assert.Empty(checkIDs);
            Assert.Empty(_questions);
            Assert.Null(repository.SavedBatch);
            Assert.Contains(_messages, m => m.StartsWith("The EFT was not created because of these issues") && m.Contains("Notification email address"));
            Assert.False(File.Exists(FileOfToday));
        }

        /// <summary>
        /// Shows a dialog, works its window from a timer inside the dialog's message loop, and
        /// makes sure the window closes.
        /// </summary>
        private static DialogResult ShowAndDo<TForm>(Func<DialogResult> show, Action<TForm> act) where TForm : Form
        {
            Exception error = null;
            // A WinForms timer ticks on the UI thread, so it fires inside the modal loop that
            // show() starts.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Stopping first makes the action run only once, even if it takes longer than the
                // interval.
                timer.Stop();
                // Single throws unless exactly one form of this type is open.
                var form = Application.OpenForms.OfType<TForm>().Single();
                // The exception is held rather than thrown inside the message loop, and it is
                // rethrown once show() returns.
                try { act(form); }
                catch (Exception ex) { error = ex; }
                // If the action left the dialog open, Abort ends the modal loop so the test cannot
                // hang.
                if (form.DialogResult == DialogResult.None) form.DialogResult = DialogResult.Abort;
            };
            timer.Start();
            DialogResult result = show();
            timer.Dispose();
            // ExceptionDispatchInfo keeps the stack trace of the failure that happened inside the
            // action.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        [Fact]
        public void SecuredSaveFileDialog_RefusesANameOutsideItsFolder_AndSavesInside()
        {
            using (var dialog = new SecuredSaveFileDialog(_dir) { Filter = "CSV files (*.csv)|*.csv" })
            {
                bool refusedStayedOpen = false;
                int fileOk = 0;
                dialog.FileOk += (s, e) => fileOk++;

                DialogResult result = ShowAndDo<frmSecureSaveFileDialog>(dialog.ShowDialog, form =>
                {
                    // A name that climbs out through .. must be refused: the click leaves
                    // DialogResult at None, keeps the dialog open and relays a message through
                    // ErrMod.
                    form.FileName.Text = Path.Combine("..", "outside");
                    form.btnSave.PerformClick();
                    refusedStayedOpen = form.DialogResult == DialogResult.None;
                    // A bare name inside the folder is accepted, and the filter's .csv extension
                    // is expected to be added, giving report.csv.
                    form.FileName.Text = "report";
                    form.btnSave.PerformClick();
                });

                Assert.True(refusedStayedOpen);
                Assert.Contains(_messages, m => m.StartsWith("File name must refer to a location inside"));
                Assert.Equal(DialogResult.OK, result);
                // FileOk fires only for the accepted name, not for the refused one.
                Assert.Equal(1, fileOk);
                using (var writer = new StreamWriter(dialog.OpenFile()))
                    writer.Write("a,b");
                Assert.Equal("a,b", File.ReadAllText(Path.Combine(_dir, "report.csv")));
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(_dir), "outside.csv")));
            }
        }

        [Fact]
        public void SecuredSaveFileDialog_MissingFolder_Throws()
        {
            Assert.Throws<ArgumentException>(() => new SecuredSaveFileDialog(Path.Combine(_dir, "missing")));
        }

        [Fact]
        public void SecuredOpenFileDialog_ListsTheFolderFilesOfTheChosenType()
        {
            File.WriteAllText(Path.Combine(_dir, "a.csv"), "");
            File.WriteAllText(Path.Combine(_dir, "b.txt"), "");
            Directory.CreateDirectory(Path.Combine(_dir, "sub"));
            File.WriteAllText(Path.Combine(_dir, "sub", "c.csv"), "");
            // Lists the texts of a node's direct children in tree order.
            Func<TreeNode, string[]> names = node => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

            using (var dialog = new SecuredOpenFileDialog(_dir) { Filter = "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt", Multiselect = true })
            {
                string[] csv = null, csvInSub = null, txt = null;
                DialogResult result = ShowAndDo<frmSecureOpenFileDialog>(dialog.ShowDialog, form =>
                {
                    // The root's children are the files matching the current filter plus the
                    // subfolders, so a.csv and sub but not b.txt.
                    csv = names(form.fileTree.Nodes[0]);
                    // The subfolder's contents are read only after it is expanded.
                    form.fileTree.Nodes[0].Nodes[1].Expand();
                    csvInSub = names(form.fileTree.Nodes[0].Nodes[1]);
                    // Switching to the second filter is expected to rebuild the tree, so the
                    // root's first child is now b.txt.
                    form.cbFileType.SelectedIndex = 1;
                    txt = names(form.fileTree.Nodes[0]);
                    // One file and one folder are selected, and FileNames must return only the
                    // file.
                    form.fileTree.SelectedNodes = new ArrayList { form.fileTree.Nodes[0].Nodes[0], form.fileTree.Nodes[0].Nodes[1] };
                    form.btnOK.PerformClick();
                });

                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(new[] { "a.csv", "sub" }, csv);
                Assert.Equal(new[] { "c.csv" }, csvInSub);
                Assert.Equal(new[] { "b.txt", "sub" }, txt);
                Assert.Equal(new[] { Path.Combine(_dir, "b.txt") }, dialog.FileNames);
            }
        }
    }
}
