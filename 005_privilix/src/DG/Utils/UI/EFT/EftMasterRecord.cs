namespace DG.Utils.UI.EFT
{
    /// <summary>
    /// The paying account's bank and ACH settings (one CBAccounts row).
    /// </summary>
    public class EftMasterRecord
    {
        #region Properties
        public string BankRouterNumber { get; internal set; } = string.Empty;
        public string BankAccountNumber { get; internal set; } = string.Empty;
        public string EFTCompanyID { get; internal set; } = string.Empty;
        public string EFTCompanyName { get; internal set; } = string.Empty;
        public string EFTDestination { get; internal set; } = string.Empty;
        public string EFTDestinationName { get; internal set; } = string.Empty;
        public string EFTOrigin { get; internal set; } = string.Empty;
        public string EFTOriginName { get; internal set; } = string.Empty;
        public bool EFTIncludeSelfDebit { get; internal set; }

        /// <summary>
        /// The originating bank's routing number (the debit sort code in the UK format).
        /// </summary>
        public string TraceNumber => BankRouterNumber;

        /// <summary>
        /// The originating DFI identification: the first 8 digits of the 9-digit routing number.
        /// </summary>
        public string PaddedTraceNumber => BankRouterNumber.PadLeft(9, '0').Substring(0, 8);
        #endregion

        #region CTORs
        internal EftMasterRecord() { }

        public EftMasterRecord(DG.DB.Results rs)
        {
            this.BankRouterNumber = rs.NZFieldValueString("BankRouterNumber");
            this.BankAccountNumber = rs.NZFieldValueString("BankAccountNumber");
            this.EFTCompanyID = rs.NZFieldValueString("EFTCompanyID");
            this.EFTCompanyName = rs.NZFieldValueString("EFTCompanyName");
            this.EFTDestination = rs.NZFieldValueString("EFTDestination");
            this.EFTDestinationName = rs.NZFieldValueString("EFTDestinationName");
            this.EFTOrigin = rs.NZFieldValueString("EFTOrigin");
            this.EFTOriginName = rs.NZFieldValueString("EFTOriginName");
            this.EFTIncludeSelfDebit = rs.FieldValueBool("EFTIncludeSelfDebit");
        }
        #endregion
    }
}
