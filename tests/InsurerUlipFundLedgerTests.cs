/*
 * Checks InsurerUlipFundLedger, which lists the unit-linked fund transactions of both halves of
 * the sample data in REFundLedgerTable and a NAV per fund in RENavHistData. Run leaves the branch,
 * sale channel and holder filters empty and turns ShowLicData on. Each test varies the policy,
 * agency and insurer views and the period.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class InsurerUlipFundLedgerTests
    {
        private static DataSet Run(DataLib dataLib, DataView policies, DataView agencies, DataView insurers, string fromDate, string toDate)
        {
            return new InsurerUlipFundLedger(dataLib).ProcessReportData(Parameters("TempPolicyTable", policies, "TempAgencyTable", agencies,
                "TempBranchTable", View("LookUpID"), "TempSaleChnlTable", View("LookUpID"), "TempInsurerTable", insurers,
                "TempPolicyHolderTable", View("LookUpID"), "ShowLicData", true, "FromDate", fromDate, "ToDate", toDate));
        }

        [Fact]
        public void LedgerListsBothSourcesTransactionsAndLatestNavs()
        {
            DataLib dataLib = Create(Data);
            // The connection is taken before the run so that the test can check afterwards that
            // the report closed it.
            IDbConnection connection = dataLib.GetConnection();

            DataSet data = Run(dataLib, View("LookupID,InsuID"), View("Application,LookUpID"), View("LookUpID"), "", "");

            Assert.Equal(new[]
            {
                "900200|501|2024-07-01|1000|15|LIC", "900200|501|2025-07-01|900|16|LIC",
                "SUN-100|1|2024-06-15|1000|20|SUN", "SUN-100|1|2025-06-15|800|25|SUN", "SUN-100|2|2024-06-15|500|40|SUN", "SUN-100|2|2025-06-15|250|42|SUN"
            }, Cells(data.Tables["REFundLedgerTable"], "PoliNumb", "FundId", "TranDate", "Units", "NAV", "InsuShorName"));
            // Each fund shows its latest NAV, so fund 1 reads 30 although its transactions carry
            // 20 and 25.
            Assert.Equal(new[] { "1|30", "2|44", "501|18" }, Cells(data.Tables["RENavHistData"], "FundID", "NAV"));
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void PeriodPolicyAgencyAndInsurerFiltersNarrowTheLedger()
        {
            DataLib dataLib = Create(Data);

            // Policy SUN-100 of insurer 1 with a 2025 period keeps only its two rows of
            // 2025-06-15.
            DataSet period = Run(dataLib, View("LookupID,InsuID", "SUN-100", 1), View("Application,LookUpID"), View("LookUpID"), "2025-01-01", "2025-12-31");
            // An agency of the companion application keeps only the companion policy's
            // transactions 7001 and 7002.
            DataSet companion = Run(new DataLib(), View("LookupID,InsuID"), View("Application,LookUpID", "VMPro", "AG8"), View("LookUpID"), "", "");
            DataSet local = Run(new DataLib(), View("LookupID,InsuID"), View("Application,LookUpID"), View("LookUpID", 1), "", "");
            // A companion agency together with insurer 1 matches nothing, so the ledger comes back
            // empty.
            DataSet companionOfLocalInsurer = Run(new DataLib(), View("LookupID,InsuID"), View("Application,LookUpID", "VMPro", "AG8"), View("LookUpID", 1), "", "");

            Assert.Equal(new[] { "SUN-100|1|2025-06-15", "SUN-100|2|2025-06-15" }, Cells(period.Tables["REFundLedgerTable"], "PoliNumb", "FundId", "TranDate"));
            Assert.Equal(new[] { "900200|7001", "900200|7002" }, Cells(companion.Tables["REFundLedgerTable"], "PoliNumb", "TranID"));
            Assert.Equal(new[] { "SUN", "SUN", "SUN", "SUN" }, Cells(local.Tables["REFundLedgerTable"], "InsuShorName"));
            Assert.Empty(companionOfLocalInsurer.Tables["REFundLedgerTable"].Rows);
        }
    }
}
