/*
 * Checks InsurerUlipFundValuation, which values the unit-linked policies of both halves. It gives
 * one row per policy in REFundValCustomerData, unit balances per fund and date in
 * REFundValuationData and NAVs in RENavHistData. Run leaves the customer, branch and sale channel
 * filters empty, and the tests vary ShowLicData, groups, insurers and agencies.
 */
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class InsurerUlipFundValuationTests
    {
        private static DataSet Run(DataLib dataLib, bool showLicData, DataView groups, DataView insurers, DataView agencies)
        {
            return new InsurerUlipFundValuation(dataLib).ProcessReportData(Parameters("TempCustomerGroupTable", groups,
                "TempCustomerTable", View("LookUpID"), "TempInsurerTable", insurers, "TempAgencyTable", agencies,
                "TempBranchTable", View("LookUpID"), "TempSaleChnlTable", View("LookUpID"), "ShowLicData", showLicData));
        }

        [Fact]
        public void ValuesTheUnitLinkedPoliciesOfBothSourcesInOneOrder()
        {
            DataSet data = Run(Create(Data), true, View("GrouID"), View("LookUpID"), View("Application,LookUpID"));

            Assert.Equal(new[] { "900200|LIC|Market Plus|140000", "SUN-100|SUN|GROWTH|300000" }, Cells(data.Tables["REFundValCustomerData"], "PoliNumb", "Insurer", "Product", "TotalPremPaid"));
            // Units are running totals: fund 1 holds 1000 on 2024-06-15 and 1800 after the 800 of
            // 2025-06-15 seen in the ledger test, and only the companion row carries a top-up.
            Assert.Equal(new[] { "1|1|2024-06-15|1000|0", "1|1|2025-06-15|1800|0", "1|2|2024-06-15|500|0", "1|2|2025-06-15|750|0", "900200|3|2025-07-01|1900|5000" },
                data.Tables["REFundValuationData"].Rows.Cast<DataRow>().Select(r => string.Join("|", r["PoliKey"], r["FundId"], r["TranDate"], r["Units"], r["TopUp"])));
            Assert.Equal(new[] { "1|30", "2|44", "3|18" }, Cells(data.Tables["RENavHistData"], "FundID", "NAV"));
        }

        [Fact]
        public void CompanionHalfFollowsShowLicDataInsurerZeroAndAgencies()
        {
            DataLib dataLib = Create(Data);

            // Insurer 0 selects only the companion policy, and without ShowLicData the same filter
            // leaves nothing.
            DataSet insurerZero = Run(dataLib, true, View("GrouID"), View("LookUpID", 0), View("Application,LookUpID"));
            DataSet insurerZeroWithoutCompanion = Run(new DataLib(), false, View("GrouID"), View("LookUpID", 0), View("Application,LookUpID"));
            // Insurer 1 selects only the local policy.
            DataSet insurerOne = Run(new DataLib(), true, View("GrouID"), View("LookUpID", 1), View("Application,LookUpID"));
            // An agency of the companion application keeps only the companion policy.
            DataSet companionAgency = Run(new DataLib(), true, View("GrouID"), View("LookUpID"), View("Application,LookUpID", "VMPro", "AG8"));

            Assert.Equal(new[] { "900200" }, Cells(insurerZero.Tables["REFundValCustomerData"], "PoliNumb"));
            Assert.Empty(insurerZeroWithoutCompanion.Tables["REFundValCustomerData"].Rows);
            Assert.Equal(new[] { "SUN-100" }, Cells(insurerOne.Tables["REFundValCustomerData"], "PoliNumb"));
            Assert.Equal(new[] { "900200" }, Cells(companionAgency.Tables["REFundValCustomerData"], "PoliNumb"));
        }

        [Fact]
        public void GroupWithoutUnitLinkedPoliciesGivesNoNavTable()
        {
            // Group 2 owns no unit-linked policy, so both data tables are empty and RENavHistData
            // is not added at all.
            DataSet data = Run(Create(Data), true, View("GrouID", 2), View("LookUpID"), View("Application,LookUpID"));

            Assert.Empty(data.Tables["REFundValCustomerData"].Rows);
            Assert.Empty(data.Tables["REFundValuationData"].Rows);
            Assert.False(data.Tables.Contains("RENavHistData"));
        }
    }
}
