/*
 * Loads GL transaction sub-details into the analytics database for one cutoff window, then brings
 * several derived attributes up to date. CreateGLTransactionSubDetailTempTables builds eleven
 * keyed work tables in the database of the shared _Connection: ten hold IDs of source rows created
 * inside the window, and one flags fulfillments whose billed and ordered quantities differ.
 * PopulateGLTransactionSubDetails runs a fixed chain of per-module population steps, then issues
 * four UPDATE statements against tables under AnalyticsReference.
 * DropGLTransactionSubDetailTempTables removes the work tables unless the keep flags say
 * otherwise. It runs before the tables are built and again in the populate method's finally block,
 * so the tables last only until that method ends.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
	public partial class AnalyticsDataProcess
	{
		/// <summary>
		/// Runs each module step in the order written, then four attribute updates, all with
		/// _regularTimeoutInSeconds. A failure in any step stops the later ones. The first two
		/// updates touch gldSubDetails, the third ardReceiptDetails and the fourth cbdCashRegister.
		/// </summary>
		private void PopulateGLTransactionSubDetails(DG.Utils.IProgressIndicator progress, string oldestFormattedCutoff, string latestFormattedCutoff)
		{
			// The progress indicator is optional; when it is null, no stage is started and the
			// work still runs.
			if (progress != null)
				progress.InitStage(0, String.Concat("Populate GL transaction sub-details [", oldestFormattedCutoff, " to ", latestFormattedCutoff, "]"));

			// The process log gets the window on every call, whether or not a progress indicator
			// was passed.
			RecordProcessStep(String.Concat("Populate GL transaction sub-details from ", oldestFormattedCutoff, " to ", latestFormattedCutoff));

			try
			{
				// The order below is the order the steps hit the database. Only the Direct, AP
				// voucher and PO voucher steps and GetContractAccrualDetails receive the cutoff
				// strings.
				PopulateGLSubDetails_SO_PostFulfillment();

				PopulateGLSubDetails_ServiceCalls();

				PopulateGLSubDetails_AR_PostInvoice();

				PopulateGLSubDetails_Direct(oldestFormattedCutoff, latestFormattedCutoff);

				PopulateGLSubDetails_IC_PostJournal();

				PopulateGLSubDetails_AP_PostVoucher(oldestFormattedCutoff, latestFormattedCutoff);

				PopulateGLSubDetails_CB_PostJournal();

				PopulateGLSubDetails_PO_PostReceipt();

				PopulateGLSubDetails_PO_PostVoucher(oldestFormattedCutoff, latestFormattedCutoff);

				PopulateGLSubDetails_AR_PostReceipt();

				PopulateGLSubDetails_AP_PostPayment();

				PopulateGLSubDetails_ContractBaseBilling();
				// This is the only step that is handed the progress indicator.
				GetContractAccrualDetails(progress, oldestFormattedCutoff, latestFormattedCutoff);

				PopulateGLSubDetails_IC_PostTransfer();
				PopulateGLSubDetails_IC_PostMfgHelper();
				PopulateGLSubDetails_GL_PostAssetJournal();

				PopulateGLSubDetails_PR_PostPayments();

				RecordInformationalText("Update GL SubDetail Attributes");

				string commandText;
				SqlCommand command;

				// Sets IsTypeIS to 1 for sub-detail rows whose account type has a non-empty
				// TypeIS. A NULL TypeIS gives LEN NULL, which fails the test, so those rows are
				// left alone. The statement only ever writes 1 and never resets a row to 0.
				commandText =
					@"UPDATE d
					SET    IsTypeIS = 1
					FROM   " + this.AnalyticsReference + @".dbo.gldSubDetails d
					JOIN   GLAccounts           a  ON a.AccountID = d.AccountID
					JOIN   GLAccountTypes       at ON at.AccountTypeID = a.AccountTypeID
					WHERE  LEN(at.TypeIS) > 0";

				command = new SqlCommand(commandText, _Connection);

				ExecuteNonQuery(command, _regularTimeoutInSeconds);

				// Copies ModelID into ParentModelID where the parent is missing. For example,
				// ParentModelID NULL with ModelID 42 becomes 42. Rows with both values NULL stay
				// unchanged.
				commandText =
					@"UPDATE d
					SET    ParentModelID = ModelID
					FROM   " + this.AnalyticsReference + @".dbo.gldSubDetails d
					WHERE  ParentModelID IS NULL
					AND    ModelID IS NOT NULL";

				command = new SqlCommand(commandText, _Connection);

				ExecuteNonQuery(command, _regularTimeoutInSeconds);

				// Refreshes the analytics receipt-detail copy from POReceiptDetails, matched on
				// ReceiptID and DetailID. The derived table finds the highest timestamp for each
				// vendor and item, and the second outer join fetches the row carrying it. If a
				// vendor and item have no mfg row, mfg.MfgNumber is NULL. Because the inner joins
				// to POReceipts and POOrders are required, a detail without both parents is
				// skipped.
				commandText =
					@"---- Update Recept Detail Attributes
					UPDATE d
					SET    d.Quantity = rd.Quantity,
					       d.Amount = rd.Amount,
					       d.Ordered = rd.Ordered,
					       d.BackOrdered = rd.BackOrdered,
					       d.Canceled = rd.Canceled,
					       d.Vouchered = rd.Vouchered,
					       d.UnVouchered = rd.UnVouchered,
					       d.LastUpdate = rd.LastUpdate,
					       d.IsReturn = rd.IsReturn,
					       d.IsRTVReturn = rd.IsRTVReturn,
					       d.QuantityReversed = rd.QuantityReversed,
					       d.MfgNumber = mfg.MfgNumber
					FROM            " + this.AnalyticsReference + @".dbo.ardReceiptDetails d
					JOIN            POReceiptDetails       rd ON d.ReceiptID=rd.ReceiptID
					                                         AND d.DetailID=rd.DetailID
					JOIN            POReceipts             r   ON rd.ReceiptID = r.ReceiptID
					JOIN            POOrders               o   ON rd.POID = o.POID
					LEFT OUTER JOIN ( SELECT VendorID, ItemID, MAX(timestamp) AS MaxTimeStamp
					                  FROM   ICItemVendorMfgNumbers
					                  GROUP BY VendorID, ItemID
					                )                      t   ON t.VendorID = o.VendorID AND t.ItemID = rd.ItemID
					LEFT OUTER JOIN ICItemVendorMfgNumbers mfg ON mfg.VendorID = t.VendorID AND mfg.ItemID = t.ItemID AND mfg.timestamp = t.MaxTimeStamp
					WHERE (   d.Quantity <> rd.Quantity
					       OR d.Amount <> rd.Amount
					       OR d.Ordered <> rd.Ordered
					       OR d.BackOrdered <> rd.BackOrdered
					       OR d.Canceled <> rd.Canceled
					       OR d.Vouchered <> rd.Vouchered
					       OR d.UnVouchered <> rd.UnVouchered
					       OR d.LastUpdate <> rd.LastUpdate
					       OR d.IsReturn <> rd.IsReturn
					       OR d.IsRTVReturn <> rd.IsRTVReturn
					       OR d.QuantityReversed <> rd.QuantityReversed
					       OR d.MfgNumber <> mfg.MfgNumber )";

				// The WHERE list limits the write to rows where some field differs. A comparison
				// with NULL on either side is never true, so a NULL-only difference alone does not
				// cause an update.
				command = new SqlCommand(commandText, _Connection);

				ExecuteNonQuery(command, _regularTimeoutInSeconds);

				// The log text is written before the cash register update runs.
				RecordInformationalText("Update Cash Rgister Attributes");

				// Copies the Cleared flag from CBRegister, matched on both RegisterID and GLID,
				// and writes only the rows where it differs. String.Concat with a single argument
				// returns that string unchanged.
				commandText = String.Concat
				(
					@"UPDATE d
					SET    d.Cleared = e.Cleared
					FROM   " + this.AnalyticsReference + @".dbo.cbdCashRegister d
					JOIN   CBRegister e ON d.RegisterID=e.RegisterID AND d.GLID=e.GLID
					WHERE  ( d.Cleared <> e.Cleared )"
				);

				command = new SqlCommand(commandText, _Connection);

				ExecuteNonQuery(command, _regularTimeoutInSeconds);
			}
			catch (Exception error)
			{
				// Wraps any failure with a prefixed message and keeps the original as
				// InnerException, so the SQL error and its stack stay reachable.
				throw new System.ApplicationException(String.Concat("Populate GL transaction sub-details: ", error.Message), error);
			}
			finally
			{
				// Runs on success and on failure. The drop method checks the keep flags itself, so
				// after a SQL exception the tables may remain for inspection. An exception thrown
				// here would replace the one being propagated.
				DropGLTransactionSubDetailTempTables();
			}
		}

		/// <summary>
		/// Both cutoff strings are spliced straight into the SQL after the comparison operators, so
		/// they must already be valid SQL expressions such as quoted date literals. Each window is
		/// half-open: CreateDate must be greater than the oldest cutoff and at most the latest. A
		/// row created exactly at a shared boundary therefore falls into only one of two adjacent
		/// windows.
		/// </summary>
		private void CreateGLTransactionSubDetailTempTables(string oldestFormattedCutoff, string latestFormattedCutoff)
		{
			string commandText;
			SqlCommand command = null;

			// Removes any work tables left from an earlier run before they are created again. It
			// follows the same keep flags as the final cleanup.
			DropGLTransactionSubDetailTempTables();

			commandText =
				@"CREATE TABLE dbo.AI_SplitGLEntries(
				    FulfillID INT,
				    InvoiceOnly INT,
				    CONSTRAINT PK_AI_SplitGLEntries PRIMARY KEY(FulfillID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			// Adds one row per fulfillment that has at least one detail where BillQuantity differs
			// from Quantity. InvoiceOnly is 1 if any of those details has both Quantity and
			// ShipQuantity at 0. For example, fulfillment 10 with details (Bill 5, Qty 5) and
			// (Bill 2, Qty 0, Ship 0) gives the row (10, 1). GROUP BY keeps FulfillID unique, as
			// the primary key requires.
			commandText =
				@"INSERT INTO AI_SplitGLEntries
				SELECT FulfillID, MAX(CASE WHEN Quantity = 0 AND ShipQuantity = 0 THEN 1 ELSE 0 END) 
				FROM   SOFulfillDetails
				WHERE  BillQuantity <> Quantity
				GROUP BY FulfillID";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_ICJournalIDs (
				    JournalID INT,
				    CONSTRAINT PK_AI_ICJournalIDs PRIMARY KEY(JournalID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			// The same half-open window filter is used for every ID table below. Each ID table has
			// a primary key, so each holds only unique IDs.
			commandText = String.Concat
			(
				@"INSERT INTO AI_ICJournalIDs
				SELECT JournalID
				FROM   ICJournal
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_CBJournalIDs (
				    JournalID INT,
				    CONSTRAINT PK_AI_CBJournalIDs PRIMARY KEY(JournalID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_CBJournalIDs
				SELECT JournalID
				FROM   CBJournal
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_POReceiptIDs (
				    ReceiptID INT,
				    CONSTRAINT PK_AI_POReceiptIDs PRIMARY KEY(ReceiptID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_POReceiptIDs
				SELECT ReceiptID
				FROM   POReceipts
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_PRPaymentIDs (
				    PaymentID INT,
				    CONSTRAINT PK_AI_PRPaymentIDs PRIMARY KEY(PaymentID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_PRPaymentIDs
				SELECT PaymentID
				FROM   PRPayments
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_ARReceiptIDs (
				    ReceiptID INT,
				    CONSTRAINT PK_AI_ARReceiptIDs PRIMARY KEY(ReceiptID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_ARReceiptIDs
				SELECT ReceiptID
				FROM   ARReceipts
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_APPaymentIDs (
				    PaymentID INT,
				    CONSTRAINT PK_AI_APPaymentIDs PRIMARY KEY(PaymentID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_APPaymentIDs
				SELECT PaymentID
				FROM   APPayments
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_AccrualIDs (
				    AccrualID INT,
				    CONSTRAINT PK_AI_AccrualIDs PRIMARY KEY(AccrualID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_AccrualIDs
				SELECT AccrualID
				FROM   SCAccruals
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_ICTransferIDs (
				    TransferID INT,
				    CONSTRAINT PK_AI_ICTransferIDs PRIMARY KEY(TransferID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_ICTransferIDs
				SELECT TransferID
				FROM   ICTransfers
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_ICMfgIDs (
				    MfgID INT,
				    CONSTRAINT PK_AI_ICMfgIDs PRIMARY KEY(MfgID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_ICMfgIDs
				SELECT MfgID
				FROM   ICMfgs
				WHERE  CreateDate > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText =
				@"CREATE TABLE dbo.AI_GLAssetJournalIDs (
				    JournalID INT,
				    CONSTRAINT PK_AI_GLAssetJournalIDs PRIMARY KEY(JournalID)
				)";

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = String.Concat
			(
				@"INSERT INTO AI_GLAssetJournalIDs
				SELECT JournalID
				FROM   GLAssetJournal
				WHERE  CreateDate  > ", oldestFormattedCutoff, @"
				AND    CreateDate <= ", latestFormattedCutoff
			);

			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);
		}

		private void DropGLTransactionSubDetailTempTables()
		{
			// Tables are kept when a SQL exception has been seen and the keep-on-exception setting
			// is on, or whenever the keep-always setting is on. Checking the exception case first
			// only affects which message is logged.
			if (_sqlExceptionThrown && _keepIntermediateTablesIfExceptionThrown)
			{
				RecordInformationalText("GL Transaction Subdetail Temp Tables not removed because an exception was thrown");

				return;
			}

			if (_keepIntermediateTablesAlways)
			{
				RecordInformationalText("GL Transaction Subdetail Temp Tables not removed by explicit setting.");

				return;
			}

			// Each drop below runs on its own, so a failure here stops the rest of the drops.
			string commandText;
			SqlCommand command = null;

			// The existence check matches on table name only, across schemas, and then drops the
			// dbo table. This lets cleanup run when creation stopped partway and only some tables
			// exist.
			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_SplitGLEntries' ) DROP TABLE dbo.AI_SplitGLEntries";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ICJournalIDs' ) DROP TABLE dbo.AI_ICJournalIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_CBJournalIDs' ) DROP TABLE dbo.AI_CBJournalIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_POReceiptIDs' ) DROP TABLE dbo.AI_POReceiptIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_PRPaymentIDs' ) DROP TABLE dbo.AI_PRPaymentIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ARReceiptIDs' ) DROP TABLE dbo.AI_ARReceiptIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_APPaymentIDs' ) DROP TABLE dbo.AI_APPaymentIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ICTransferIDs' ) DROP TABLE dbo.AI_ICTransferIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ICMfgIDs' ) DROP TABLE dbo.AI_ICMfgIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_AccrualIDs' ) DROP TABLE dbo.AI_AccrualIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);

			commandText = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_GLAssetJournalIDs' ) DROP TABLE dbo.AI_GLAssetJournalIDs";
			command = new SqlCommand(commandText, _Connection);

			ExecuteNonQuery(command, _regularTimeoutInSeconds);
		}
	}
}
