/*
 * Builds the product fact sheet as a DataSet by running Access-style SQL queries over one
 * connection. The selected product IDs come in as a DataView parameter. They are checked against
 * UXProdMast and written to a temp table in the database named by the TempDBPath setting. Every
 * section query then appends the same INNER JOIN on that temp table, so each table holds only the
 * selected products. Tables are added in a fixed order under fixed names. The finally block closes
 * the connection and clears both library fields, so an instance serves a single call.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.Data.OleDb;
using System.Data.SqlTypes;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    #region ProductFactSheetNew

    /// <summary>
    /// Report processor whose only entry point is ProcessReportData; it gets its data access from
    /// the DataLib passed to the constructor and creates its CommonLib inside each call.
    /// </summary>
    public class ProductFactSheetNew : Bralerio.Shared.Report.IProcessReportData
    {
        /// <summary>
        /// This report deals with Product FactSheet Reports
        /// </summary>

        /// <summary>
        /// Declare Private Variables
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLib = null;
        private CommonLib commonLib;
        private const string KEY = "DSSIPL";

        public ProductFactSheetNew(Bralerio.Shared.DataAccess.DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        enum ReportType : byte
        {
            Snapshot = 1,
            CompetitionTrack = 2,
        };

        /// <summary>
        /// Returns either an empty DataSet with no tables, when no product survives the check, or
        /// eleven tables from ProductData to BoundaryData, whose names callers use to find them.
        /// </summary>
        public System.Data.DataSet ProcessReportData(Bralerio.Shared.Report.ProcessParameters processParameters)
        {
            System.Data.DataSet reportDataSet;
            IDbConnection connection = null;
            string tempDataBasePath;
            string joinOpen = "";
            string sqlJoinExpression = "";
            string filter;
            DataTable productTable, featureTable, riderAvaiTable, fundTable, premTable, benTable, poliTable, boundaryTable, otherBenefitTable, otherChargesTable;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            try
            {
                connection = dataLib.GetConnection();
                commonLib = new CommonLib(dataLib);

                #region Parameters

                // Temp tables are addressed as [path].TempProductTable, so this setting must name
                // a database the connection can reach.
                tempDataBasePath = ConfigurationManager.AppSettings["TempDBPath"];

                // The parameter value must be a DataView, or the cast throws and the exception is
                // rethrown from the catch blocks.
                DataView tempProductTable = ((DataView)processParameters.Item("TempProductTable").Value);

                if (tempProductTable.Count > 0)
                {
                    // Stores the caller's LookUpID values in the temp table; the join below reads
                    // them back from its IDFld column.
                    filter = commonLib.CreateTempTable(connection, "[" + tempDataBasePath + "].TempProductTable", tempProductTable, "LookUpID");
                }
                
                builder.Length = 0;

                builder.Append("SELECT P.ProdID as LookUpID  FROM UXProdMast AS P ");

                // With no join, an empty selection picks every product: zero rows in means all of
                // UXProdMast out, while three IDs in come back as at most those three if they
                // exist in UXProdMast.
                if (tempProductTable.Count > 0) builder.Append(" INNER JOIN [" + tempDataBasePath + "].TempProductTable as B ON P.ProdID = B.IDFld ");

                // Replaces the caller's view with the checked ID list, so the counts tested below
                // refer to existing products only.
                tempProductTable = dataLib.GetDataTable(connection, builder.ToString(), "SelectedProducts").DefaultView;

                if (tempProductTable.Count > 0)
                {
                    // Writes the checked list under the same temp table name that
                    // sqlJoinExpression points at.
                    filter = commonLib.CreateTempTable(connection, "[" + tempDataBasePath + "].TempProductTable", tempProductTable, "LookUpID");

                    joinOpen = "(";
                    
                    // Every later query ends with this join on alias P, so each one must expose
                    // the product ID as P.ProdID.
                    sqlJoinExpression = " INNER JOIN [" + tempDataBasePath + "].TempProductTable as C ON P.ProdID = C.IDFld ";
                }

                reportDataSet = new System.Data.DataSet("FactSheetDataSet");

                // Returning here still runs finally, so the connection is closed and the fields
                // are cleared.
                if (tempProductTable.Count == 0) return reportDataSet;

                #endregion

                #region 1. Product Data
                // The builder is cleared before each section because it is reused for every query.
                builder.Length = 0;
                builder.Append("SELECT P.ProdID, P.InsuID, P.ProdName, I.InsuName, P.ProdCode, P.ProdShorName, ");
                // Each flag is 1 when the matching LEFT JOIN found a row, meaning a group 12
                // mapping or a health feature row, and 0 when it found none.
                builder.Append("P.StarDate, P.InForce, P.EffeDate, PB.BrocName, IIf(IsNull(G.ProdID), 0, 1) AS IsULIPPlan, IIf(IsNull(H.ProdID), 0, 1) AS IsHealthPlan ");
                // Jet needs multiple joins nested in parentheses, and the trailing temp table join
                // is appended outside them.
                builder.Append("FROM ((((UXProdMast AS P INNER JOIN spGetFilteredInsurer AS I ON I.InsuID = P.InsuID) ");
                builder.Append("LEFT JOIN UXProdBrocMast PB ON P.ProdID = PB.ProdID)");
                builder.Append("LEFT JOIN UXProdGrouNameMapp G ON (G.ProdID = P.ProdID AND G.ProdGrouID = 12)) ");
                builder.Append("LEFT JOIN UXProdFeatHealth H ON P.ProdID= H.ProdID) ");
                builder.Append(sqlJoinExpression);

                productTable = dataLib.GetDataTable(connection, builder.ToString(), "ProductData");

                // Clone copies only the schema, so the two flag columns can still change type
                // here; a DataColumn's type cannot change once the table holds data.
                DataTable clonedTempTable = productTable.Clone();
                clonedTempTable.Columns["IsULIPPlan"].DataType = typeof(bool);
                clonedTempTable.Columns["IsHealthPlan"].DataType = typeof(bool);

                foreach (DataRow nRow in productTable.Rows)
                {
                    // ImportRow moves each row into the bool columns, turning 0 into false and 1
                    // into true.
                    clonedTempTable.ImportRow(nRow);
                }
                reportDataSet.Tables.Add(clonedTempTable);
                #endregion

                #region 2. Feature Data
                builder.Length = 0;
                // RideAvai is an empty string on every row of this query; the rider rows come back
                // separately in RiderData.
                builder.Append("SELECT P.ProdID, '' AS [RideAvai], F.TaxBene, P.PlanDesc ");
                builder.Append("FROM (UXProdMast P LEFT JOIN UXProdFeat F ON P.ProdID = F.ProdID) ");
                builder.Append(sqlJoinExpression);
                featureTable = dataLib.GetDataTable(connection, builder.ToString(), "FeatureData");
                reportDataSet.Tables.Add(featureTable);
                #endregion

                #region 3. Health Feature
                builder.Length = 0;

                builder.Append("SELECT P.ProdID, H.Coverage,H.FamiCove, H.PlanType, H.CIC, H.HospCove, H.HospCoveCond, ");
                builder.Append("H.ICUBene, H.CoveCont, H.TPDCove,H.SurgBene, H.PrePostHospCove, H.CoPay, ");
                builder.Append("H.HealthCheckup,H.OtheBene,H.CompSpecFeat ");
                builder.Append("FROM (UXProdMast P LEFT JOIN UXProdFeatHealth H ON P.ProdID= H.ProdID) ");
                builder.Append(sqlJoinExpression);
                // The local variable is reused, but FeatureData is already in the DataSet, so only
                // the new table is affected.
                featureTable = dataLib.GetDataTable(connection, builder.ToString(), "HealthFeatureData");
                reportDataSet.Tables.Add(featureTable);

                #endregion

                #region 4. Riders
                builder.Length = 0;

                builder.Append("SELECT P.ProdID, P.RideID, R.RideShorName, R.RideName ");
                // Here alias P is the mapping table UXProdRideMapp, which carries the ProdID that
                // the appended join needs.
                builder.Append("FROM (UXRideMast AS R INNER JOIN UXProdRideMapp AS P ON R.RideID = P.RideID)");
                builder.Append(sqlJoinExpression);

                riderAvaiTable = dataLib.GetDataTable(connection, builder.ToString(), "RiderData");
                reportDataSet.Tables.Add(riderAvaiTable);
                #endregion

                #region 5. Fund Management Charges
                builder.Length = 0;

                builder.Append("SELECT P.ProdID,F.FundShorName, P.Charges ");
                // P is UXFundManaChar here, so the temp table join filters on the charge row's
                // ProdID.
                builder.Append("FROM (UXFundMast F INNER JOIN UXFundManaChar P ON P.FundID = F.FundID) ");
                builder.Append(sqlJoinExpression);
                // Today's date goes in as a Jet #date# literal, with the month as an
                // invariant-culture abbreviation so day and month cannot be swapped. Only charge
                // rows whose start and end dates span today are kept.
                builder.Append(" WHERE #" + DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# BETWEEN P.CharStarDate AND P.CharEndDate");
                

                fundTable = dataLib.GetDataTable(connection, builder.ToString(), "FundManagementCharges");
                reportDataSet.Tables.Add(fundTable);
                #endregion

                #region 6. Premium Allocation Charges
                builder.Length = 0;

                builder.Append("SELECT P.ProdID,CharStarDate,CharEndDate,PremFrom,PremTo, TermFrom,TermTo,PPTFrom,PPTTo,");
                builder.Append("PoliYearFrom,PoliYearTo,PC.Mode,PC.PaymMode,AlloChar,Unit ");
                builder.Append("FROM (UXProdMast P LEFT JOIN UXPremAllocChar PC ON P.ProdID = PC.ProdID) ");
                builder.Append(sqlJoinExpression);
                // This WHERE filters on PC columns after a LEFT JOIN, so a product with no charge
                // row in effect today is dropped, because NULL dates fail BETWEEN.
                builder.Append(" WHERE #" + DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# BETWEEN PC.CharStarDate AND PC.CharEndDate ");
                // Rows are sorted by product and then by each band's lower and upper limit, so
                // bands of one product are listed together.
                builder.Append("ORDER BY PC.ProdID, PC.TermFrom, PC.TermTo, PC.PPTFrom, PC.PPTTo, PC.PremFrom, PC.PremTo, PC.PoliYearFrom, PC.PoliYearTo");

                premTable = dataLib.GetDataTable(connection, builder.ToString(), "PremiumAllocationCharges");
                reportDataSet.Tables.Add(premTable);
                #endregion

                #region 7. Policy Admin Charges
                builder.Length = 0;

                builder.Append("SELECT P.ProdID,CharStarDate,CharEndDate,PC.Mode,PC.PaymMode,TermFrom,TermTo,PPTFrom,PPTTo,SumFrom,SumTo,");
                builder.Append("PremFrom,PremTo,InitCharFromMont,InitCharToMont,InitChar,InitCharUnit,IncrMode,IncrRate,IncrUnit,NotExceTo ");
                builder.Append("FROM (UXProdMast P LEFT JOIN UXPoliAdmiChar PC ON P.ProdID = PC.ProdID) ");
                builder.Append(sqlJoinExpression);
                // As with premium allocation, products without an admin charge row in effect today
                // do not appear.
                builder.Append(" WHERE #" + DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# BETWEEN PC.CharStarDate AND PC.CharEndDate ");
                builder.Append("ORDER BY PC.ProdID, PC.TermFrom, PC.TermTo, PC.PPTFrom, PC.PPTTo, PC.SumFrom, PC.SumTo, PC.PremFrom, PC.PremTo, PC.InitCharFromMont, PC.InitCharToMont");
               

                poliTable = dataLib.GetDataTable(connection, builder.ToString(), "PolicyAdminCharges");
                reportDataSet.Tables.Add(poliTable);
                #endregion

                #region 8. Other Charges
                builder.Length = 0;

                builder.Append("SELECT P.ProdID, U.GuarChar, U.SurrChar, U.MiscChar ");
                builder.Append("FROM (UXProdMast P LEFT JOIN UXProdFeatULIP U ON P.ProdID = U.ProdID) ");
                builder.Append(sqlJoinExpression);
                otherChargesTable = dataLib.GetDataTable(connection, builder.ToString(), "OtherCharges");
                reportDataSet.Tables.Add(otherChargesTable);
                #endregion

                #region 9. Benefit Data
                builder.Length = 0;
                builder.Append("SELECT P.ProdID, F.MatuBene,F.AnnuOpti,U.CommOfFund,U.OpenMarkOpti,F.DeatBene ");
                // BonuPayoutStru is always an empty string in this query.
                builder.Append(",F.SurviBene, F.LoyaAddi,U.AddiAlloOfUnit,F.BonusGA,F.Loan,'' AS BonuPayoutStru, ");
                builder.Append("F.Surrender,F.PartWith,F.CoveContOpti,U.TopUp,U.Swtiches,F.IncrDecrPrem,F.IncrDecrSum  ");
                builder.Append("FROM ((UXProdMast AS P LEFT JOIN UXProdFeat F ON P.ProdID = F.ProdID) ");
                builder.Append("LEFT JOIN UXProdFeatULIP U ON P.ProdID= U.ProdID) ");
                builder.Append(sqlJoinExpression);

                benTable = dataLib.GetDataTable(connection, builder.ToString(), "BenefitData");
                reportDataSet.Tables.Add(benTable);
                #endregion

                #region 10. Other Benefit Data
                builder.Length = 0;
                builder.Append("SELECT P.ProdID, F.FreeLookPeri,F.WaitPeri,");
                builder.Append("F.SurvPeri,F.AnnuReneDisc,F.BonusGA,F.PreExisCove ");
                builder.Append("FROM (UXProdMast AS P LEFT JOIN UXProdFeat F ON P.ProdID = F.ProdID) ");
                builder.Append(sqlJoinExpression);

                // This table is stored as TermsData, not as other benefit data, and callers must
                // look it up by that name.
                otherBenefitTable = dataLib.GetDataTable(connection, builder.ToString(), "TermsData");
                reportDataSet.Tables.Add(otherBenefitTable);
                #endregion

                #region 11. Boundaries
                builder.Length = 0;
                builder.Append("SELECT P.ProdID, P.MiniAge,P.MaxiAge,P.MiniMatuAge, P.MaxiMatuAge,F.VestAge, ");
                builder.Append("P.MiniSum, P.MaxiSum,P.MiniTerm,P.MaxiTerm,L.MiniPrem,P.MiniPPT, P.MaxiPPT, L.MaxiPrem,P.ModeAllo,F.MediRequ ");
                builder.Append("FROM ((UXProdMast AS P LEFT JOIN UXProdFeat F ON P.ProdID = F.ProdID) ");
                // Because Mode = 'Y' sits in the join condition and not in a WHERE clause,
                // products without such a premium limit row are still kept, with null MiniPrem and
                // MaxiPrem.
                builder.Append("LEFT JOIN UXProdPremLimi L ON (P.ProdID = L.ProdID AND L.Mode = 'Y')) ");
                builder.Append(sqlJoinExpression);

                boundaryTable = dataLib.GetDataTable(connection, builder.ToString(), "BoundaryData");
                reportDataSet.Tables.Add(boundaryTable);
                #endregion
            
            }
            catch (OleDbException SQLDBException)
            {
                throw SQLDBException;
            }
            catch (System.Exception MainException)
            {
                throw MainException;
            }
            finally
            {
                // This runs on success, on the early return and on failure, so the connection
                // never stays open after the call.
                if (connection != null)
                    connection.Close();
                // After these lines a second call on the same instance would find dataLib null.
                dataLib = null;
                commonLib = null;
            }
            return reportDataSet;
        }
    }
    #endregion
}
