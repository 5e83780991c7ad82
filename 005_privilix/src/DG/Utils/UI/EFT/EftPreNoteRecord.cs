/*
 * Carries one vendor row out of a DG.DB.Results as VendorID, VendorName and Code, which only this
 * assembly can set. The public constructor copies the current row, while the internal one leaves 0
 * and empty strings.
 */
namespace DG.Utils.UI.EFT
{
    /// <summary>
    /// A vendor waiting for its zero-amount prenote entry.
    /// </summary>
    public class EftPreNoteRecord
    {
        #region Properties
        public int VendorID { get; internal set; }
        public string VendorName { get; internal set; } = string.Empty;
        public string Code { get; internal set; } = string.Empty;
        #endregion

        #region CTORs
        internal EftPreNoteRecord() { }

        public EftPreNoteRecord(DG.DB.Results rs)
        {
            this.VendorID = rs.FieldValueInt("VendorID");
            this.VendorName = rs.NZFieldValueString("VendorName");
            // Code is filled from the EFTCreditPrenoteCode column.
            this.Code = rs.NZFieldValueString("EFTCreditPrenoteCode");
        }
        #endregion
    }
}
