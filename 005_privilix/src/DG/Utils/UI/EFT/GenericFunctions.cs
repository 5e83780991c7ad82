/*
 * Writes an electronic funds transfer file for an account's pending checks and keeps one email
 * notice per paid check for later sending. CreateEFTFile drives each run: it fixes the output
 * folder and file name, loads header, check, prenote and self-debit data from the repository, then
 * joins header, detail and footer text. In the US format these follow the NACHA ACH record layout;
 * in the UK format only one payment record per check is written. The detail builders share a
 * running entry count, payment total and routing-number hash that the footer reads, so header,
 * details and footer must be generated in that order. Problems collected in _errorMessages stop
 * the file from being written; otherwise the user may accept posting, which records prenoted
 * vendors and the batch number and keeps the check IDs and notices for SendEmail.
 */
using DG.Utils.UI.EFT;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

using Raptor.Utilities.Email;

using WinUtils.eft;

namespace DG.Utils.UI.EFT
{
    /// <summary>
    /// Registered for COM clients under this ProgId. COM activation uses the parameterless
    /// constructor, so those callers always get the default EftRepository.
    /// </summary>
    [ProgId("EFTCreator_NET.EFTCreator")]
    public class EFTCreator
    {
        /// <summary>
        /// Collects check validation failures, configuration problems and exceptions from detail
        /// generation. Any entry present at the end of CreateEFTFile keeps the file from being
        /// written. Prenote validation failures are only shown to the user and never land here.
        /// </summary>
        internal readonly List<string> _errorMessages = new List<string>();
        private readonly IEftRepository _repository;
        /// <summary>
        /// Loaded by RetrieveRequiredInformation. The prenote list and self-debit record stay null
        /// unless the format is "US", and the self-debit record also requires the master record's
        /// self-debit flag.
        /// </summary>
        private EftMasterRecord _masterRecord;
        private List<EftCheckDetailRecord> _detailRecords;
        private List<EftPreNoteRecord> _preNoteRecords;
        private EftSelfDebitRecord _selfDebitRecord;

        /// <summary>
        /// Upper bound for the numeric suffix tried by BuildFileName. It is parsed to a double each
        /// time it is compared.
        /// </summary>
        private const string MAX_INT = "32767"; //32,767
        /// <summary>
        /// Receives "VendorID, " for each prenote record written. UpdatePreNoteVendors later turns
        /// it into a parenthesised list for the repository.
        /// </summary>
        private readonly StringBuilder _strPreNoteVendors = new StringBuilder();
        /// <summary>
        /// _DetailCount counts every entry record: checks, prenotes and the self-debit. It serves
        /// as each record's sequence number and feeds the footer counts. _TotalAmount sums check
        /// amounts only.
        /// </summary>
        private int _DetailCount;
        private decimal _TotalAmount;
        /// <summary>
        /// Sum of the first eight digits of each entry's nine-digit routing number. The footer
        /// writes its last ten digits as the entry hash.
        /// </summary>
        private ulong _hashValue;
        private bool _bIncludeSelfDebit;

        /// <summary>
        /// Holds only the IDs of checks that passed validation, because AddFundsTransferEmailToList
        /// is the only place that adds to it. CreateEFTFile returns a copy of it.
        /// </summary>
        private List<int> _colCheckIDs = new List<int>();	//Used to post the proper checks after EFT has been created.
        /// <summary>
        /// One notice per validated check. Detail generation builds and extends the notices, and
        /// SendEmail consumes and removes them.
        /// </summary>
        private List<EmailMessage> _colEmails = new List<EmailMessage>();

        /// <summary>
        /// After InitializeConfiguration this always ends with a directory separator, so the file
        /// name can be appended directly.
        /// </summary>
        internal string _strFileLocation = string.Empty;
        internal string _strFileID = string.Empty;
        internal string _strFileName = string.Empty;

        /// <summary>
        /// Backing cache for EFTFormat.
        /// </summary>
        private string _sEFTFormat;

        public EFTCreator()
        {
            // Used by COM callers and any caller that does not inject a repository.
            _repository = new EftRepository();
        }

        public EFTCreator(IEftRepository repository)
        {
            _repository = repository;
        }

        ~EFTCreator()
        {
            // Empties the notice and check ID lists when the instance is finalized.
            Cleanup();
        }

        /// <summary>
        /// Uses at most the first ten characters of the file name. For a name "yyyyMMdd-X-0.eft"
        /// that is the eight-digit date, the hyphen and the first character of the file ID. This
        /// value is saved as the last batch number.
        /// </summary>
        public string Batch => _strFileName.Substring(0, Math.Min(_strFileName.Length, 10));

        /// <summary>
        /// Asks the repository for the format text on first use and reuses it for the rest of the
        /// instance's life. The header is written only for "US", while the footer and prenotes are
        /// skipped only for "UK".
        /// </summary>
        private string EFTFormat
        {
            get
            {
                if (_sEFTFormat == null)
                {
                    _sEFTFormat = _repository.DesiredFormatTypeText();
                }

                return _sEFTFormat;
            }
        }
        /// <summary>
        /// Runs one complete file creation and returns the IDs of the checks the caller should
        /// post. The list is empty when posting was declined and null when an exception escaped.
        /// The caller is expected to call SendEmail on this same instance afterwards, because the
        /// notices live only in its fields.
        /// </summary>
        public List<int> CreateEFTFile(int lAccountID, string sortByCode, DateTime dtTranactionDate,
            DateTime dtEffectiveDate, string sFileLocation)
        {
            List<int> retVal = null;
            try
            {
                var content = new StringBuilder();

                // Must run first. It sets the folder that BuildFileName checks for existing files,
                // and the file ID that both the name and the header use.
                InitializeConfiguration(sFileLocation);

                RetrieveRequiredInformation(lAccountID, sortByCode);

                // The order matters. Detail generation fills the count, total and hash that
                // GenerateFileFooter writes into the control records.
                content.Append(GenerateFileHeader(lAccountID, dtEffectiveDate));
                content.Append(GenerateDetailRecords(dtEffectiveDate, dtTranactionDate));
                content.Append(GenerateFileFooter());

                // Even one collected problem, such as a check with a missing field, cancels the
                // whole file. The queued messages are shown together.
                if (_errorMessages.Count > 0)
                {
                    // We've already displayed something, we need to inform the user the EFT
                    // isn't getting created because of the issues.
                    ErrMod.DisplayInfo("The EFT was not created because of these issues\r\n" +
                                       string.Join("\r\n", _errorMessages));
                }
                else
                {
                    // Now finish off the file.
                    File.WriteAllText(_strFileLocation + _strFileName, content.ToString());

                    // No validated checks, for example a run holding only prenotes. The file is
                    // final without asking the user, so the prenote vendors and batch number are
                    // recorded immediately.
                    if (_colCheckIDs.Count == 0)
                    {
                        ErrMod.DisplayInfo($"The EFT file was created successfully at {_strFileLocation}{_strFileName}");
                        UpdatePreNoteVendors();
                        UpdateLastBatchNumber();
                    }
                    else if (ErrMod.DisplayQuestion($"The EFT file was created successfully at {_strFileLocation}{_strFileName}.\r\n\r\n" + "Do you want to post the payments and send the email notifications?") == ErrMod.DGDialogButton.DGDialogButtonYes)
                    {
                        UpdatePreNoteVendors();
                        UpdateLastBatchNumber();
                    }
                    else
                    {
                        // Declining leaves the written file on disk. It also empties both lists,
                        // so the returned list is empty and SendEmail finds no notice for any
                        // check.
                        _colCheckIDs.Clear();
                        _colEmails.Clear();
                    }
                }

                // Returns a copy, not the live list. It stays null only when an exception reached
                // the catch below.
                retVal = new List<int>(_colCheckIDs);
            }
            catch (Exception ex)
            {
                // Reached by exceptions such as an empty folder from ValidatedFileLocation, no
                // free name from BuildFileName, or a write failure. Any queued messages are
                // appended to the exception text, and null is returned.
                var detailMessages = string.Empty;

                if (_errorMessages.Count > 0)
                {
                    detailMessages = Environment.NewLine + string.Join(Environment.NewLine, _errorMessages);
                }

                ErrMod.DisplayInfo("An error occured in \r\nEFTCreator.CreateEFTFile\r\n" +
                                   ex.Message + detailMessages);
            }

            return retVal;
        }

        /// <summary>
        /// Sends the stored notice for one check through the shared mailer settings. When sending
        /// fails, it offers to save the notice as a text file beside the EFT file. A check with no
        /// stored notice is silently ignored.
        /// </summary>
        public void SendEmail(int CheckID)
        {
            //Find email in our collection.
            int idx = 0;
            // Linear search by check ID. The int argument is converted to double before comparing,
            // which gives the same result for int values.
            while (idx < _colEmails.Count && Convert.ToDouble(CheckID) != _colEmails[idx].CheckID)
            {
                idx++;
            }

            if (idx < _colEmails.Count)
            {
                bool sent = false;

                Emailer e = null;
                try
                {
                    e = new Emailer();
                    // Applies the application's shared mail settings before the message fields
                    // below are set.
                    EmailUtils.SetEmailerSettingsForEAuto(ref e);
                    e.Body = Convert.ToString(_colEmails[idx].Message);
                    e.Subject = "EFT Payment";
                    e.ToAddress = Convert.ToString(_colEmails[idx].ToAddress).Trim();
                    // A blank Bcc is never assigned, so the mailer keeps whatever its settings
                    // supplied.
                    if (_colEmails[idx].BccAddress.Length > 0)
                    {
                        e.BCCAddress = Convert.ToString(_colEmails[idx].BccAddress).Trim();
                    }
                    e.IsHTML = false;
                    sent = e.SendEmail();
                }
                catch (Exception ex)
                {
                    // The error is shown, and sent stays false, so the save-to-file offer below
                    // still follows.
                    ErrMod.DisplayError(ex);
                }
                finally
                {
                    e = null;
                }

                if (!sent && ErrMod.DisplayQuestion("Would you like to save this message as a text file in the EFT folder?") == ErrMod.DGDialogButton.DGDialogButtonYes)
                {
                    // The name is the EFT file name without ".eft" plus the check ID. For example,
                    // "yyyyMMdd-X-0.eft" and check 42 give "yyyyMMdd-X-042.txt".
                    // FileMode.CreateNew throws if that file already exists.
                    var writer = new StreamWriter(new FileStream(_strFileLocation + _strFileName.Replace(".eft", "") + CheckID + ".txt", FileMode.CreateNew));
                    writer.WriteLine("To: " + Convert.ToString(_colEmails[idx].ToAddress).Trim());
                    writer.WriteLine("Bcc: " + Convert.ToString(_colEmails[idx].BccAddress).Trim());
                    writer.WriteLine();
                    writer.WriteLine();
                    writer.Write(_colEmails[idx].Message);
                    writer.Close();
                }

                // The notice is removed whether it was sent, saved or neither, so a second call
                // for the same check does nothing.
                _colEmails.RemoveAt(idx);
            }
        }

        /// <summary>
        /// Sets the output folder, the file ID and the file name for this run, in that order. An
        /// exhausted file ID becomes a collected error rather than an exception, so the run
        /// continues, gathers further problems, and then writes nothing.
        /// </summary>
        internal void InitializeConfiguration(string fileLocation)
        {
            _strFileLocation = ValidatedFileLocation(fileLocation);

            // A null return means no unique identifier is left for today, per the error message
            // below.
            _strFileID = _repository.LastBatchFileID();

            // Built before the null check below, using the ID exactly as the repository returned
            // it.
            _strFileName = BuildFileName();

            if (_strFileID == null)
            {
                _errorMessages.Add("21, EFTCreator.CreateFile, The system has used all available unique identifiers for EFT files for today.\r\n");
                _strFileID = "*";
            }
        }

        /// <summary>
        /// Loads everything the generators read. The master record supplies header fields and the
        /// self-debit flag, and the check rows come ordered by sortByCode.
        /// </summary>
        internal void RetrieveRequiredInformation(int accountID, string sortByCode)
        {
            _masterRecord = _repository.HeaderInformation(accountID);
            _bIncludeSelfDebit = _masterRecord.EFTIncludeSelfDebit;

            _detailRecords = _repository.CheckDetailInformation(sortByCode);

            // Prenotes exist only in the US layout, so other formats never query them.
            _preNoteRecords = EFTFormat == "US" ? _repository.PreNoteInformation() : null;

            // The self-debit record is loaded only when both the account's flag is set and the
            // format is "US". GenerateSelfDebitDetails checks the same flag before using it.
            _selfDebitRecord = _bIncludeSelfDebit && EFTFormat == "US" ? _repository.SelfDebitInformation("EFTDebitCode", accountID) : null;

            if (_masterRecord == null)
            {
                _errorMessages.Add("21, EFTCreator.WriteHeader, Could not retreive EFT information for the file header.\r\n");
            }
        }

        /// <summary>
        /// Rejects an empty folder with an exception that CreateEFTFile's catch reports. Otherwise
        /// it returns the folder with a trailing separator, for example "C:\EFT" becomes "C:\EFT\".
        /// </summary>
        internal string ValidatedFileLocation(string fileLocation)
        {
            var strTemp = fileLocation;
            if (strTemp.Length == 0)
            {
                throw new Exception("20, EFTCreator.CreateFile, File output location specified, , ");
            }

            // Callers may pass the folder with or without a trailing separator. The file name is
            // appended directly to it.
            if (!strTemp.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strTemp += Path.DirectorySeparatorChar;
            }

            return strTemp;
        }


        private string BuildFileName()
        {
            string retVal = string.Empty;
            int i;

            i = 0;
            retVal = DateTime.Now.ToString("yyyyMMdd") + "-" + _strFileID + "-" + i + ".eft";

            while (File.Exists(_strFileLocation + retVal) && i < double.Parse(MAX_INT))
            {
                retVal = DateTime.Now.ToString("yyyyMMdd") + "-" + _strFileID + "-" + i + ".eft";
                i++;
            }

            if (i == double.Parse(MAX_INT))
            {
                throw (new Exception("22, EFTCreator.CreateFile, The system could not find a free filename to use.  Delete any EFT files created today that have not been, and will not be, submitted to your ODFI., , "));
            }

            return retVal;
        }

        /// <summary>
        /// Checks the fields a check's detail record and notice need. The two-character account
        /// type code is checked only in the US format. All missing fields are joined into one
        /// collected message, for example "Check detail missing fields: Vendor name; Routing
        /// number". That message cancels the file.
        /// </summary>
        internal bool CheckDetailDataIsValid(EftCheckDetailRecord checkDetail, string routingNumber, string accountNumber)
        {
            var errors = new List<string>();

            if (EFTFormat == "US")
            {
                if (string.IsNullOrWhiteSpace(checkDetail.Code) || checkDetail.Code.Length != 2)
                {
                    errors.Add("Account type");
                }
            }

            if (string.IsNullOrWhiteSpace(checkDetail.Name))
            {
                errors.Add("Vendor name");
            }

            if (string.IsNullOrWhiteSpace(checkDetail.VendorNumber))
            {
                errors.Add("Vendor number");
            }

            if (string.IsNullOrWhiteSpace(accountNumber))
            {
                errors.Add("Account number");
            }

            if (string.IsNullOrWhiteSpace(routingNumber))
            {
                errors.Add("Routing number");
            }

            if (string.IsNullOrWhiteSpace(checkDetail.EFTNotificationEmail))
            {
                errors.Add("Notification email address");
            }

            // A false result makes GenerateFormatSpecificCheckDetailText write no record and
            // create no notice for this check.
            if (errors.Count > 0)
            {
                var message = "Check detail missing fields: ";
                var detail = string.Join("; ", errors);
                _errorMessages.Add(message + detail);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a vendor name, routing number and account number. Unlike check validation, it
        /// records no message; GeneratePrenoteDetails reports the rejected vendors itself and keeps
        /// going.
        /// </summary>
        internal bool PreNoteDetailDataIsValid(EftPreNoteRecord preNote, string routingNumber, string accountNumber)
        {
            var errors = new List<string>();
            var noErrors = true;

            if (string.IsNullOrWhiteSpace(preNote.VendorName))
            {
                errors.Add("Vendor Name");
            }

            if (string.IsNullOrWhiteSpace(routingNumber))
            {
                errors.Add("Routing Number");
            }

            if (string.IsNullOrWhiteSpace(accountNumber))
            {
                errors.Add("Account Number");
            }

            if (errors.Count > 0)
            {
                noErrors = false;
            }

            return noErrors;
        }

        /// <summary>
        /// Returns the NACHA file header and batch header records, or an empty string for any
        /// format other than "US". Each field is forced to its fixed width by PadLeft or PadRight,
        /// which also cut longer values.
        /// </summary>
        internal string GenerateFileHeader(int accountID, DateTime effectiveDate)
        {
            var detail = new StringBuilder();

            if (EFTFormat == "US")
            {
                // Record type 1 followed by priority code 01.
                detail.Append("101");									//Header Record Code
                detail.Append(PadLeft(_masterRecord.EFTDestination, 10, " "));				//Priority Code + Destination Routing Information
                detail.Append(PadLeft(_masterRecord.EFTOrigin, 10, " "));						//Origin Routing Information
                detail.Append(DateTime.Now.ToString("yyMMddHHmm"));			//File Creation Date and Time
                // Written as the file ID was left by InitializeConfiguration, so the header and
                // file name share it.
                detail.Append(_strFileID);								//File Identification Modifier
                detail.Append("094101");									//Record Size
                detail.Append(PadRight(_masterRecord.EFTDestinationName, 23, " "));	//Descriptive Name of Receiving Point
                detail.Append(PadRight(_masterRecord.EFTOriginName, 23, " "));			//Descriptive Name of Sending Point
                detail.Append(PadRight("", 8, " "));							//Reserved
                detail.Append(Environment.NewLine);

                // Record type 5 with service class 200, which allows credits and debits in the
                // same batch.
                detail.Append("5200");									//Batch Header Record Code	
                detail.Append(PadRight(_masterRecord.EFTCompanyName, 16, " "));	//Company Name
                detail.Append(PadRight("AP PAYMENTS", 20, " "));				//Company Discretionary Data
                detail.Append(PadLeft(_masterRecord.EFTCompanyID, 10, "0"));				//Company Identification
                detail.Append("PPDPAYABLES  ");							//Standard Entry Class Code
                detail.Append(DateTime.Now.ToString("MMddyy"));			//Company Entry Description
                detail.Append(effectiveDate.ToString("yyMMdd"));				//Effective Entry Date
                detail.Append("   ");										//Reserved for Settlement Date (Julian)
                detail.Append("1"); 										//Originator Status
                detail.Append(_masterRecord.PaddedTraceNumber);							//DFI Identification
                // Each file holds a single batch, so the batch number is fixed, and the batch
                // control record in the footer repeats it.
                detail.Append("0000001");									//Batch Number
                detail.Append(Environment.NewLine);
            }

            return detail.ToString();
        }

        /// <summary>
        /// Resets the entry count and total, then appends check, prenote and self-debit entries in
        /// that order. The self-debit amount is the check total, so it has to come last. An
        /// exception, such as a non-numeric routing number failing ulong.Parse, becomes a collected
        /// error that cancels the file.
        /// </summary>
        internal string GenerateDetailRecords(DateTime dtEffectiveDate, DateTime dtTransactionDate)
        {
            var retVal = new StringBuilder();

            _DetailCount = 0;
            _TotalAmount = 0m;

            try
            {
                retVal.Append(GenerateCheckdetails(dtEffectiveDate, dtTransactionDate));
                retVal.Append(GeneratePrenoteDetails());
                retVal.Append(GenerateSelfDebitDetails());
            }
            catch (Exception ex)
            {
                _errorMessages.Add("31, EFTCreator: " + ex.Message);
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Returns the batch control record, the file control record and filler lines, or nothing
        /// for the UK format. It relies on the count, total and hash left by GenerateDetailRecords.
        /// </summary>
        internal string GenerateFileFooter()
        {
            if (EFTFormat == "UK")
            {
                return string.Empty;
            }

            var retVal = new StringBuilder();

            // Keeps exactly ten digits of the hash. 12345 becomes "0000012345", and 123456789012
            // becomes "3456789012".
            var hashString = _hashValue.ToString("D");
            var paddedHashString = hashString.Length >= 10 ? hashString : hashString.PadLeft(10, '0');
            var lowestOrderHash = paddedHashString.Substring(paddedHashString.Length - 10);

            retVal.Append("8200");												// Batch Control Record Code
            // The count includes prenotes and the self-debit, but the amount fields below carry
            // only check payments.
            retVal.Append(PadLeft(_DetailCount.ToString(), 6, "0"));				// Entry/Addend Count
            retVal.Append(lowestOrderHash);										// Entry Hash - last 10 digits of sum of routing numbers
            retVal.Append(FormatAmount(_TotalAmount, 12));						// Total Debit Entry
            // The second amount field repeats the check total only when the offsetting self-debit
            // entry was written; otherwise it is twelve zeros.
            retVal.Append(_bIncludeSelfDebit ? FormatAmount(_TotalAmount, 12) : "000000000000");	// Total Credit Entry
            retVal.Append(PadLeft(_masterRecord.EFTCompanyID, 10, "0"));				// Company Identification
            retVal.Append("                   ");									// Reserved
            retVal.Append("      ");												// Reserved
            retVal.Append(_masterRecord.PaddedTraceNumber);							// Originating Financial Institution
            retVal.Append("0000001");												// Batch Number
            retVal.Append(Environment.NewLine);

            // The file has _DetailCount plus four lines (two header and two control records),
            // grouped in blocks of ten. With 7 entries there are 11 lines: 11/10 is 1, and the
            // remainder adds one more block, so the count is 2. With 6 entries there are 10 lines
            // and exactly 1 block.
            var blockCount = 0;
            blockCount = (_DetailCount + 4) / 10;
            if (10 - (_DetailCount + 4) % 10 != 10)
            {
                blockCount += 1;
            }
            retVal.Append("9");													// File Control Record Code
            retVal.Append(PadLeft("000001", 6, "0"));							// Entry/Addend Batch Count
            retVal.Append(PadLeft(blockCount.ToString(), 6, "0"));				// Block Count
            retVal.Append(PadLeft(_DetailCount.ToString(), 8, "0"));				// Entry and Addenda Record Count
            retVal.Append(lowestOrderHash);										// Entry Hash - last 10 digits of sum of routing numbers
            retVal.Append(FormatAmount(_TotalAmount, 12));						// Total Debit Entry
            retVal.Append(_bIncludeSelfDebit ? FormatAmount(_TotalAmount, 12) : "000000000000");	// Total Credit Entry
            retVal.Append("                                       ");					// Reserved
            retVal.Append(Environment.NewLine);

            // Pads the file to a whole block with lines of nines. With 7 entries there are 11
            // lines, so 9 filler lines make 20. A remainder of zero gives 10 here and adds no
            // lines.
            var missingLineCount = 0;
            missingLineCount = 10 - (_DetailCount + 4) % 10;
            if (missingLineCount != 10)
            {
                for (var index = 1; index <= missingLineCount; index++)
                {
                    retVal.Append("9999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999");
                    retVal.Append(Environment.NewLine);
                }
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Turns the check rows into one entry record per check, and every row into an invoice line
        /// on that check's notice. Returns empty when there are no rows.
        /// </summary>
        internal string GenerateCheckdetails(DateTime dtEffectiveDate, DateTime dtTransactionDate)
        {
            if (_detailRecords == null || _detailRecords.Count == 0)
            {
                return string.Empty;
            }

            var detail = new StringBuilder();
            string routingNumber = string.Empty,
                    accountNumber = string.Empty;

            var nPrevCheckID = -1;

            // Rows must arrive grouped by CheckID, since a check is detected only by a change from
            // the previous row's ID. The vendor's account and routing numbers are fetched again
            // for every row.
            foreach (EftCheckDetailRecord check in _detailRecords)
            {
                (accountNumber, routingNumber) = _repository.VendorAccountAndRoutingNumbers(check.VendorID);

                // Only the first row of each check writes an entry, and that row's CheckAmount is
                // counted once. The count and total advance even when validation rejects the
                // check, but then a collected error cancels the file anyway.
                if (check.CheckID != nPrevCheckID)
                {
                    _DetailCount += 1;
                    _TotalAmount += check.CheckAmount;

                    detail.Append(GenerateFormatSpecificCheckDetailText(check, dtEffectiveDate, dtTransactionDate, accountNumber, routingNumber));

                    nPrevCheckID = check.CheckID;
                }

                // Every row appends its invoice line to the notice of its check, when validation
                // added one.
                if (_colEmails.Count > 0 && _colEmails[_colEmails.Count - 1].CheckID == check.CheckID)
                {
                    UpdateEmailMessageInformation(check);
                }

            }

            return detail.ToString();
        }

        /// <summary>
        /// Validates one check and, if it passes, returns its entry line and queues its notice. The
        /// line is a UK standard domestic payment record or a NACHA type 6 entry. A rejected check
        /// yields an empty string.
        /// </summary>
        internal string GenerateFormatSpecificCheckDetailText(EftCheckDetailRecord checkDetail, DateTime dtEffectiveDate, DateTime dtTransactionDate, string strAccountNumber, string strRoutingNumber)
        {
            var detail = new StringBuilder();

            if (CheckDetailDataIsValid(checkDetail, strRoutingNumber, strAccountNumber))
            {
                if (EFTFormat == "UK")
                {
                    var ukPayment = new UKEFTRecord
                    {
                        RecordType = "01",
                        CustomerPaymentReference = checkDetail.Name,
                        DebitSortCode = _masterRecord.TraceNumber,
                        DebitAccountNumber = _masterRecord.BankAccountNumber,
                        PaymentAmount = checkDetail.CheckAmount,
                        DatePaymentToArrive = dtEffectiveDate,
                        TargetSortCode = strRoutingNumber,
                        TargetAccountNumber = strAccountNumber,
                        BeneficiaryName = checkDetail.Name,
                        BeneficiaryReference = checkDetail.InvoiceNumber
                    };
                    detail.Append(ukPayment.GetStandardDomesticPaymentRecord());
                }
                else
                {

                    // Pads or cuts the routing number to nine digits. The first eight feed the
                    // entry hash, so "12345678" becomes "012345678" and adds 1234567.
                    var paddedRoutingNumber = PadLeft(strRoutingNumber, 9, "0");
                    _hashValue = _hashValue + ulong.Parse(paddedRoutingNumber.Substring(0, 8));   //compute EntryHashServer
                    //Detail Record
                    detail.Append("6");											//Transaction Code
                    detail.Append(checkDetail.Code);								//Receiving Bank Account Type Code (32)
                    detail.Append(paddedRoutingNumber);							//Recieving Bank Routing Number
                    detail.Append(PadRight(strAccountNumber, 17, " "));			//Recieving Bank Account Number
                    detail.Append(FormatAmount(checkDetail.CheckAmount, 10));			//Amount 															
                    detail.Append(PadRight(checkDetail.VendorID.ToString(), 15, " "));			//Identification Number (34)
                    detail.Append(PadRight(checkDetail.Name, 22, " "));			//Recipient Name
                    detail.Append("  0");										//Discretionary and AddendaRecord
                    detail.Append(_masterRecord.PaddedTraceNumber);					//DFI Identification
                    // The current entry count, which was already incremented for this check,
                    // serves as its seven-digit sequence number.
                    detail.Append(PadLeft(_DetailCount.ToString(), 7, "0"));			//Detail Number
                }

                detail.Append(Environment.NewLine);

                //Add Email
                AddFundsTransferEmailToList(checkDetail, strAccountNumber, dtTransactionDate);
            }
            return detail.ToString();
        }

        /// <summary>
        /// Starts a plain-text payment notice for a validated check and records its check ID for
        /// posting. The invoice table gets only its heading here; UpdateEmailMessageInformation
        /// appends the rows.
        /// </summary>
        internal void AddFundsTransferEmailToList(EftCheckDetailRecord checkDetail, string strAccountNumber, DateTime dtTransactionDate)
        {
            EmailMessage emailNotice = new EmailMessage();

            StringBuilder sbMessage = new StringBuilder("An electronic funds transfer has been sent from ");
            sbMessage.Append(_masterRecord.EFTCompanyName);
            sbMessage.Append(" to your account ending in ");
            // Shows at most the last three characters of the trimmed account number. "  0012345 "
            // shows "345", and a two-character number is shown whole.
            sbMessage.Append((strAccountNumber.Trim().Substring(strAccountNumber.Trim().Length - Math.Min(strAccountNumber.Trim().Length, 3)).Trim()));
            sbMessage.Append(".");
            sbMessage.Append("\r\n\r\n");
            sbMessage.Append("Vendor: ");
            sbMessage.Append(checkDetail.VendorNumber);
            sbMessage.Append(" - ");
            sbMessage.Append(checkDetail.Name);
            sbMessage.Append("\r\n");
            sbMessage.Append("Account number: ");
            // The UK notice repeats the bank account number, while the US notice shows the check
            // record's VendorAccountNumber field instead.
            sbMessage.Append(EFTFormat == "UK" ? strAccountNumber : checkDetail.VendorAccountNumber);
            sbMessage.Append("\r\n");
            sbMessage.Append("Total payment: ");
            sbMessage.Append(checkDetail.CheckAmount);
            sbMessage.Append("\r\n");
            sbMessage.Append("Date: ");
            sbMessage.Append(EFTFormat == "UK" ? dtTransactionDate.ToString("dd-MM-yyyy") : dtTransactionDate.ToString("MM-dd-yyyy"));
            sbMessage.Append("\r\n");
            sbMessage.Append((checkDetail.Description.Trim().Length > 0 ? "Note: " + checkDetail.Description + "\r\n" : ""));
            sbMessage.Append("\r\n");
            // Each heading width equals the matching column width in UpdateEmailMessageInformation
            // plus its two-space separator (32, 2+10, 2+11, 2+11, 2+11), so headings and values
            // line up on the right.
            sbMessage.Append(PadLeft("Invoice Number", 32, " "));
            sbMessage.Append(PadLeft("Due Date", 12, " "));
            sbMessage.Append(PadLeft("Amount Due", 13, " "));
            sbMessage.Append(PadLeft("Discount", 13, " "));
            sbMessage.Append(PadLeft("Amount Paid", 13, " "));
            sbMessage.Append("\r\n");

            emailNotice.CheckID = checkDetail.CheckID;
            emailNotice.ToAddress = checkDetail.EFTNotificationEmail;
            emailNotice.BccAddress = checkDetail.EFTNotificationBcc;
            emailNotice.Message = sbMessage.ToString();
            _colEmails.Add(emailNotice);
            _colCheckIDs.Add(checkDetail.CheckID);
        }

        /// <summary>
        /// Appends one right-aligned invoice row to the most recently queued notice. It assumes
        /// that notice belongs to this row's check, which GenerateCheckdetails checks before
        /// calling. PadLeft keeps only the leftmost characters of a value that is too long, so an
        /// invoice number over 32 characters loses its end.
        /// </summary>
        internal void UpdateEmailMessageInformation(EftCheckDetailRecord checkDetail)
        {
            // Add the specific payment to the email for this vendor.
            var sBuilder = new StringBuilder(_colEmails[_colEmails.Count - 1].Message);
            sBuilder.Append(PadLeft(checkDetail.InvoiceNumber, 32, " "));
            sBuilder.Append("  ");
            // UK dates use an explicit day-month-year pattern; otherwise the current culture's
            // short date is used.
            sBuilder.Append(PadLeft(EFTFormat == "UK" ? checkDetail.DueDate.ToString("dd-MM-yyyy") : checkDetail.DueDate.ToShortDateString(), 10, " "));
            sBuilder.Append("  ");
            sBuilder.Append(PadLeft(checkDetail.Total.ToString(), 11, " "));
            sBuilder.Append("  ");
            sBuilder.Append(PadLeft(checkDetail.TermDiscount.ToString(), 11, " "));
            sBuilder.Append("  ");
            sBuilder.Append(PadLeft(checkDetail.AmountPaidOnInvoice.ToString(), 11, " "));
            sBuilder.Append("\r\n");
            _colEmails[_colEmails.Count - 1].Message = sBuilder.ToString();
        }

        /// <summary>
        /// Writes zero-amount US entries for vendors awaiting a prenote, and records which vendors
        /// were included. Vendors lacking bank details are skipped and listed to the user, but they
        /// do not cancel the file.
        /// </summary>
        internal string GeneratePrenoteDetails()
        {
            if (EFTFormat == "UK" || _preNoteRecords == null || _preNoteRecords.Count == 0)
            {
                return string.Empty;
            }

            var detail = new StringBuilder();
            string routingNumber = string.Empty,
                   accountNumber = string.Empty;

            var errors = new StringBuilder();
            errors.Append(string.Empty);
            var errorCount = 0;

            foreach (EftPreNoteRecord preNote in _preNoteRecords)
            {
                (accountNumber, routingNumber) = _repository.VendorAccountAndRoutingNumbers(preNote.VendorID);

                if (PreNoteDetailDataIsValid(preNote, routingNumber, accountNumber))
                {
                    var paddedRoutingNumber = PadLeft(routingNumber, 9, "0");

                    _DetailCount += 1;

                    // Prenotes add to the entry count and hash like payments do, but never to the
                    // total.
                    _hashValue = _hashValue + ulong.Parse(paddedRoutingNumber.Substring(0, 8));
                    //Detail Record
                    detail.Append("6");											//Transaction Code
                    detail.Append(preNote.Code);								//Receiving Bank Account Type Code (32)
                    detail.Append(paddedRoutingNumber);							//Recieving Bank Routing Number (9)
                    detail.Append(PadRight(accountNumber, 17, " "));			//Recieving Bank Account Number
                    detail.Append("0000000000");									//Amount
                    detail.Append(PadRight(preNote.VendorID.ToString(), 15, " "));			//Identification Number (34)
                    detail.Append(PadRight(preNote.VendorName, 22, " "));		//Recipient Name
                    detail.Append("  0");										//Discretionary and AddendaRecord
                    detail.Append(_masterRecord.PaddedTraceNumber);					//DFI Identification
                    detail.Append(PadLeft(_DetailCount.ToString(), 7, "0"));			//Detail Number
                    detail.Append(Environment.NewLine);

                    // Only vendors actually written are collected, so skipped vendors stay
                    // pending.
                    _strPreNoteVendors.Append(preNote.VendorID + ", ");
                }
                else
                {
                    // Names at most ten rejected vendors but counts them all. "...more exist" is
                    // added only when over ten were rejected.
                    if (errorCount < 10)
                    {
                        errors.Append(preNote.VendorName + "\r\n");
                    }
                    errorCount += 1;
                }

            }

            // The message is only displayed and is not added to _errorMessages, matching the text
            // saying the file continues without these prenotes.
            if (errors.ToString().Length > 0)
            {
                var messages = new StringBuilder("One or more vendors have a pending prenote but insuffucient information to request the prenote.");
                messages.Append("\r\n");
                messages.Append("Check the account numbers, routing numbers, and notification email addresses on the following vendors:\r\n");
                messages.Append(errors.ToString());
                messages.Append(errorCount > 10 ? "...more exist" : "");
                messages.Append("\r\n\r\n");
                messages.Append("The EFT file will continue to be created without these prenotes.");
                ErrMod.DisplayInfo(messages.ToString());
            }

            return detail.ToString();
        }

        /// <summary>
        /// Adds one US entry that draws the full check total from the company's own account, so the
        /// batch balances. It depends on the check entries having set _TotalAmount first.
        /// </summary>
        internal string GenerateSelfDebitDetails()
        {
            if (!_bIncludeSelfDebit || EFTFormat == "UK")
            {
                return string.Empty;
            }

            var detail = new StringBuilder();

            var paddedRoutingNumber = PadLeft(_selfDebitRecord.BankRouterNumber, 9, "0");

            _DetailCount += 1;
            _hashValue += ulong.Parse(paddedRoutingNumber.Substring(0, 8));

            //Self Debit
            //Detail Record
            detail.Append("6");											//Transaction Code
            detail.Append(_selfDebitRecord.Code);							//Receiving Bank Account Type Code (32)
            detail.Append(paddedRoutingNumber);							//Recieving Bank Routing Number
            detail.Append(PadRight(_selfDebitRecord.BankAccountNumber, 17, " "));//Recieving Bank Account Number
            // Uses a ten-character amount field, the same width as the check entries, while the
            // footer totals use twelve.
            detail.Append(FormatAmount(_TotalAmount, 10));	//Amount												
            detail.Append(PadRight(_selfDebitRecord.EFTCompanyID, 15, " "));			//Identification Number (34)
            detail.Append(PadRight(_selfDebitRecord.EFTCompanyName, 22, " "));		//Recipient Name
            detail.Append("  0");										//Discretionary and AddendaRecord
            detail.Append(_masterRecord.PaddedTraceNumber);					//DFI Identification
            detail.Append(PadLeft(_DetailCount.ToString(), 7, "0"));			//Detail Number
            detail.Append(Environment.NewLine);

            return detail.ToString();
        }

        /// <summary>
        /// Sends the collected vendor IDs as one parenthesised list. For example, "12, 34, " loses
        /// its trailing ", " and becomes "(12, 34)". Nothing is sent when no prenote was written.
        /// The builder itself is shortened.
        /// </summary>
        private void UpdatePreNoteVendors()
        {
            //Add opening (
            //Add a ), chopping off the last ", "
            if (_strPreNoteVendors.Length > 2)
            {
                string tempString = _strPreNoteVendors.Remove(_strPreNoteVendors.Length - 2, 2).ToString();
                string newString = "(" + tempString + ")";
                _repository.UpdatePrenoteVendors(newString);
            }
        }

        /// <summary>
        /// Records this file's Batch value as the latest batch, and is called only once the user
        /// accepts the file.
        /// </summary>
        private void UpdateLastBatchNumber()
        {
            _repository.UpdateLastBatchNumber(Batch);
        }

        /// <summary>
        /// Called by the finalizer.
        /// </summary>
        private void Cleanup()
        {
            _colEmails.Clear();
            _colCheckIDs.Clear();
        }

        /// <summary>
        /// Rounds to cents, away from zero, and writes whole units and cents with no decimal point,
        /// left-padded with zeros to iLength. For example, 1234.565 with iLength 10 rounds to
        /// 1234.57, giving whole 1234 and cents 57, and the result is "0000123457". Whole parts
        /// wider than iLength-2 are cut by PadLeft.
        /// </summary>
        internal string FormatAmount(decimal curAmount, int iLength)
        {
            int iWhole;
            int iPart;

            curAmount = Math.Round(curAmount, 2, MidpointRounding.AwayFromZero);
            iWhole = (int)(curAmount > 0 ? Math.Floor(curAmount) : Math.Ceiling(curAmount));
            iPart = Convert.ToInt32(Math.Round(((curAmount - iWhole) * 100), 2));
            return PadLeft(iWhole.ToString(), iLength - 2, "0") + PadLeft(iPart.ToString(), 2, "0");
        }

        /// <summary>
        /// Prepends strPadding until the value reaches iLength, then cuts anything longer to its
        /// first iLength characters. For example, ("42", 5, "0") gives "00042", and ("123456", 4,
        /// "0") gives "1234".
        /// </summary>
        internal string PadLeft(string strValue, int iLength, string strPadding)
        {
            while (strValue.Length < iLength)
            {
                strValue = strPadding + strValue;
            }
            if (strValue.Length > iLength)
            {
                strValue = strValue.Substring(0, Math.Min(strValue.Length, iLength));
            }
            return strValue;
        }

        /// <summary>
        /// Mirror of PadLeft: appends padding to reach iLength and keeps the first iLength
        /// characters. For example, ("AB", 4, " ") gives "AB  ".
        /// </summary>
        internal string PadRight(string strValue, int iLength, string strPadding)
        {
            while (strValue.Length < iLength)
            {
                strValue = strValue + strPadding;
            }
            if (strValue.Length > iLength)
            {
                strValue = strValue.Substring(0, Math.Min(strValue.Length, iLength));
            }
            return strValue;
        }
    }

    /// <summary>
    /// A queued notice, keyed by CheckID. SendEmail uses the address fields, and the Message text
    /// grows as invoice rows are appended.
    /// </summary>
    internal class EmailMessage
    {
        public int CheckID;
        public string ToAddress = string.Empty;
        public string BccAddress = string.Empty;
        public string Message = string.Empty;
    }
}
