/*
 * Builds the catalogue of named fiscal reporting intervals in two tables through fixed SQL
 * statements. GetIntervalNames writes each interval code with its display label into
 * gldIntervalNames. GetIntervalPeriods links the same codes to fiscal periods by selecting rows
 * from gldFiscalPeriodContexts that match relative year, relative period, quarter, month or
 * relative month. Both methods read FiscalPeriodsPerFiscalYear and add the thirteenth-month and
 * extra rolling-month codes only when it returns 13, which keeps the two code lists aligned. Each
 * method optionally reports a progress stage and records a named process step before issuing its
 * inserts.
 */
using DG.Utils;

namespace da_DataProcessAPP
{
   public partial class AnalyticsDataProcess
   {

        /// <summary>
        /// Inserts one row per interval code into gldIntervalNames, one statement per code, each
        /// built by appending a literal VALUES clause to the shared INSERT prefix. The label is the
        /// code with hyphens between its parts: CYQ01 becomes CY-Q-01 and RM07 becomes RM-07.
        /// Nothing here clears the table first, so a second call inserts every code again. What
        /// happens then depends on the table's constraints and on ExecuteNonQuery.
        /// </summary>
        private void GetIntervalNames(IProgressIndicator progress)
        {
            string Sql;
            // Read once and tested three times below. Any value other than 13, including 12 or an
            // unexpected number, gives the shorter list: 83 codes, against 87 when the value is
            // 13.
            int FiscalPeriods = FiscalPeriodsPerFiscalYear();

            // The progress indicator is optional. Passing null skips stage reporting, but the
            // inserts still run.
            if (progress != null)
            {
                progress.InitStage(0, "Define fiscal period interval names");
            }

            // The step is recorded before any insert, so a failure during the inserts happens
            // after this step has been recorded.
            RecordProcessStep("Get Interval Names");

            // Shared column list. Every statement below appends its own single-row VALUES clause,
            // and these codes must match the literals written by GetIntervalPeriods for names and
            // periods to line up.
            Sql = "INSERT INTO gldIntervalNames(Interval, Name) ";

            // Whole-year codes for relative years 0 and 1, followed by their to-date variants.
            // GetIntervalPeriods fills these by RelativeYear and RelativePeriod.
            ExecuteNonQuery(Sql + "VALUES ('CY', 'CY')", true);
            ExecuteNonQuery(Sql + "VALUES ('LY', 'LY')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYTD', 'CY-TD')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYTD', 'LY-TD')", true);

            // Quarter codes run 01 to 04 for each of CY and LY, whatever FiscalPeriods holds.
            ExecuteNonQuery(Sql + "VALUES ('CYQ01', 'CY-Q-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYQ02', 'CY-Q-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYQ03', 'CY-Q-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYQ04', 'CY-Q-04')", true);

            ExecuteNonQuery(Sql + "VALUES ('LYQ01', 'LY-Q-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYQ02', 'LY-Q-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYQ03', 'LY-Q-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYQ04', 'LY-Q-04')", true);

            // Month codes CYM01 to CYM12 are always written. CYM13 is added only when
            // FiscalPeriods is 13, matching the FiscalMonth 13 selection in GetIntervalPeriods;
            // LYM13 below follows the same rule.
            ExecuteNonQuery(Sql + "VALUES ('CYM01', 'CY-M-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM02', 'CY-M-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM03', 'CY-M-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM04', 'CY-M-04')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM05', 'CY-M-05')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM06', 'CY-M-06')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM07', 'CY-M-07')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM08', 'CY-M-08')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM09', 'CY-M-09')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM10', 'CY-M-10')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM11', 'CY-M-11')", true);
            ExecuteNonQuery(Sql + "VALUES ('CYM12', 'CY-M-12')", true);
            if (FiscalPeriods == 13)
            {
                ExecuteNonQuery(Sql + "VALUES ('CYM13', 'CY-M-13')", true);
            }

            ExecuteNonQuery(Sql + "VALUES ('LYM01', 'LY-M-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM02', 'LY-M-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM03', 'LY-M-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM04', 'LY-M-04')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM05', 'LY-M-05')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM06', 'LY-M-06')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM07', 'LY-M-07')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM08', 'LY-M-08')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM09', 'LY-M-09')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM10', 'LY-M-10')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM11', 'LY-M-11')", true);
            ExecuteNonQuery(Sql + "VALUES ('LYM12', 'LY-M-12')", true);
            if (FiscalPeriods == 13)
            {
                ExecuteNonQuery(Sql + "VALUES ('LYM13', 'LY-M-13')", true);
            }

            // The rolling code groups RY, RHY and RQ have 3, 6 and 12 codes. Each code stands for
            // one fixed band of RelativeMonth in GetIntervalPeriods, and none of them depends on
            // FiscalPeriods.
            ExecuteNonQuery(Sql + "VALUES ('RY01', 'RY-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('RY02', 'RY-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('RY03', 'RY-03')", true);

            ExecuteNonQuery(Sql + "VALUES ('RHY01', 'RHY-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('RHY02', 'RHY-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('RHY03', 'RHY-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('RHY04', 'RHY-04')", true);
            ExecuteNonQuery(Sql + "VALUES ('RHY05', 'RHY-05')", true);
            ExecuteNonQuery(Sql + "VALUES ('RHY06', 'RHY-06')", true);

            ExecuteNonQuery(Sql + "VALUES ('RQ01', 'RQ-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ02', 'RQ-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ03', 'RQ-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ04', 'RQ-04')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ05', 'RQ-05')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ06', 'RQ-06')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ07', 'RQ-07')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ08', 'RQ-08')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ09', 'RQ-09')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ10', 'RQ-10')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ11', 'RQ-11')", true);
            ExecuteNonQuery(Sql + "VALUES ('RQ12', 'RQ-12')", true);

            // Single-month rolling codes start at RM00, so with 12 periods there are 26 of them,
            // RM00 through RM25.
            ExecuteNonQuery(Sql + "VALUES ('RM00', 'RM-00')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM01', 'RM-01')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM02', 'RM-02')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM03', 'RM-03')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM04', 'RM-04')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM05', 'RM-05')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM06', 'RM-06')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM07', 'RM-07')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM08', 'RM-08')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM09', 'RM-09')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM10', 'RM-10')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM11', 'RM-11')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM12', 'RM-12')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM13', 'RM-13')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM14', 'RM-14')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM15', 'RM-15')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM16', 'RM-16')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM17', 'RM-17')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM18', 'RM-18')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM19', 'RM-19')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM20', 'RM-20')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM21', 'RM-21')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM22', 'RM-22')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM23', 'RM-23')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM24', 'RM-24')", true);
            ExecuteNonQuery(Sql + "VALUES ('RM25', 'RM-25')", true);
            // With 13 periods RM26 and RM27 are added, giving 28 single-month codes.
            // GetIntervalPeriods guards the same two codes with the same test.
            if (FiscalPeriods == 13)
            {
                ExecuteNonQuery(Sql + "VALUES ('RM26', 'RM-26')", true);
                ExecuteNonQuery(Sql + "VALUES ('RM27', 'RM-27')", true);
            }
        }

        /// <summary>
        /// Fills gldIntervalPeriods with the FiscalPeriod values for each interval code using
        /// INSERT ... SELECT. An interval therefore gets one row per matching row in
        /// gldFiscalPeriodContexts, and no rows when nothing matches. One fiscal period can belong
        /// to many intervals. For example, a context row with RelativeMonth 14 is selected for RY02
        /// (13 to 24), RHY03 (13 to 18), RQ05 (13 to 15) and RM14, plus any year, quarter or month
        /// codes its other columns match. Nothing here clears the table before the inserts.
        /// </summary>
        private void GetIntervalPeriods(IProgressIndicator progress)
        {
            string Sql;
            string From;
            // Decides whether the FiscalMonth 13 and RM26/RM27 selections run. Because
            // GetIntervalNames reads the same function, the codes in both tables stay in step as
            // long as it returns the same value on both calls.
            int FiscalPeriods = FiscalPeriodsPerFiscalYear();

            Sql = "INSERT INTO gldIntervalPeriods(Interval, FiscalPeriod) ";
            // Every SELECT below reads this one table and differs only in its code literal and
            // WHERE clause. The trailing spaces here and in the INSERT prefix keep the
            // concatenated SQL well formed.
            From = "FROM gldFiscalPeriodContexts ";

            if (progress != null)
            {
                progress.InitStage(0, "Define actual fiscal interval periods");
            }

            // Recorded before the inserts, as in GetIntervalNames.
            RecordProcessStep("Get Interval Periods");

            // RelativeYear 0 feeds the CY codes and 1 feeds the LY codes. A row with any other
            // RelativeYear gets no year, quarter or month code and can only be picked by the
            // rolling codes through RelativeMonth.
            ExecuteNonQuery(Sql + "SELECT 'CY', FiscalPeriod " + From + "WHERE RelativeYear = 0", true);
            ExecuteNonQuery(Sql + "SELECT 'LY', FiscalPeriod " + From + "WHERE RelativeYear = 1", true);
            // The to-date codes add RelativePeriod > 0. So a row with RelativeYear 0 and
            // RelativePeriod 0 is in CY but not in CYTD, and rows with a negative RelativePeriod
            // are left out too.
            ExecuteNonQuery(Sql + "SELECT 'CYTD', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND RelativePeriod > 0", true);
            ExecuteNonQuery(Sql + "SELECT 'LYTD', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND RelativePeriod > 0", true);

            // Quarter codes filter on FiscalQuarter 1 to 4 within the relative year and take
            // whatever periods the context table assigns to that quarter.
            ExecuteNonQuery(Sql + "SELECT 'CYQ01', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalQuarter = 1", true);
            ExecuteNonQuery(Sql + "SELECT 'CYQ02', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalQuarter = 2", true);
            ExecuteNonQuery(Sql + "SELECT 'CYQ03', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalQuarter = 3", true);
            ExecuteNonQuery(Sql + "SELECT 'CYQ04', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalQuarter = 4", true);

            ExecuteNonQuery(Sql + "SELECT 'LYQ01', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalQuarter = 1", true);
            ExecuteNonQuery(Sql + "SELECT 'LYQ02', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalQuarter = 2", true);
            ExecuteNonQuery(Sql + "SELECT 'LYQ03', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalQuarter = 3", true);
            ExecuteNonQuery(Sql + "SELECT 'LYQ04', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalQuarter = 4", true);

            // Month codes filter on FiscalMonth: each code gets the rows whose FiscalMonth equals
            // its number within that relative year.
            ExecuteNonQuery(Sql + "SELECT 'CYM01', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 1", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM02', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 2", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM03', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 3", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM04', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 4", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM05', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 5", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM06', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 6", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM07', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 7", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM08', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 8", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM09', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 9", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM10', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 10", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM11', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 11", true);
            ExecuteNonQuery(Sql + "SELECT 'CYM12', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 12", true);
            // FiscalMonth 13 rows are selected only when FiscalPeriods is 13. With 12 periods, any
            // such rows get no CYM or LYM code.
            if (FiscalPeriods == 13)
            {
                ExecuteNonQuery(Sql + "SELECT 'CYM13', FiscalPeriod " + From + "WHERE RelativeYear = 0 AND FiscalMonth = 13", true);
            }

            ExecuteNonQuery(Sql + "SELECT 'LYM01', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 1", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM02', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 2", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM03', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 3", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM04', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 4", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM05', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 5", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM06', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 6", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM07', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 7", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM08', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 8", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM09', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 9", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM10', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 10", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM11', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 11", true);
            ExecuteNonQuery(Sql + "SELECT 'LYM12', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 12", true);
            if (FiscalPeriods == 13)
            {
                ExecuteNonQuery(Sql + "SELECT 'LYM13', FiscalPeriod " + From + "WHERE RelativeYear = 1 AND FiscalMonth = 13", true);
            }

            // RY bands are fixed twelve-month ranges of RelativeMonth, and BETWEEN includes both
            // ends: 1 to 12, 13 to 24 and 25 to 36. RelativeMonth 0 and values above 36 fall in no
            // RY band.
            ExecuteNonQuery(Sql + "SELECT 'RY01', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 1 AND 12", true);
            ExecuteNonQuery(Sql + "SELECT 'RY02', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 13 AND 24", true);
            ExecuteNonQuery(Sql + "SELECT 'RY03', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 25 AND 36", true);

            // Half-year bands are six months wide, from RHY01 covering 1 to 6 through RHY06
            // covering 31 to 36.
            ExecuteNonQuery(Sql + "SELECT 'RHY01', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 1 AND 6", true);
            ExecuteNonQuery(Sql + "SELECT 'RHY02', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 7 AND 12", true);
            ExecuteNonQuery(Sql + "SELECT 'RHY03', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 13 AND 18", true);
            ExecuteNonQuery(Sql + "SELECT 'RHY04', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 19 AND 24", true);
            ExecuteNonQuery(Sql + "SELECT 'RHY05', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 25 AND 30", true);
            ExecuteNonQuery(Sql + "SELECT 'RHY06', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 31 AND 36", true);

            // Quarter bands are three months wide, so RQn covers RelativeMonth 3n-2 to 3n. For
            // example, RQ05 is 13 to 15 and RQ12 is 34 to 36.
            ExecuteNonQuery(Sql + "SELECT 'RQ01', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 1 AND 3", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ02', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 4 AND 6", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ03', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 7 AND 9", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ04', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 10 AND 12", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ05', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 13 AND 15", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ06', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 16 AND 18", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ07', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 19 AND 21", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ08', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 22 AND 24", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ09', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 25 AND 27", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ10', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 28 AND 30", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ11', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 31 AND 33", true);
            ExecuteNonQuery(Sql + "SELECT 'RQ12', FiscalPeriod " + From + "WHERE RelativeMonth BETWEEN 34 AND 36", true);

            // Each single-month code takes exactly one RelativeMonth. RM00 is the only code that
            // picks RelativeMonth 0, since every band above starts at 1.
            ExecuteNonQuery(Sql + "SELECT 'RM00', FiscalPeriod " + From + "WHERE RelativeMonth = 0", true);
            ExecuteNonQuery(Sql + "SELECT 'RM01', FiscalPeriod " + From + "WHERE RelativeMonth = 1", true);
            ExecuteNonQuery(Sql + "SELECT 'RM02', FiscalPeriod " + From + "WHERE RelativeMonth = 2", true);
            ExecuteNonQuery(Sql + "SELECT 'RM03', FiscalPeriod " + From + "WHERE RelativeMonth = 3", true);
            ExecuteNonQuery(Sql + "SELECT 'RM04', FiscalPeriod " + From + "WHERE RelativeMonth = 4", true);
            ExecuteNonQuery(Sql + "SELECT 'RM05', FiscalPeriod " + From + "WHERE RelativeMonth = 5", true);
            ExecuteNonQuery(Sql + "SELECT 'RM06', FiscalPeriod " + From + "WHERE RelativeMonth = 6", true);
            ExecuteNonQuery(Sql + "SELECT 'RM07', FiscalPeriod " + From + "WHERE RelativeMonth = 7", true);
            ExecuteNonQuery(Sql + "SELECT 'RM08', FiscalPeriod " + From + "WHERE RelativeMonth = 8", true);
            ExecuteNonQuery(Sql + "SELECT 'RM09', FiscalPeriod " + From + "WHERE RelativeMonth = 9", true);
            ExecuteNonQuery(Sql + "SELECT 'RM10', FiscalPeriod " + From + "WHERE RelativeMonth = 10", true);
            ExecuteNonQuery(Sql + "SELECT 'RM11', FiscalPeriod " + From + "WHERE RelativeMonth = 11", true);
            ExecuteNonQuery(Sql + "SELECT 'RM12', FiscalPeriod " + From + "WHERE RelativeMonth = 12", true);
            ExecuteNonQuery(Sql + "SELECT 'RM13', FiscalPeriod " + From + "WHERE RelativeMonth = 13", true);
            ExecuteNonQuery(Sql + "SELECT 'RM14', FiscalPeriod " + From + "WHERE RelativeMonth = 14", true);
            ExecuteNonQuery(Sql + "SELECT 'RM15', FiscalPeriod " + From + "WHERE RelativeMonth = 15", true);
            ExecuteNonQuery(Sql + "SELECT 'RM16', FiscalPeriod " + From + "WHERE RelativeMonth = 16", true);
            ExecuteNonQuery(Sql + "SELECT 'RM17', FiscalPeriod " + From + "WHERE RelativeMonth = 17", true);
            ExecuteNonQuery(Sql + "SELECT 'RM18', FiscalPeriod " + From + "WHERE RelativeMonth = 18", true);
            ExecuteNonQuery(Sql + "SELECT 'RM19', FiscalPeriod " + From + "WHERE RelativeMonth = 19", true);
            ExecuteNonQuery(Sql + "SELECT 'RM20', FiscalPeriod " + From + "WHERE RelativeMonth = 20", true);
            ExecuteNonQuery(Sql + "SELECT 'RM21', FiscalPeriod " + From + "WHERE RelativeMonth = 21", true);
            ExecuteNonQuery(Sql + "SELECT 'RM22', FiscalPeriod " + From + "WHERE RelativeMonth = 22", true);
            ExecuteNonQuery(Sql + "SELECT 'RM23', FiscalPeriod " + From + "WHERE RelativeMonth = 23", true);
            ExecuteNonQuery(Sql + "SELECT 'RM24', FiscalPeriod " + From + "WHERE RelativeMonth = 24", true);
            ExecuteNonQuery(Sql + "SELECT 'RM25', FiscalPeriod " + From + "WHERE RelativeMonth = 25", true);
            // RelativeMonth 26 and 27 get an RM code only when FiscalPeriods is 13. With 12
            // periods, rows with those values, and any above 25, get no RM code, though RY03,
            // RHY05, RHY06 and RQ09 to RQ12 still pick rows up to 36.
            if (FiscalPeriods == 13)
            {
                ExecuteNonQuery(Sql + "SELECT 'RM26', FiscalPeriod " + From + "WHERE RelativeMonth = 26", true);
                ExecuteNonQuery(Sql + "SELECT 'RM27', FiscalPeriod " + From + "WHERE RelativeMonth = 27", true);
            }
        }
   }
}
