/*
 * Tests ProductFactSheet through Run, which always passes the same brochure and decrypted path
 * names together with the chosen product and insurer views. The tests check product 1's fact sheet
 * under a German culture, how product 2's cash flow rules merge user and default rows, and that
 * filters matching nothing give a data set with no tables.
 */
using System.Data;
using System.Globalization;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class ProductFactSheetTests
    {
        /// <summary>
        /// The rate 99 falls in an ended period, and the first test expects
        /// PremiumAllocationCharges to leave it out.
        /// </summary>
        private const string ExpiredCharge = "INSERT INTO UXPremAllocChar (ProdID, CharStarDate, CharEndDate, AlloChar) VALUES (1, '1990-01-01', '1999-12-31', 99);";

        private static DataSet Run(DataLib dataLib, DataView products, DataView insurers)
        {
            return new ProductFactSheet(dataLib).ProcessReportData(Parameters("BrochurePath", "brochures", "DecryptedPath", "decrypted",
                "TempProductTable", products, "TempInsurerTable", insurers));
        }

        [Fact]
        public void FactSheetOfTheChosenProduct()
        {
            DataLib dataLib = Create(Data + ExpiredCharge);
            // Taken before the run so the test can check afterwards that the report left it
            // closed.
            IDbConnection connection = dataLib.GetConnection();
            // A host with a German culture: the charge queries still write today's date as Jet reads it.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            DataSet data;
            try
            {
                // An insurer view with no rows does not filter product 1 out, as the later
                // assertions show.
                data = Run(dataLib, View("LookUpID", 1), View("LookUpID"));
            }
            finally
            {
                // Restored in finally so a failing run cannot leave other tests running under the
                // German culture.
                CultureInfo.CurrentCulture = culture;
            }

            // Cells joins the named columns of each row with a pipe, one string per row.
            Assert.Equal(new[] { "1|Sun Life Insurance|No|Yes|Always Same|growth.pdf" }, Cells(data.Tables["ProductData"], "ProdID", "InsuName", "JoinLifeAvai", "UnitLink", "TermPTSame", "BrocName"));
            Assert.Equal(new[] { "1|ULIP" }, Cells(data.Tables["ProductGroup"], "ProdID", "ProdGrouName"));
            Assert.Equal(new[] { "1|Sun Debt Fund|1", "1|Sun Equity Fund|1.35" }, Cells(data.Tables["FundData"], "ProdID", "FundName", "Charges"));
            Assert.Equal(new[] { "1|M|Monthly", "1|Y|Yearly" }, Cells(data.Tables["PremModesData"], "ProdID", "Mode", "ListFielText"));
            Assert.Equal(new[] { "1|ADB" }, Cells(data.Tables["RiderData"], "ProdID", "RideShorName"));
            // Only 2 and 5 remain, so the added expired row with 99 is dropped.
            Assert.Equal(new[] { "2", "5" }, Cells(data.Tables["PremiumAllocationCharges"], "AlloChar"));
            Assert.Equal(new[] { "1|60" }, Cells(data.Tables["PolicyAdminCharges"], "ProdID", "InitChar"));
            Assert.Equal(new[] { "30|1.2", "40|2.4" }, Cells(data.Tables["MortalityCharges"], "Age", "MaleChar"));
            // Product 1 yields no cash flow rows.
            Assert.Empty(data.Tables["CashFlowData"].Rows);
            Assert.Equal(ConnectionState.Closed, connection.State);
        }

        [Fact]
        public void UserCashFlowRowsOfARuleWinOverItsDefaultRows()
        {
            // Product 2 is the product with cash flow rules.
            DataSet data = Run(Create(Data), View("LookUpID", 2), View("LookUpID"));

            // One row per rule: rule 1 shows its User row in place of its default, while rules 2
            // and 3 keep their Default rows.
            Assert.Equal(new[]
            {
                "1|3|User|Multiple|10:25 year(s)|4 year(s) from commencement and thereafter every 4 year till 20 year(s)  maturity|12% of sum assured",
                "2|2|Default|Single|10:25 year(s)| On maturity|100% of sum assured (Compounding)",
                "3|4|Default|Multiple|10:25 year(s)|10 year(s) from commencement and thereafter every 5 year till  maturity|5% of sum assured"
            }, Cells(data.Tables["CashFlowData"], "CashFlowRuleId", "CashFlowKey", "Source", "Frequency", "AppliesTo", "When", "HowMuch"));
        }

        [Fact]
        public void NoMatchingProductGivesAnEmptyDataSet()
        {
            // The first call chooses no product; the second chooses product 1 but filters on
            // insurer 2. Both return a data set with no tables at all, not empty tables.
            Assert.Empty(Run(Create(Data), View("LookUpID"), View("LookUpID", 2)).Tables);
            Assert.Empty(Run(Create(Data), View("LookUpID", 1), View("LookUpID", 2)).Tables);
        }
    }
}
