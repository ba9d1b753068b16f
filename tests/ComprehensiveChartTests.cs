/*
 * Runs the ComprehensiveChart report over the sample database and checks the tables of its
 * DataSet. Run sets lapsed and record policies off, the calendar on, and the agency, branch, sale
 * channel, group and holder filters to empty views. ShowLicData, insurers, statuses and the cash
 * flow date are left for each test to choose. Expected rows are the chosen cells joined by |.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class ComprehensiveChartTests
    {
        private static DataSet Run(string rows, bool showLicData, DataView insurers, DataView statuses, string cashFlowDate)
        {
            return new ComprehensiveChart(Create(rows)).ProcessReportData(Parameters("IncludeLapsed", false, "IncludeRecord", false,
                "ShowLicData", showLicData, "GenerateCalendar", true, "TempAgencyTable", View("Application,LookUpID"), "TempBranchTable", View("LookUpID"),
                "TempSaleChnlTable", View("LookUpID"), "TempInsurerTable", insurers, "TempCustomerGroupTable", View("GrouID"),
                "TempPolicyHolderTable", View("LookUpID"), "TempPolicyStatus", statuses, "CashFlowDate", cashFlowDate));
        }

        [Fact]
        public void ChartsPoliciesCashFlowsRidersCalendarAndFunds()
        {
            // Today's date is written into a schedule row, so the calendar check holds whatever
            // day the test runs on.
            string today = DateTime.Today.ToString("yyyy-MM-dd");

            DataSet data = Run(Data + "INSERT INTO UXPoliPremSche VALUES (1, '" + today + "', 'Y', 50000);", true, View("LookUpID"), View("LookUpID"), "2026-01-01");

            Assert.Equal(new[] { "SUN-100|In Force|SUN - GROWTH|300000", "SUN-200|In Force|SUN - ENDOW|180000", "SUN-300|Lapsed|SUN - ENDOW|96000" },
                Cells(data.Tables["outputData"], "PoliNumb", "StatusDesc", "ProdShorName", "PremPaid"));
            // An empty Guaranted or NonGuaranted cell is a null; each cash flow row fills only one
            // of the two.
            Assert.Equal(new[] { "SUN-100|2035-06-15|65||900000", "SUN-200|2028-01-10|53|30000|", "SUN-200|2038-01-10|63||400000" },
                Cells(data.Tables["CashFlowData"], "PoliNumb", "CashFlowDate", "Age", "Guaranted", "NonGuaranted"));
            Assert.Equal(new[] { "SUN-100|Accidental Death Benefit", "SUN-200|Critical Illness" }, Cells(data.Tables["RiderDetails"], "PoliNumb", "RideName"));
            Assert.Contains("SUN-100|" + today + "|50000", Cells(data.Tables["PremiumCalendarData"], "PoliNumb", "DueDate", "InstPrem"));
            // This table holds the companion half's policies; the second test shows when it is
            // left out.
            Assert.Equal(new[] { "900100|2026-04-01", "900200|2025-07-01" }, Cells(data.Tables["PremiumCalendarDataVMPro"], "PoliNumb", "DueDate"));
            // Fund rows of both halves share one table and are told apart by InsuShorName.
            Assert.Equal(new[] { "900200|3|1900|16|LIC", "SUN-100|1|1000|20|SUN", "SUN-100|1|1800|25|SUN", "SUN-100|2|500|40|SUN", "SUN-100|2|750|42|SUN" },
                Cells(data.Tables["REFundValuationData"], "PoliNumb", "FundId", "Units", "NAV", "InsuShorName"));
            Assert.Equal(new[] { "1|30", "2|44", "3|18" }, Cells(data.Tables["RENavHistData"], "FundID", "NAV"));
            Assert.Equal(new[] { "11|1|G001", "12|1|G001", "21|2|G002" }, Cells(data.Tables["MembGrouMapp"], "MembID", "GrouID", "GrouCode"));
        }

        [Fact]
        public void StatusesCashFlowDateAndInsurersNarrowTheChart()
        {
            // Status 4 alone keeps only SUN-300 and leaves the companion calendar table present
            // but empty.
            DataSet lapsed = Run(Data, true, View("LookUpID"), View("LookUpID", 4), "2030-01-01");
            // Insurer 1 alone drops the companion half: its calendar table is not created and its
            // fund rows are absent.
            DataSet local = Run(Data, true, View("LookUpID", 1), View("LookUpID"), "2030-01-01");
            // Insurer 0 with ShowLicData false still gives no companion calendar table.
            DataSet companionOff = Run(Data, false, View("LookUpID", 0), View("LookUpID"), "2030-01-01");

            Assert.Equal(new[] { "SUN-300" }, Cells(lapsed.Tables["outputData"], "PoliNumb"));
            Assert.Empty(lapsed.Tables["PremiumCalendarDataVMPro"].Rows);
            // With CashFlowDate 2030-01-01 the SUN-200 flow of 2028-01-10 drops out, while the
            // first test's 2026-01-01 kept it.
            Assert.Equal(new[] { "SUN-100|2035-06-15", "SUN-200|2038-01-10" }, Cells(local.Tables["CashFlowData"], "PoliNumb", "CashFlowDate"));
            Assert.False(local.Tables.Contains("PremiumCalendarDataVMPro"));
            Assert.DoesNotContain("LIC", Cells(local.Tables["REFundValuationData"], "InsuShorName"));
            Assert.False(companionOff.Tables.Contains("PremiumCalendarDataVMPro"));
        }
    }
}
