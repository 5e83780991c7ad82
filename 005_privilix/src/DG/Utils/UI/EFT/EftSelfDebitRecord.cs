/*
 * Holds the bank and company details of one self-debit entry as read-only strings, filled either
 * from the current Results row or from explicit values.
 */
namespace DG.Utils.UI.EFT
{
	public class EftSelfDebitRecord
	{
		#region Properties
		public string Code { get; }
		public string BankRouterNumber { get; }
		public string BankAccountNumber { get; }
		public string EFTCompanyID { get; }
		public string EFTCompanyName { get; }
		#endregion

		#region CTORs
		/// <summary>
		/// Leaves every property null.
		/// </summary>
		public EftSelfDebitRecord() { }

		/// <summary>
		/// Reads the columns by the aliases SelfDebitInformation selects, where Code is the chosen
		/// account-type column.
		/// </summary>
		public EftSelfDebitRecord(DG.DB.Results rs)
		{
			this.Code = rs.NZFieldValueString("Code");
			this.BankRouterNumber = rs.NZFieldValueString("BankRouterNumber");
			this.BankAccountNumber = rs.NZFieldValueString("BankAccountNumber");
			this.EFTCompanyID = rs.NZFieldValueString("EFTCompanyID");
			this.EFTCompanyName = rs.NZFieldValueString("EFTCompanyName");
		}

		internal EftSelfDebitRecord(string code, string bankRouterNumber, string bankAccountNumber, string eFTCompanyID, string eFTCompanyName)
		{
			this.Code = code;
			this.BankRouterNumber = bankRouterNumber;
			this.BankAccountNumber = bankAccountNumber;
			this.EFTCompanyID = eFTCompanyID;
			this.EFTCompanyName = eFTCompanyName;
		}
		#endregion
	}
}
