/*
 * Checks PolicyFactSheet, which gathers the detail tables of the chosen policies into one DataSet.
 * Run leaves the agency, sale channel, insurer and policy filters empty. Each test picks the
 * branches, groups, customers and companion policy list.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class PolicyFactSheetTests
    {
        /// <summary>
        /// Tables that must be present but empty when no policy matches.
        /// </summary>
        private static readonly string[] PolicyTables =
        {
            "PolicyData", "AddiInfoData", "RiderData", "CashFlowData", "AnnuityData", "PremDepoData", "UlipTransData", "UniqueFundIDData", "REFundLedgerTable", "RENavHistData"
        };

        private static DataSet Run(DataView branches, DataView groups, DataView customers, DataView licPolicies)
        {
            return new PolicyFactSheet(Create(Data)).ProcessReportData(Parameters("TempAgencyTable", View("Application,LookUpID"),
                "TempBranchTable", branches, "TempSaleChnlTable", View("LookUpID"), "TempInsurerTable", View("LookUpID"),
                "TempPolicyTable", View("PolicyNo,InsuId"), "TempGroupTable", groups, "TempCustomerTable", customers, "TempLICPolicyTable", licPolicies));
        }

        [Fact]
        public void FactSheetGathersEachPolicysDetails()
        {
            DataSet data = Run(View("LookUpID"), View("GrouID"), View("LookUpID"), View("LookUpID"));

            // HeadMembID shows SUN-100 and SUN-200 under member 11 and SUN-300 under member 21.
            Assert.Equal(new[] { "SUN-100|Agent Joshi|Direct|Sun Life Pune Main Branch|11", "SUN-200|Agent Rao|Broker|Sun Life Pune Main Branch|11", "SUN-300|Agent Joshi|Direct|Sun Life Pune Main Branch|21" },
                Cells(data.Tables["PolicyData"], "PoliNumb", "Agency", "ChanShorName", "BranFullName", "HeadMembID"));
            Assert.Contains("Nominee Relation|Wife|1", Cells(data.Tables["AllModesData"], "CombDesc", "ListFielText", "BounColuText"));
            // The last two rows have no group or member and carry only a telephone number.
            Assert.Equal(new[] { "1|11|020-5550001", "2|21|022-5550003", "||020-1111", "||022-3333" }, Cells(data.Tables["CustOffiAddrTeleTable"], "GrouID", "MembID", "TeleNo"));
            Assert.Equal(new[] { "SUN-100|Cheque|50000", "SUN-200|Cash|20100" }, Cells(data.Tables["PremDepoData"], "PoliNumb", "PayMode", "TotaAmou"));
            Assert.Equal(new[] { "SUN-100|2035-06-15||900000", "SUN-200|2028-01-10|30000|", "SUN-200|2038-01-10||400000" }, Cells(data.Tables["CashFlowData"], "PoliNumb", "CashFlowDate", "GuaAmount", "NonGuaAmount"));
            Assert.Equal(new[] { "SUN-100|Accidental Death Benefit", "SUN-200|Critical Illness" }, Cells(data.Tables["RiderData"], "PoliNumb", "RideName"));
            Assert.Equal(new[] { "SUN-200|24000" }, Cells(data.Tables["AnnuityData"], "PoliNumb", "AnnuAmou"));
            Assert.Equal(new[] { "1|EQUITY|1000", "1|EQUITY|800", "2|DEBT|250", "2|DEBT|500" }, Cells(data.Tables["REFundLedgerTable"], "FundId", "FundShorName", "Units"));
            Assert.Equal(new[] { "1", "2" }, Cells(data.Tables["UniqueFundIDData"], "FundID"));
            Assert.Equal(new[] { "1|30", "2|44" }, Cells(data.Tables["RENavHistData"], "FundID", "NAV"));
        }

        [Fact]
        public void GroupsAndCustomersChooseThePolicies()
        {
            // The group and the customer together choose SUN-200 and SUN-300, and SUN-100 is left
            // out; only SUN-200 of these has a rider.
            DataSet data = Run(View("LookUpID"), View("GrouID", 2), View("LookUpID", 12), View("LookUpID"));

            Assert.Equal(new[] { "SUN-200", "SUN-300" }, Cells(data.Tables["PolicyData"], "PoliNumb"));
            Assert.Equal(new[] { "SUN-200" }, Cells(data.Tables["RiderData"], "PoliNumb"));
        }

        [Fact]
        public void FiltersThatMatchNoPolicyEmptyEveryPolicyTable()
        {
            // Branch 99 matches no policy, and limiting the companion list to 900200 also empties
            // every listed table.
            DataSet noBranch = Run(View("LookUpID", 99), View("GrouID"), View("LookUpID"), View("LookUpID"));
            DataSet licOnly = Run(View("LookUpID"), View("GrouID"), View("LookUpID"), View("LookUpID", 900200));

            // Indexing a missing table gives null, so these checks also prove that each listed
            // table is returned.
            foreach (string table in PolicyTables)
            {
                Assert.Empty(noBranch.Tables[table].Rows);
                Assert.Empty(licOnly.Tables[table].Rows);
            }
        }
    }
}
