using System.Collections.Generic;

namespace DG.Utils.UI.EFT
{
    /// <summary>
    /// What EFTCreator reads from and writes to the company database. EftRepository is the
    /// database one; a caller may pass its own to EFTCreator.
    /// </summary>
    public interface IEftRepository
    {
        string DesiredFormatTypeText();
        string LastBatchFileID();
        EftMasterRecord HeaderInformation(int accountID);
        List<EftCheckDetailRecord> CheckDetailInformation(string orderByCode);
        (string accountNumber, string routingNumber) VendorAccountAndRoutingNumbers(int vendorID);
        List<EftPreNoteRecord> PreNoteInformation();
        EftSelfDebitRecord SelfDebitInformation(string selfDebitColumn, int accountID);
        void UpdatePrenoteVendors(string vendorList);
        void UpdateLastBatchNumber(string batchNumber);
    }
}
