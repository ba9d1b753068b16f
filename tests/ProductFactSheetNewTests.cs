/*
 * Checks that ProductFactSheetNew, run against a database seeded with the Products script and
 * asked for product 1 only, returns eleven named tables that hold rows of that product alone. The
 * seed has two products and gives product 1 both an expired and a current row for some charges, so
 * the asserted values show which rows the report keeps.
 */
using System.Data;
using System.Linq;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.Report;
using Xunit;

namespace MIReportData.Tests
{
    public class ProductFactSheetNewTests
    {
        /// <summary>
        /// Product 2 is a health plan with its own feature, health, rider, fund and charge rows, so
        /// any of them leaking into the result fails the ProdID check; product 1 has two premium
        /// limits, yearly and monthly.
        /// </summary>
        private const string Products = @"
INSERT INTO UXInsuMast VALUES (1, 'Sun Life Insurance', 'SUN');
INSERT INTO UXProdMast (ProdID, InsuID, ProdName, ProdShorName, PlanDesc, MiniAge, MaxiAge) VALUES
  (1, 1, 'Growth Plan', 'GROW', 'unit linked', 18, 60), (2, 1, 'Health Plan', 'HLTH', 'health', 0, 65);
INSERT INTO UXProdFeat (ProdID, TaxBene, MatuBene) VALUES (1, '80C', 'fund value'), (2, '80D', 'none');
INSERT INTO UXProdFeatHealth (ProdID, Coverage) VALUES (2, 'family');
INSERT INTO UXProdGrouNameMapp VALUES (1, 12);
INSERT INTO UXRideMast VALUES (1, 'ADB', 'Accidental death'), (2, 'CI', 'Critical illness');
INSERT INTO UXProdRideMapp VALUES (1, 1), (2, 2);
INSERT INTO UXFundMast (FundID, InsuID, FundShorName) VALUES (1, 1, 'EQ'), (2, 1, 'DEBT');
INSERT INTO UXFundManaChar (FundID, ProdID, CharStarDate, CharEndDate, Charges) VALUES
  (1, 1, '2000-01-01', '2099-12-31', 1.35), (1, 1, '1990-01-01', '1999-12-31', 2.5), (2, 2, '2000-01-01', '2099-12-31', 1.0);
INSERT INTO UXPremAllocChar (ProdID, CharStarDate, CharEndDate, TermFrom, AlloChar) VALUES
  (1, '2000-01-01', '2099-12-31', 10, 5), (1, '1990-01-01', '1999-12-31', 10, 9), (2, '2000-01-01', '2099-12-31', 5, 3);
INSERT INTO UXPoliAdmiChar (ProdID, CharStarDate, CharEndDate, InitChar) VALUES
  (1, '2000-01-01', '2099-12-31', 60), (2, '2000-01-01', '2099-12-31', 40);
INSERT INTO UXProdPremLimi VALUES (1, 'Y', 12000, 500000), (1, 'M', 1000, 40000), (2, 'Y', 5000, 90000);
";

        [Fact]
        public void ChosenProductGetsItsOwnRowsAndTheChargesInForceToday()
        {
            ProcessParameters parameters = new ProcessParameters();
            // A one-row view with a LookUpID column of 1 chooses product 1.
            parameters.Add("TempProductTable", ReportDatabase.View("LookUpID", 1));

            DataSet data = new ProductFactSheetNew(ReportDatabase.Create(Products)).ProcessReportData(parameters);

            // Order matters here; HealthFeatureData is still returned, and it must be empty
            // because product 1 has no health row.
            Assert.Equal(new[] { "ProductData", "FeatureData", "HealthFeatureData", "RiderData", "FundManagementCharges", "PremiumAllocationCharges", "PolicyAdminCharges", "OtherCharges", "BenefitData", "TermsData", "BoundaryData" }, data.Tables.Cast<DataTable>().Select(t => t.TableName));
            foreach (DataTable table in data.Tables)
            {
                // Convert.ToInt64 lets the check pass whatever integer type each table's ProdID
                // column has.
                Assert.All(table.Rows.Cast<DataRow>(), row => Assert.Equal(1L, System.Convert.ToInt64(row["ProdID"])));
            }
            DataRow product = Assert.Single(data.Tables["ProductData"].Rows.Cast<DataRow>());
            Assert.Equal("Sun Life Insurance", product["InsuName"]);
            Assert.True((bool)product["IsULIPPlan"]);
            Assert.False((bool)product["IsHealthPlan"]);
            Assert.Equal("80C", Assert.Single(data.Tables["FeatureData"].Rows.Cast<DataRow>())["TaxBene"]);
            Assert.Equal("Accidental death", Assert.Single(data.Tables["RiderData"].Rows.Cast<DataRow>())["RideName"]);
            // The seed has 2.5 in an ended period and 1.35 in the current one, so the expired rate
            // is dropped.
            Assert.Equal(1.35, Assert.Single(data.Tables["FundManagementCharges"].Rows.Cast<DataRow>())["Charges"]);
            // Likewise 5 is current and 9 has expired.
            Assert.Equal(5.0, Assert.Single(data.Tables["PremiumAllocationCharges"].Rows.Cast<DataRow>())["AlloChar"]);
            Assert.Equal(60.0, Assert.Single(data.Tables["PolicyAdminCharges"].Rows.Cast<DataRow>())["InitChar"]);
            DataRow boundary = Assert.Single(data.Tables["BoundaryData"].Rows.Cast<DataRow>());
            // Product 1 has limits of 12000 yearly and 1000 monthly, yet only one boundary row
            // comes back, carrying the yearly minimum.
            Assert.Equal(12000.0, boundary["MiniPrem"]);
            // The age bound comes from the product master row and is read back as a long.
            Assert.Equal(60L, boundary["MaxiAge"]);
        }
    }
}
