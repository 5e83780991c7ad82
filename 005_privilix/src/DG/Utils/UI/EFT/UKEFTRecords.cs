/*
 * Builds one comma-separated payment line: a header section of empty fields, a comma, then a
 * template section in which each value is written at a fixed field index. Properties hold the
 * payment data and clean text or digits as they are set. GetStandardDomesticPaymentRecord places
 * each value through SetValue, which pads or overwrites fields by counting separators. Because
 * fields are overwritten in place, building the line again after changing a property gives the new
 * line instead of appending to the old one.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DG.Utils.UI.EFT
{
    class UKEFTRecord
    {
        decimal paymentAmount;
        char separator = ',';
        string sectionSeparator = ",";
        /// <summary>
        /// These are counts of separators, not fields: 2 gives three header fields and 81 gives 82
        /// template fields.
        /// </summary>
        int requiredHeaderColumns = 2;
        int requiredTemplateColumns = 81;

        string header = "";
        string template = "";

        /// <summary>
        /// Text keeps only upper-case letters, digits, space, hyphen, dot, slash and ampersand, so
        /// a comma inside a value can never shift the field count.
        /// </summary>
        Regex invalidCharacters = new Regex("[^A-Z0-9 \\-./&]");
        Regex invalidNumbers = new Regex("[^0-9]");

        public UKEFTRecord()
        {
        }

        public string GetStandardDomesticPaymentRecord()
        {
            // On an empty header this appends ",,". On later calls the header already has two
            // commas and stays unchanged.
            SetHeader(requiredHeaderColumns, "");
            SetTemplate(0, RecordType);
            SetTemplate(5, CustomerPaymentReference);
            SetTemplate(9, DebitAccount);
            SetTemplate(12, PaymentCurrency);
            // The amount always uses a dot and two decimals, for example 1234.5 becomes "1234.50",
            // and the dot survives cleaning.
            SetTemplate(13, PaymentAmount.ToString("0.00", CultureInfo.InvariantCulture));
            SetTemplate(15, DatePaymentToArrive.ToString("ddMMyyyy"));
            SetTemplate(21, AccountWithBankIdentifier);
            SetTemplate(27, BeneficiaryAccountNumber);
            SetTemplate(29, BeneficiaryName);
            SetTemplate(33, BeneficiaryReference);
            SetTemplate(requiredTemplateColumns, ""); //Makes sure the expected number of commas are found
            return header + sectionSeparator + template;
        }

        #region Overrides

        public override string ToString()
        {
            return GetStandardDomesticPaymentRecord();
        }

        #endregion

        #region Setting Strings

        void SetHeader(int position, string value)
        {
            SetValue(ref header, position, value);
        }

        void SetTemplate(int position, string value)
        {
            SetValue(ref template, position, value);
        }

        /// <summary>
        /// Writes value as field number position, where fields are numbered from 0 by the
        /// separators before them. A null value leaves the target untouched.
        /// </summary>
        void SetValue(ref string target, int position, string value)
        {
            if (value == null) return;
            string cleaned = CleanString(value);
            var count = target.Count(c => c == separator);
            // When there are too few fields, enough separators are appended to reach the field and
            // then the value follows, for example "01" with position 5 becomes "01,,,,,REF".
            if (count < position)
            {
                int cnt = position - count;
                target += new string(separator, cnt);
                target += cleaned;
            }
            else if (position == 0)
            {
                // Replaces field 0 up to the first separator. If there is no separator, or the
                // string starts with one, the value is placed in front.
                var idx = target.IndexOf(separator);
                if (idx <= 0)
                    // no separator found or first character, insert at the beginning
                    target = cleaned + target;
                else
                    target = cleaned + target.Substring(idx);
            }
            else
            {
                // start is the separator before the field and end is the one after it, so only the
                // text between them is replaced.
                var start = GetNthIndex(target, separator, position - 1);
                var end = target.IndexOf(separator, start + 1);
                if (end < 0)
                    // reached end of the string
                    target = target.Substring(0, start + 1) + cleaned;
                else
                    target = target.Substring(0, start + 1) + cleaned + target.Substring(end);
            }
        }

        /// <summary>
        /// Returns the index of the (n+1)-th occurrence of c, counting n from 0, or -1 if there are
        /// fewer.
        /// </summary>
        int GetNthIndex(string s, char c, int n)
        {
            int count = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == c)
                {
                    if (count == n)
                        return i;

                    count++;
                }
            }
            return -1;
        }

        #endregion

        #region Cleansing Strings

        string CleanString(string s)
        {
            return this.invalidCharacters.Replace((s ?? "").Trim().ToUpper(), "");
        }

        string CleanNumber(string s)
        {
            return this.invalidNumbers.Replace(s ?? "", "");
        }

        #endregion

        #region Public Members

        /// <summary>
        /// RecordType, PaymentCurrency and BeneficiaryReference are stored as given and cleaned
        /// only when the line is built. The line uses the standard domestic layout whatever
        /// RecordType holds.
        /// </summary>
        public string RecordType
        {
            get { return recordType; }
            set { recordType = value; }
        }
        string recordType = UKEFTRecordTypes.StandardDomesticPayment;

        public string CustomerPaymentReference
        {
            get { return customerPaymentReference; }
            set { customerPaymentReference = CleanString(value); }
        }
        string customerPaymentReference = "";


        public string DebitSortCode
        {
            get { return debitSortCode; }
            set { debitSortCode = CleanNumber(value); }
        }
        string debitSortCode = "";


        public string DebitAccountNumber
        {
            get { return debitAccountNumber; }
            set { debitAccountNumber = CleanNumber(value); }
        }
        string debitAccountNumber = "";

        /// <summary>
        /// The sort code is fixed at 6 digits and the account number at 8, either padded with
        /// leading zeros or cut after the leading digits. For example "12-34-56" and "1234567" give
        /// "12345601234567".
        /// </summary>
        string DebitAccount
        {
            get
            {
                return (DebitSortCode.Length > 6 ? DebitSortCode.Substring(0, 6) : DebitSortCode.PadLeft(6, '0')) +
                (DebitAccountNumber.Length > 8 ? DebitAccountNumber.Substring(0, 8) : DebitAccountNumber.PadLeft(8, '0'));
            }
        }

        public string PaymentCurrency
        {
            get { return paymentCurrency; }
            set { paymentCurrency = value; }
        }
        string paymentCurrency = UKEFTCurrencyTypes.GBP;

        public decimal PaymentAmount
        {
            get { return paymentAmount; }
            set { paymentAmount = value; }
        }


        public DateTime DatePaymentToArrive
        {
            get { return datePaymentToArrive; }
            set { datePaymentToArrive = value; }
        }
        /// <summary>
        /// Defaults to the moment the record is created. Only the date is written, as ddMMyyyy.
        /// </summary>
        DateTime datePaymentToArrive = DateTime.Now;


        public string TargetSortCode
        {
            get { return targetSortCode; }
            set { targetSortCode = CleanNumber(value); }
        }
        string targetSortCode = "";

        string AccountWithBankIdentifier
        {
            get
            {
                // Same 6-digit rule as DebitAccount: up to 6 digits are left-padded with zeros,
                // and longer values are cut to the first 6.
                return TargetSortCode.Length < 7 ? TargetSortCode.PadLeft(6, '0') : TargetSortCode.Substring(0, 6);
            }
        }

        public string TargetAccountNumber
        {
            get { return targetAccountNumber; }
            set { targetAccountNumber = CleanNumber(value); }
        }
        string targetAccountNumber = "";

        string BeneficiaryAccountNumber
        {
            get
            {
                // Up to 8 digits are left-padded with zeros, and longer values are cut to the
                // first 8.
                return TargetAccountNumber.Length < 9 ? TargetAccountNumber.PadLeft(8, '0') : TargetAccountNumber.Substring(0, 8);
            }
        }

        public string BeneficiaryName
        {
            get { return beneficiaryName; }
            set { beneficiaryName = CleanString(value); }
        }
        string beneficiaryName = "";


        public string BeneficiaryReference
        {
            get { return beneficiaryReference; }
            set { beneficiaryReference = value; }
        }
        string beneficiaryReference = "";


        #endregion

    }

    /// <summary>
    /// Two-digit record type codes written into field 0 through RecordType.
    /// </summary>
    class UKEFTRecordTypes
    {
        public const string StandardDomesticPayment = "01";
        public const string UrgentDomesticPayment = "02";
        public const string InterAccountTransfer = "03";
        public const string InternationalPayment = "04";
        public const string BulkListDebit = "06";
        public const string BulkListCredit = "07";
    }

    class UKEFTCurrencyTypes
    {
        public const string GBP = "GBP";
    }

}
