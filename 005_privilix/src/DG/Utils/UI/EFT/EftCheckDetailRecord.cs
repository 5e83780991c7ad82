/*
 * Holds one row of an EFT check detail query in properties that only this assembly can set. The
 * constructor taking DG.DB.Results copies each column by name. The internal parameterless
 * constructor leaves the defaults: empty strings for text and zero for numbers.
 */
using System;

namespace DG.Utils.UI.EFT
{
    /// <summary>
    /// One row of an EFT check: the check, its vendor and one paid voucher. The voucher fields
    /// come through left joins, so they may be empty.
    /// </summary>
    public class EftCheckDetailRecord
    {
        #region Properties
        public int CheckID { get; internal set; }
        public string Description { get; internal set; } = string.Empty;
        public string Name { get; internal set; } = string.Empty;
        public decimal CheckAmount { get; internal set; }
        public string VendorAccountNumber { get; internal set; } = string.Empty;
        public string VendorNumber { get; internal set; } = string.Empty;
        public int VendorID { get; internal set; }
        public string EFTNotificationEmail { get; internal set; } = string.Empty;
        public string EFTNotificationBcc { get; internal set; } = string.Empty;
        public string Code { get; internal set; } = string.Empty;
        public string InvoiceNumber { get; internal set; } = string.Empty;
        public DateTime DueDate { get; internal set; }
        public decimal Total { get; internal set; }
        public decimal TermDiscount { get; internal set; }
        public decimal AmountPaidOnInvoice { get; internal set; }
        #endregion

        #region CTORs
        /// <summary>
        /// Leaves DueDate at DateTime.MinValue, the same value a row with a null due date produces.
        /// </summary>
        internal EftCheckDetailRecord() { }

        /// <summary>
        /// Columns are looked up by name, so the query's column aliases must match these names.
        /// CheckID, CheckAmount and VendorID go through the plain getters, while the text and
        /// voucher amounts use the NZ ones.
        /// </summary>
        public EftCheckDetailRecord(DG.DB.Results rs)
        {
            this.CheckID = rs.FieldValueInt("CheckID");
            this.Description = rs.NZFieldValueString("Description");
            this.Name = rs.NZFieldValueString("Name");
            this.CheckAmount = rs.FieldValueDecimal("CheckAmount");
            this.VendorAccountNumber = rs.NZFieldValueString("VendorAccountNumber");
            this.VendorNumber = rs.NZFieldValueString("VendorNumber");
            this.VendorID = rs.FieldValueInt("VendorID");
            this.EFTNotificationEmail = rs.NZFieldValueString("EFTNotificationEmail");
            this.EFTNotificationBcc = rs.NZFieldValueString("EFTNotificationBcc");
            this.Code = rs.NZFieldValueString("Code");
            this.InvoiceNumber = rs.NZFieldValueString("InvoiceNumber");
            // Only DueDate is tested for null first; when it is null, the property keeps
            // default(DateTime).
            if (!rs.FieldValueIsNull("DueDate"))
                this.DueDate = rs.FieldValueDateTime("DueDate");
            this.Total = rs.NZFieldValueDecimal("Total");
            this.TermDiscount = rs.NZFieldValueDecimal("TermDiscount");
            this.AmountPaidOnInvoice = rs.NZFieldValueDecimal("AmountPaidOnInvoice");
        }
        #endregion
    }
}
