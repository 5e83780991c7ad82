/*
 * Reads and writes EFT data through the shared Connection helper: the export format setting, the
 * batch sequence, bank account header and self-debit rows, check payment rows and pending
 * prenotes. Query methods build SQL text, open Results with GetResults, map rows to record objects
 * and close the set. Update methods run a single statement with Execute. LastBatchFileID derives
 * its sequence from the value that UpdateLastBatchNumber stores.
 */
using DG.DB;
using DG.DB.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using WinUtils.eft;

namespace DG.Utils.UI.EFT
{
    public class EftRepository : IEftRepository
    {
		#region Public Methods

		/// <summary>
		/// Falls back to "US" when the stored EFTFormat value is blank or when any step throws, so
		/// the result is never empty.
		/// </summary>
		public string DesiredFormatTypeText()
		{
			string result = "US";
			try
			{
				Command command = new Command();
				command.SetProcedure("Co_GetRegValue", 5);
				command.AddID("@vi_ParentID", 0);
				command.AddString("@vs_SubKey", "Config\\A/P", 255);
				command.AddString("@vs_Name", "EFTFormat", 50);
				command.AddString("@rs_Type", "", 2, Command.ParameterDirection.OUTPUT);
				command.AddString("@rs_Value", "", 255, Command.ParameterDirection.OUTPUT);
				Connection.ExecuteCommand(command);
				result = command.NZParameterString("@rs_Value");
				if (string.IsNullOrWhiteSpace(result))
					result = "US";
			}
			catch (Exception)
			{
				//catch everything - no need to broadcast to a user.
			}
			return result;
		}

		/// <summary>
		/// Returns "0" unless the stored batch number is 10 characters long and its characters 0–3,
		/// 4–5 and 6–7 give today's year, month and day. In that case the last character is
		/// advanced.
		/// </summary>
		public string LastBatchFileID()
		{
			string sequence = "0";
			string lastBatchNumber = LastBatchNumberUsed();
			DateTime lastDate;
			if (string.IsNullOrWhiteSpace(lastBatchNumber) || (lastBatchNumber.Length != 10))
			{
				lastDate = DateTime.FromOADate(0);
				lastBatchNumber = "0";
			}
			else
			{
				// A non-date in those positions makes DateTime.Parse throw.
				lastDate = DateTime.Parse(lastBatchNumber.Substring(4, 2) + "-" + lastBatchNumber.Substring(6, 2) + "-" + lastBatchNumber.Substring(0, 4), CultureInfo.InvariantCulture);
			}
			// lastDate is midnight and TimeSpan.Days truncates toward zero, so today's date gives
			// a span between -1 and 0 days, which yields 0.
			int dayDifference = (lastDate.Subtract(DateTime.Now)).Days;
			if (dayDifference==0)
			{
				string lastSequence = lastBatchNumber.Substring(lastBatchNumber.Length - 1, 1);
				// "9" becomes "A" and "Z" becomes null. Any other character becomes the next
				// character code, for example "3" to "4" or "C" to "D".
				switch (lastSequence)
				{
					case "9":
						sequence = "A";
						break;
					case "Z":
						sequence = null;
						break;
					default:
						sequence = ((char)(lastSequence[0] + 1)).ToString();
						break;
				}
			}

			return sequence;
		}

		/// <summary>
		/// Returns null when GetResults reports no results.
		/// </summary>
		public EftMasterRecord HeaderInformation(int accountID)
		{
			EftMasterRecord record = null;
			string sql = string.Empty;
			Results rs = null;
			sql = "\r\n" +
				"SELECT BankRouterNumber, BankAccountNumber, EFTCompanyID, EFTCompanyName, EFTDestination, EFTDestinationName, EFTOrigin, EFTOriginName, EFTIncludeSelfDebit\r\n" +
				"FROM   CBAccounts\r\n" +
				"WHERE  AccountID = " + accountID.ToString();
			if (Connection.GetResults(sql, out rs))
			{
				record = new EftMasterRecord(rs);
			}
			Connection.CloseResults(rs);
			return record;
		}

		/// <summary>
		/// The LEFT JOINs give one record per detail line, so a check paying three vouchers yields
		/// three records. A check with no detail lines yields one record with null voucher fields.
		/// </summary>
		public List<EftCheckDetailRecord> CheckDetailInformation(string orderByCode)
		{
			List<EftCheckDetailRecord> cdRecords = new List<EftCheckDetailRecord>();
			string sql = string.Empty;
			Results rs = null;
			sql = "\r\n" +
				"SELECT c.CheckID,\r\n" +
				"       c.Description,\r\n" +
				"       c.Name,\r\n" +
				"       CheckAmount = c.Amount,\r\n" +
				"       v.VendorAccountNumber,\r\n" +
				"       v.VendorNumber,\r\n" +
				"       v.VendorID,\r\n" +
				"       v.EFTNotificationEmail,\r\n" +
				"       v.EFTNotificationBcc,\r\n" +
				"       v.EFTBNAccountNumber,\r\n" +
				"       v.EFTBNRoutingNumber,\r\n" +
				"       Code = t.EFTCreditCode,\r\n" +
				"       vo.InvoiceNumber,\r\n" +
				"       vo.VoucherNumber,\r\n" +
				"       DueDate = vo.Date,\r\n" +
				"       vo.Total,\r\n" +
				"       cd.TermDiscount,\r\n" +
				"       AmountPaidOnInvoice = cd.Amount\r\n" +
				"FROM       APChecks       c\r\n" +
				"INNER JOIN APVendors      v  ON c.VendorID = v.VendorID\r\n" +
				"LEFT JOIN  APCheckDetails cd ON c.CheckID = cd.CheckID\r\n" +
				"LEFT JOIN  APVouchers     vo ON cd.VoucherID = vo.VoucherID\r\n" +
				"LEFT JOIN  CBAccountTypes t  ON v.EFTAccountTypeID = t.AccountTypeID\r\n" +
				"WHERE  c.EFT = 1\r\n" +
				"ORDER BY " + OrderByClauseFrom(orderByCode);
			if (Connection.GetResults(sql, out rs))
			{
				while (rs.HasMoreRecords())
				{
					EftCheckDetailRecord record = new EftCheckDetailRecord(rs);
					cdRecords.Add(record);
					rs.MoveNext();
				}
			}
			Connection.CloseResults(rs);
			return cdRecords;
		}

		/// <summary>
		/// Each number is read as hex from its own binary column and passed through
		/// CoProcess.DeProcess.
		/// </summary>
		public (string accountNumber, string routingNumber) VendorAccountAndRoutingNumbers(int vendorID)
		{
			string accountNumber = string.Empty;
			string routingNumber = string.Empty;
			CoProcess cp = new CoProcess();
			accountNumber = cp.DeProcess(Connection.LoadBinaryToHex("SELECT EFTBNAccountNumber FROM APVendors WHERE VendorID = " + vendorID.ToString()));
			routingNumber = cp.DeProcess(Connection.LoadBinaryToHex("SELECT EFTBNRoutingNumber FROM APVendors WHERE VendorID = " + vendorID.ToString()));
			return (accountNumber, routingNumber);
		}

		public List<EftPreNoteRecord> PreNoteInformation()
		{
			List<EftPreNoteRecord> prRecords = new List<EftPreNoteRecord>();
			string sql = string.Empty;
			Results rs;
			sql = "SELECT v.VendorID, v.VendorName, v.EFTBNAccountNumber, v.EFTBNRoutingNumber, t.EFTCreditPrenoteCode " +
					"FROM APVendors v LEFT JOIN CBAccountTypes t on v.EFTAccountTypeID = t.AccountTypeID " +
					"WHERE EFTEnabled = 1 AND PendingPrenote = 1 ";
			if (Connection.GetResults(sql, out rs))
			{
				while (rs.HasMoreRecords())
				{
					EftPreNoteRecord record = new EftPreNoteRecord(rs);
					prRecords.Add(record);
					rs.MoveNext();
				}
				Connection.CloseResults(rs);
			}
			return prRecords;
		}

		public EftSelfDebitRecord SelfDebitInformation(string selfDebitColumn, int accountID)
		{
			EftSelfDebitRecord sdRecord = null;
			string sql = string.Empty;
			Results rs = null;
			// Doubling ] keeps selfDebitColumn inside one bracketed identifier, for example a]b
			// becomes [a]]b]. Whichever column is read comes back as Code.
			sql = "SELECT Code = t.[" + (selfDebitColumn ?? string.Empty).Replace("]", "]]") + "], a.BankRouterNumber, a.BankAccountNumber, a.EFTCompanyID, a.EFTCompanyName " +
					"FROM CBAccounts a INNER JOIN CBAccountTypes t ON a.AccountTypeID = t.AccountTypeID " +
					"WHERE a.AccountID = " + accountID.ToString();
			if (Connection.GetResults(sql, out rs))
			{
				sdRecord = new EftSelfDebitRecord(rs);
			}
			Connection.CloseResults(rs);
			return sdRecord;
		}

		/// <summary>
		/// vendorList is appended right after IN, so it must already be in parentheses, such as
		/// (12, 34). Everything except digits, commas, parentheses and whitespace is removed first.
		/// </summary>
		public void UpdatePrenoteVendors(string vendorList)
		{
			string safeVendorList = Regex.Replace(vendorList ?? string.Empty, "[^0-9,()\\s]", string.Empty);
			// ActivePrenoteDate becomes today plus PrenoteWaitDays. The round trip through VARCHAR
			// style 101 drops the time of day.
			Connection.Execute("\r\n" +
					"UPDATE APVendors\r\n" +
					"SET    PendingPrenote = 0,\r\n" +
					"       ActivePrenoteDate = CONVERT(DATETIME, CONVERT(VARCHAR, DateAdd(dd, ( SELECT Convert(INTEGER, Value) FROM CoRegValues WHERE [Name] = 'PrenoteWaitDays' ), GetDate()), 101))\r\n" +
					"WHERE  VendorID IN " + safeVendorList);
		}

		public void UpdateLastBatchNumber(string batchNumber)
		{
			Connection.Execute("UPDATE CoRegValues SET Value = " + Basic.SQLQuotedString(batchNumber) + " WHERE Name = 'EFTLastBatchNumber'");
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns an empty string when no row is found.
		/// </summary>
		private string LastBatchNumberUsed()
		{
			string batchNumber = string.Empty;
			string sql = string.Empty;
			Results rs;
			sql = "SELECT Value [LastBatch] From CoRegValues WHERE Name = 'EFTLastBatchNumber'";
			if (Connection.GetResults(sql, out rs))
			{
				batchNumber = rs.FieldValueString("LastBatch");
			}
			Connection.CloseResults(rs);
			return batchNumber;
		}

		/// <summary>
		/// "0" sorts by vendor name and "1" by vendor number, each then by check ID. Any other
		/// value, null included, sorts by check ID alone.
		/// </summary>
		private string OrderByClauseFrom(string sortByCode)
		{
			string retVal = string.Empty;
			switch (sortByCode)
			{
				case "0":
					retVal = "v.VendorName, c.CheckID";
					break;
				case "1":
					retVal = "v.VendorNumber, c.CheckID";
					break;
				default:
					retVal = "c.CheckID";
					break;
			}
			return retVal;
		}

		#endregion
	}

}
