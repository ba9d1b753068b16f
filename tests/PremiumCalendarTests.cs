/*
 * Checks PremiumCalendar, which lists premium due dates of one financial year: local policies in
 * PremCalenData and companion ones in PremCalenDataVmpro. Run leaves the branch, sale channel,
 * insurer, group and holder filters empty. The tests vary the year, the record and lapsed flags,
 * ShowLicData and agencies.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class PremiumCalendarTests
    {
        /// <summary>
        /// Adds local policy SUN-400 with status code 8 and a schedule row, and companion policies
        /// 900300 and 900400 with statuses L and R, for the IncludeRecord and IncludeLapsed checks.
        /// </summary>
        private const string RecordAndLapsedPolicies = @"
INSERT INTO UXPolicy (PoliKey, PoliNumb, MembID, InsuID, ProdID, AgenID, SaleChanID, CommDate, PremEndDate, PaymMode, PoliStatCode)
  VALUES (4, 'SUN-400', 21, 1, 2, 1, 1, '2015-01-01', '2035-01-01', 'Y', 8);
INSERT INTO UXPoliPremSche VALUES (4, '2025-08-01', 'Y', 9000);
INSERT INTO Policies (PolicyNo, MembId, InsuID, ComDate, PremEndDate, FUPDate, Payment, Status, AgencyCd) VALUES
  (900300, 21, 0, '2010-01-01', '2030-01-01', '2025-09-01', 'Y', 'L', 'AG7'), (900400, 21, 0, '2010-01-01', '2030-01-01', '2025-10-01', 'Y', 'R', 'AG7');
";

        private static DataSet Run(DataLib dataLib, int financialYear, bool includeRecord, bool includeLapsed, bool showLicData, DataView agencies)
        {
            return new PremiumCalendar(dataLib).ProcessReportData(Parameters("IncludeRecord", includeRecord, "IncludeLapsed", includeLapsed,
                "ShowLicData", showLicData, "FinancialYear", financialYear, "TempAgencyTable", agencies, "TempBranchTable", View("LookUpID"),
                "TempSaleChnlTable", View("LookUpID"), "TempInsurerTable", View("LookUpID"), "TempCustomerGroupTable", View("GrouID"),
                "TempPolicyHolderTable", View("LookUpID")));
        }

        [Fact]
        public void ListsThePremiumsDueInTheFinancialYear()
        {
            DataSet data = Run(Create(Data), 2025, false, false, true, View("Application,LookUpID"));

            Assert.Equal(new[] { "1|SUN-100|50000|2025-06-15|Ravi", "1|SUN-200|20000|2026-01-10|Asha" }, Cells(data.Tables["PremCalenData"], "GrouID", "PoliNumb", "InstPrem", "DueDate", "ShorName"));
            Assert.Equal(new[] { "900100|15000|2026-04-01|Kiran", "900200|20000|2025-07-01|Ravi" }, Cells(data.Tables["PremCalenDataVmpro"], "PoliNumb", "InstPrem", "DueDate", "ShorName"));
        }

        [Fact]
        public void TheWindowRunsFromTheFirstOfAprilToTheThirtyFirstOfMarch()
        {
            // Four schedule rows straddle both ends of financial year 2025: 2025-04-01 and
            // 2026-03-31 fall inside, 2025-03-31 and 2026-04-01 outside.
            DataLib dataLib = Create(Data + "INSERT INTO UXPoliPremSche VALUES (1, '2025-03-31', 'Y', 1), (1, '2025-04-01', 'Y', 2), (1, '2026-03-31', 'Y', 3), (1, '2026-04-01', 'Y', 4);");

            DataSet data = Run(dataLib, 2025, false, false, false, View("Application,LookUpID"));

            Assert.Equal(new[] { "2025-04-01", "2025-06-15", "2026-03-31" }, Cells(data.Tables["PremCalenData"].Select("PoliNumb = 'SUN-100'").CopyToDataTable(), "DueDate"));
            // With ShowLicData false only the local table is returned.
            Assert.Single(data.Tables);
        }

        [Fact]
        public void RecordAndLapsedPoliciesShowOnlyWhenAskedFor()
        {
            DataLib dataLib = Create(Data + RecordAndLapsedPolicies);

            DataSet without = Run(dataLib, 2025, false, false, true, View("Application,LookUpID"));
            // Both flags on add SUN-300 and SUN-400 to the local list and 900300 and 900400 to the
            // companion list.
            DataSet with = Run(dataLib, 2025, true, true, true, View("Application,LookUpID"));

            Assert.Equal(new[] { "SUN-100", "SUN-200" }, Cells(without.Tables["PremCalenData"], "PoliNumb"));
            Assert.Equal(new[] { "900100", "900200" }, Cells(without.Tables["PremCalenDataVmpro"], "PoliNumb"));
            Assert.Equal(new[] { "SUN-100", "SUN-200", "SUN-300", "SUN-400" }, Cells(with.Tables["PremCalenData"], "PoliNumb"));
            Assert.Equal(new[] { "900100", "900200", "900300", "900400" }, Cells(with.Tables["PremCalenDataVmpro"], "PoliNumb"));
        }

        [Fact]
        public void AgenciesOfOneApplicationEmptyTheOtherHalf()
        {
            DataLib dataLib = Create(Data);

            // An agency list for one application leaves the other application's table present but
            // empty.
            DataSet companion = Run(dataLib, 2025, false, false, true, View("Application,LookUpID", "VMPro", "AG8"));
            DataSet local = Run(dataLib, 2025, false, false, true, View("Application,LookUpID", "MI", "2"));

            Assert.Empty(companion.Tables["PremCalenData"].Rows);
            Assert.Equal(new[] { "900200" }, Cells(companion.Tables["PremCalenDataVmpro"], "PoliNumb"));
            Assert.Equal(new[] { "SUN-200" }, Cells(local.Tables["PremCalenData"], "PoliNumb"));
            Assert.Empty(local.Tables["PremCalenDataVmpro"].Rows);
        }

        [Fact]
        public void NonNumericAgencyIdIsWrapped()
        {
            // A non-numeric agency id fails to parse with a FormatException, which the report
            // wraps in its application exception.
            Bralerio.AppServices.Exception.Exception error = Assert.Throws<Bralerio.AppServices.Exception.Exception>(
                () => Run(Create(Data), 2025, false, false, true, View("Application,LookUpID", "MI", "12; DROP TABLE UXPolicy")));

            Assert.IsType<FormatException>(error.InnerException);
        }
    }
}
