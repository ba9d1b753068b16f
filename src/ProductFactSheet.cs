/*
 * Builds product fact sheet data by resolving a selection of products, insurers or both into one
 * product list held in a temp table. Every later query joins that table through the shared
 * productJoin fragment. The queries add product details, product groups, funds, premium modes,
 * extra fields, riders and three kinds of charges in force today, each as a separate table of one
 * DataSet. Cash flows are gathered rule by rule into a locally built table, taking a rule's user
 * rows when it has any and its default rows otherwise. A separate helper decrypts named brochure
 * files from one folder into another.
 */
using System;
using System.Configuration;
using System.Data;
using System.Text;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.IO;



namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// Builds the fact sheet data of the selected products or insurers.
    /// </summary>
    public class ProductFactSheet : IProcessReportData
    {

        # region Private Properties

        /// <summary>
        /// Set only by the DataLib constructor and cleared when ProcessReportData finishes, so each
        /// instance serves one call and a new instance is needed for each report.
        /// </summary>
        Bralerio.Shared.DataAccess.DataLib dataLib;
        private CommonLib commonLib;
        /// <summary>
        /// Key passed to DecryptFile256 for every brochure the helper decrypts.
        /// </summary>
        private const string KEY = "YOUR_BROCHURE_KEY";

        private enum ReportType : byte
        {
            Snapshot = 1,
            CompetitionTrack= 2
        }

        #endregion

        #region Constructors

        public ProductFactSheet()
        {

        }

        public ProductFactSheet(DataLib dataLibrary)
        {

            dataLib = dataLibrary;
        }

        #endregion

        #region IProcess Interface Impelementation

        /// <summary>
        /// Returns a DataSet named FactSheetDataSet. When the resolved product list is empty, it
        /// comes back with no tables. Otherwise it holds ProductData, ProductGroup, FundData,
        /// PremModesData, ProdAddiInfoData, RiderData, the three charge tables and CashFlowData, in
        /// that order.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet factSheetDataSet;
            DataView insurerView = new DataView();
            IDbConnection conn = null;
            string tempDB;
            string prodTempTable = "";
            string joinOpen = "";
            string productJoin = "";
            DataTable factSheetInfo;
            DataTable producGrouInfo, premiumModesInfo, productAddlnInfo, riderInfo, fundInfo, premiumAllocationChargeTable;
            DataTable policyAdminChargeTable, mortalityChargeTable, cashFlowRuleIDTable, cashFlowTable = null, userCashFlowTable;
            StringBuilder queryFactSheet = new StringBuilder();
            string brochurePath = "";
            string decryptedPath = "";
            try
            {
                conn = dataLib.GetConnection();
                commonLib = new CommonLib(dataLib);
                tempDB = ConfigurationManager.AppSettings["TempDBPath"];
                // ToString on a missing value throws, and the catch below wraps it, so both path
                // parameters must be supplied.
                brochurePath = processParameters.Item("BrochurePath").Value.ToString();
                decryptedPath = processParameters.Item("DecryptedPath").Value.ToString();
                // Both views are read without a null check, so callers must pass them, even if
                // empty; a null view throws and is wrapped.
                DataView dvProds = (DataView)processParameters.Item("TempProductTable").Value;
                if (dvProds.Count > 0)
                {
                    // First pass: the raw selections become temp tables only so that the resolving
                    // query below can join them.
                    prodTempTable = commonLib.CreateTempTable(conn, "[" + tempDB + "].TempProductTable", dvProds, "LookUpID");
                }
                insurerView = (DataView)processParameters.Item("TempInsurerTable").Value;
                if (insurerView.Count > 0)
                {
                    prodTempTable = commonLib.CreateTempTable(conn, "[" + tempDB + "].TempInsurerTable", insurerView, "LookUpID");
                }
              
                queryFactSheet.Length = 0;

                // Bracket rule: the "(" opened here is closed by the insurer join when it exists,
                // otherwise by the " )" appended below. A product-only filter therefore puts its
                // join outside the brackets.
                queryFactSheet.Append("SELECT P.ProdID as LookUpID  FROM (UXProdMast AS P ");
                // Traced text: with insurers only, the FROM clause is (UXProdMast AS P INNER JOIN
                // ...TempInsurerTable as C ON P.InsuID = C.IDFld ). With products only, it is
                // (UXProdMast AS P INNER JOIN ...TempProductTable as B ON P.ProdID = B.IDFld ).
                // With both, the insurer join sits inside the brackets and the product join
                // follows them, returning only the selected products of the selected insurers.
                if (insurerView.Count > 0)
                    queryFactSheet.Append(" INNER JOIN [" + tempDB + "].TempInsurerTable as C ON P.InsuID = C.IDFld ) ");
                if (dvProds.Count > 0)
                    queryFactSheet.Append(" INNER JOIN [" + tempDB + "].TempProductTable as B ON P.ProdID = B.IDFld ");
                // With neither selection the query has no join and returns every product in
                // UXProdMast, which then becomes the filter.
                if (!(insurerView.Count > 0)) queryFactSheet.Append(" )");

                // dvProds now holds the resolved product IDs rather than the caller's view, and
                // every later Count test uses this result.
                dvProds = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "SelectedProducts").DefaultView;
                
                if (dvProds.Count > 0)
                {
                    // CreateTempTable is called again with the same table name, now with the
                    // resolved IDs, and productJoin below refers to that name.
                    prodTempTable = commonLib.CreateTempTable(conn, "[" + tempDB + "].TempProductTable", dvProds, "LookUpID");
                    joinOpen = "(";
                    // productJoin is appended to every later query. Until this line runs it stays
                    // empty, and the queries would then return all products.
                    productJoin = " INNER JOIN [" + tempDB + "].TempProductTable as C ON P.ProdID = C.IDFld ";
                }            

                factSheetDataSet = new DataSet("FactSheetDataSet");
                // Together these two tests return a DataSet with no tables whenever resolution
                // found no product, whatever the insurer view held; finally still closes the
                // connection.
                if (insurerView.Count > 0 && dvProds.Count == 0) return factSheetDataSet;
                if (insurerView.Count == 0 && dvProds.Count == 0) return factSheetDataSet;

                //The Product Information
                queryFactSheet.Length = 0;
                // IIf turns the Boolean flags into Yes/No or Always Same/Not Same text.
                // ProductCategory and MinPremCeasAge are constant placeholders ('' and 0) that
                // keep those columns present.
                queryFactSheet.Append("SELECT P.ProdID, P.InsuID, P.ProdName, I.InsuName, P.ProdCode, P.ProdShorName, P.ProdGrouName,");
                queryFactSheet.Append(" P.ProdTypeCode, '' as ProductCategory, IIf(P.JoinLifeAvai = True, 'Yes', 'No') as JoinLifeAvai, iif(P.UnitLink, 'Yes', 'No') as UnitLink,");
                queryFactSheet.Append(" IIf( P.TermPTSame = True, 'Always Same', 'Not Same')as TermPTSame, P.InForce, P.EffeDate,");
                queryFactSheet.Append(" P.PlanDesc, P.MiniSum, P.MaxiSum, P.MiniTerm, P.MaxiTerm, P.MiniAge, P.MaxiAge, 0 as MinPremCeasAge,");
                queryFactSheet.Append(" P.PremCeasAge, P.MiniMatuAge, P.MaxiMatuAge, P.ModeAllo, P.ALB , ");
                queryFactSheet.Append(" F.Surrender , F.PartWith , F.Loan , F.MatuBene , F.BonusGA , F.DeatBene , F.TaxBene , F.LapsRule , F.GracPeri  , F.Exclusion , F.Others,PB.BrocName ");                
                                
                // The feature and brochure tables are left joined, so a product without them still
                // appears with nulls there; a product with several brochure rows appears once per
                // brochure.
                queryFactSheet.Append(" FROM (((UXInsuMast AS I INNER JOIN UXProdMast AS P ON I.InsuID = P.InsuID)");
                queryFactSheet.Append(" LEFT JOIN UXProdFeat F On P.ProdID =F.ProdID)"); 
                queryFactSheet.Append(" LEFT JOIN UXProdBrocMast PB On P.ProdID = PB.ProdID)");                
                // Every query names a ProdID-bearing table P so that this shared fragment's
                // P.ProdID resolves; the fragment goes after the bracketed FROM and before any
                // WHERE or ORDER BY.
                queryFactSheet.Append(productJoin);
                factSheetInfo = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "ProductData");
                factSheetDataSet.Tables.Add(factSheetInfo);
                                
                //The Product group Information
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.ProdID, G.ProdGrouName ");
                // Here P is the group mapping table, aliased P so that productJoin can filter it.
                queryFactSheet.Append("FROM (SXProdGrouMast G INNER JOIN UXProdGrouNameMapp P ON G.ProdGrouID = P.ProdGrouID)");
                queryFactSheet.Append(productJoin);
                producGrouInfo = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "ProductGroup");
                factSheetDataSet.Tables.Add(producGrouInfo);



                //The fund information
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.ProdID, P.FundID, F.FundName, '' AS FundDesc, M.CharStarDate,M.CharEndDate, ");
                queryFactSheet.Append("M.DebtMaxExpo,M.DebtMinExpo,M.EquiMaxExpo,M.EquiMinExpo,M.MoneMarkMaxExpo,M.MoneMarkMinExpo,M.Charges,M.Unit ");     
                queryFactSheet.Append("FROM ((UXFundMast F INNER JOIN UXProdFundMapp P ON F.FundID = P.FundID) ");
                // This uses the Jet derived-table syntax [ ... ]. AS M, and only charge rows whose
                // start and end dates bracket today are joined. The invariant culture keeps the
                // month abbreviation in English whatever the server culture.
                queryFactSheet.Append("LEFT JOIN [SELECT * FROM UXFundManaChar WHERE #" + System.DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# ");
                // The left join on both FundID and ProdID keeps a fund mapped to a product but
                // lacking a current charge row, with its M columns null.
                queryFactSheet.Append("BETWEEN CharStarDate AND CharEndDate]. AS M ON (P.FundID = M.FundID AND P.ProdID = M.ProdID))");
                queryFactSheet.Append(productJoin);
                fundInfo = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "FundData");
                factSheetDataSet.Tables.Add(fundInfo);


                //for premium modes
                queryFactSheet.Length = 0;
                queryFactSheet.Append(" SELECT P.ProdID, P.Mode, P.MiniPrem, P.MaxiPrem, M.ListFielText");
                // Mode labels come from the combo lookup rows described as 'Premium Modes'; the
                // inner join drops any limit row whose Mode has no matching lookup entry.
                queryFactSheet.Append(" FROM ( [SELECT A.BounColuText, A.ListFielText,A.Sequence ");
                queryFactSheet.Append(" FROM SXCombMast AS B INNER JOIN SXCombDeta AS A ON B.CombID = A.CombID");
                queryFactSheet.Append(" WHERE B.CombDesc = 'Premium Modes']. AS M INNER JOIN UXProdPremLimi AS P ON M.BounColuText = P.Mode)");
                queryFactSheet.Append(productJoin );
                // Sorting by the lookup's Sequence lists each product's modes in lookup order
                // rather than by mode code.
                queryFactSheet.Append(" ORDER BY P.ProdId,M.Sequence");
                premiumModesInfo = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "PremModesData");
                factSheetDataSet.Tables.Add(premiumModesInfo);                
                               
                //for Additional Info
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.AddiInfoID, P.ProdID, P.ColuName, P.DataType, P.MaxValu ");
                queryFactSheet.Append("FROM UXProdAddiInfo P");
                queryFactSheet.Append(productJoin);
                productAddlnInfo = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "ProdAddiInfoData");
                factSheetDataSet.Tables.Add(productAddlnInfo);

                //for Riders
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.ProdID, P.RideID, R.RideShorName, R.RideName ");
                queryFactSheet.Append("FROM (UXRideMast AS R INNER JOIN UXProdRideMapp AS P ON R.RideID = P.RideID)");
                queryFactSheet.Append(productJoin);
                riderInfo = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "RiderData");
                factSheetDataSet.Tables.Add(riderInfo);

                
                
                //Premium Allocation Charges 
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.ProdID,CharStarDate,CharEndDate,PremFrom,PremTo, TermFrom,TermTo,PPTFrom,PPTTo,");
                queryFactSheet.Append("PoliYearFrom,PoliYearTo,P.Mode,P.PaymMode,AlloChar,Unit ");
                // The product and insurer joins drop charge rows whose product or insurer record
                // is missing. For this charge table and the next two, only rows in force today are
                // kept, with both range ends inclusive.
                queryFactSheet.Append("FROM ((UXPremAllocChar P INNER JOIN UXProdMast PR ON P.ProdID = PR.ProdID)");
                queryFactSheet.Append("INNER JOIN UXInsuMast I ON PR.InsuID = I.InsuID) ");
                queryFactSheet.Append(productJoin);
                queryFactSheet.Append(" WHERE #" + System.DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# BETWEEN P.CharStarDate AND P.CharEndDate");
                premiumAllocationChargeTable = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "PremiumAllocationCharges");
                factSheetDataSet.Tables.Add(premiumAllocationChargeTable);

                //Policy Admin Charges 
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.ProdID,CharStarDate,CharEndDate,P.Mode,P.PaymMode,SumFrom,SumTo,PremFrom,PremTo,");
                queryFactSheet.Append("InitCharFromMont,InitCharToMont,InitChar,InitCharUnit,IncrMode,IncrRate,IncrUnit,NotExceTo ");
                queryFactSheet.Append("FROM ((UXPoliAdmiChar As P INNER JOIN UXProdMast AS PR ON P.ProdID = PR.ProdID)");
                queryFactSheet.Append("INNER JOIN UXInsuMast I ON PR.InsuID = I.InsuID) ");
                queryFactSheet.Append(productJoin);
                queryFactSheet.Append(" WHERE #" + System.DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# BETWEEN P.CharStarDate AND P.CharEndDate");
                policyAdminChargeTable = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "PolicyAdminCharges");
                factSheetDataSet.Tables.Add(policyAdminChargeTable);

                //Mortality Charges
                queryFactSheet.Length = 0;
                queryFactSheet.Append("SELECT P.ProdID,CharStarDate,CharEndDate,Age,P.PaymMode,MaleChar,FemaChar,");
                queryFactSheet.Append("SumAtRisk,Unit ");
                queryFactSheet.Append("FROM ((UXMortChar P INNER JOIN UXProdMast PR ON P.ProdID = PR.ProdID)");
                queryFactSheet.Append("INNER JOIN UXInsuMast I ON PR.InsuID = I.InsuID) ");
                queryFactSheet.Append(productJoin);
                // Besides the date test, mortality rows must carry Remark 'A'.
                queryFactSheet.Append(" WHERE P.Remark = 'A'");
                queryFactSheet.Append(" AND #" + System.DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "# BETWEEN P.CharStarDate AND P.CharEndDate");
                mortalityChargeTable = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "MortalityCharges");
                factSheetDataSet.Tables.Add(mortalityChargeTable);

                //Cashflow Rule MAster

                queryFactSheet.Length = 0;
                // Here P is the rule master, which has its own ProdId, so productJoin limits the
                // rules to the selected products.
                queryFactSheet.Append("SELECT P.CashFlowRuleId, P.CashFlowRuleName, P.ProdId ");
                queryFactSheet.Append("FROM SXProdCashFlowMast P " + productJoin);
                cashFlowRuleIDTable = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "CashFlowRuleID");

                // The table is built locally with a fixed schema because its rows come from two
                // different source queries.
                InitializeCashFlowTable(ref cashFlowTable);

                // Each rule takes one or two queries. A rule with any user rows contributes only
                // those, and a rule without them falls back to all its default rows, so the two
                // sources are never mixed within one rule.
                foreach (DataRow dr in cashFlowRuleIDTable.Rows)
                {
                    queryFactSheet.Length = 0;
                    // Type and Frequency are text derived from flags: CashFlowType 'G' gives
                    // Guaranteed and anything else Non-Guaranteed; CashFlowFreq 1 gives Multiple
                    // and anything else Single. AppliesTo joins the terms, so FromTerm 10 and
                    // ToTerm 20 give 10:20 year(s).
                    queryFactSheet.Append(" SELECT S.CashFlowRuleId, S.CashFlowRuleName, P.CashFlowKey, P.CashFlowDesc, IIf(P.CashFlowType='G','Guaranteed','Non-Guaranteed') AS Type,");
                    queryFactSheet.Append(" IIf(CashFlowFreq=1,'Multiple','Single') AS Frequency, CStr(P.FromTerm)+CStr(':')+CStr(P.ToTerm)+' year(s)' AS [AppliesTo],");
                    // For a multiple flow, When reads: from-year text, from-period description, '
                    // and thereafter every ', interval, ' year till ', up-to-year text, up-to
                    // description. A single flow gets only the from-year text and its description.
                    // Zero years and an interval of 1 print as blanks, so Intervals 3 gives every
                    // 3 year and Intervals 1 gives every  year.
                    queryFactSheet.Append(" IIf(CashFlowFreq=1, CStr(IIf(P.AmouReceFromYear=0,'',CStr(P.AmouReceFromYear)+' year(s) '))+");
                    queryFactSheet.Append(" (Select Description From vwSXCombData Where CombDesc = 'Cashflow Periods' and P.AmouReceFromYearOf = int(CombID))+");
                    queryFactSheet.Append(" ' and thereafter every '+CStr(IIf(P.Intervals=1,'',P.Intervals))+' year till '+IIf(CStr(P.AmouReceUptoYear)=0,'',");
                    // An up-to description whose first two characters trim to 'On' loses those two
                    // characters before it is appended.
                    queryFactSheet.Append(" CStr(P.AmouReceUptoYear)+' year(s) ')+(Select IIF( trim(Left(Description,2)) ='On',Right(Description, len(Description)-2)  , Description)");
                    queryFactSheet.Append(" From vwSXCombData Where  CombDesc = 'Cashflow Periods' and P.AmouReceUptoYearOf = int(CombID)),' '+");
                    queryFactSheet.Append(" CStr(CStr(IIf(P.AmouReceFromYear=0,'',CStr(P.AmouReceFromYear)+' year(s) ')))+");
                    queryFactSheet.Append(" (Select Description From vwSXCombData Where CombDesc = 'Cashflow Periods'  and ");
                    // HowMuch is AmtExpePer (blank when 0), then the description whose CombID
                    // matches AmtExpePerof, then ' (Compounding)' when IsComp is true.
                    queryFactSheet.Append(" P.AmouReceFromYearOf = int(CombID))) AS [When], CStr(IIf(P.AmtExpePer=0,'',P.AmtExpePer))+");
                    queryFactSheet.Append(" (Select Description From vwSXCombData Where CombDesc = 'Cashflow Amount' and");
                    queryFactSheet.Append(" P.AmtExpePerof = int(CombID))+CStr(IIf(IsComp=True,' (Compounding)','')) AS [HowMuch],");
                    queryFactSheet.Append(" P.AmouReceFromYear, P.AmouReceFromYearOf, CStr(P.AmouReceUptoYear) AS AmouReceUptoYear, P.AmouReceUptoYearOf,");
                    queryFactSheet.Append(" P.FromTerm, P.ToTerm, P.AmtExpePer, P.ProdID, P.Source");
                    queryFactSheet.Append(" FROM (SXProdCashFlowMast S INNER JOIN UXProdCashFlowUser P ON S.CashFlowRuleId=P.CashFlowRuleId)");                    
                    queryFactSheet.Append(productJoin);
                    // The rule ID is concatenated from the master row, so each pass fetches only
                    // that rule's rows.
                    queryFactSheet.Append(" WHERE S.CashFlowRuleId = " + dr["CashFlowRuleId"]?.ToString());

                    userCashFlowTable = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "UserCashFlowData");

                    if (userCashFlowTable.Rows.Count > 0)
                    {
                        //copy User CashFlow
                        foreach (DataRow dr1 in userCashFlowTable.Rows) { cashFlowTable.ImportRow(dr1); }

                    }
                    else
                    {

                        //Get Default
                        queryFactSheet.Length = 0;
                        // Same text as the user query, except that the rows come from
                        // UXProdCashFlowMast instead of UXProdCashFlowUser.
                        queryFactSheet.Append(" SELECT S.CashFlowRuleId, S.CashFlowRuleName, P.CashFlowKey, P.CashFlowDesc, IIf(P.CashFlowType='G','Guaranteed','Non-Guaranteed') AS Type,");
                        queryFactSheet.Append(" IIf(CashFlowFreq=1,'Multiple','Single') AS Frequency, CStr(P.FromTerm)+CStr(':')+CStr(P.ToTerm)+' year(s)' AS [AppliesTo],");
                        queryFactSheet.Append(" IIf(CashFlowFreq=1, CStr(IIf(P.AmouReceFromYear=0,'',CStr(P.AmouReceFromYear)+' year(s) '))+");
                        queryFactSheet.Append(" (Select Description From vwSXCombData Where CombDesc = 'Cashflow Periods' and P.AmouReceFromYearOf = int(CombID))+");
                        queryFactSheet.Append(" ' and thereafter every '+CStr(IIf(P.Intervals=1,'',P.Intervals))+' year till '+IIf(CStr(P.AmouReceUptoYear)=0,'',");
                        queryFactSheet.Append(" CStr(P.AmouReceUptoYear)+' year(s) ')+(Select IIF( trim(Left(Description,2)) ='On',Right(Description, len(Description)-2)  , Description)");
                        queryFactSheet.Append(" From vwSXCombData Where  CombDesc = 'Cashflow Periods' and P.AmouReceUptoYearOf = int(CombID)),' '+");
                        queryFactSheet.Append(" CStr(CStr(IIf(P.AmouReceFromYear=0,'',CStr(P.AmouReceFromYear)+' year(s) ')))+");
                        queryFactSheet.Append(" (Select Description From vwSXCombData Where CombDesc = 'Cashflow Periods'  and ");
                        queryFactSheet.Append(" P.AmouReceFromYearOf = int(CombID))) AS [When], CStr(IIf(P.AmtExpePer=0,'',P.AmtExpePer))+");
                        queryFactSheet.Append(" (Select Description From vwSXCombData Where CombDesc = 'Cashflow Amount' and");
                        queryFactSheet.Append(" P.AmtExpePerof = int(CombID))+CStr(IIf(IsComp=True,' (Compounding)','')) AS [HowMuch],");
                        queryFactSheet.Append(" P.AmouReceFromYear, P.AmouReceFromYearOf, CStr(P.AmouReceUptoYear) AS AmouReceUptoYear, P.AmouReceUptoYearOf,");
                        queryFactSheet.Append(" P.FromTerm, P.ToTerm, P.AmtExpePer, P.ProdID, P.Source");
                        queryFactSheet.Append(" FROM (SXProdCashFlowMast S INNER JOIN UXProdCashFlowMast P ON S.CashFlowRuleId=P.CashFlowRuleId)");
                        queryFactSheet.Append(productJoin);
                        queryFactSheet.Append(" WHERE S.CashFlowRuleId = " + dr["CashFlowRuleId"]?.ToString());
                        userCashFlowTable = dataLib.GetDataTable(conn, queryFactSheet.ToString(), "DWTCashFlowData");
                        //copy DWT CashFlow
                        foreach (DataRow dr2 in userCashFlowTable.Rows) { cashFlowTable.ImportRow(dr2); }

                    }      

                }

                // Added last; it holds rows for every rule the loop processed.
                factSheetDataSet.Tables.Add(cashFlowTable);

            }
            catch (System.Data.OleDb.OleDbException oldbExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("Oledb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ProductFactSheet.ProcessReportData() " + oldbExp.Message, oldbExp);
            }
            catch( System.SystemException exp )
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ProductFactSheet.ProcessReportData() " + exp.Message, exp);
            }
            finally
            {
                // Also runs after the early empty-result returns inside try.
                if (conn != null)
                    conn.Close();
                // Clearing dataLib ends this instance's use, since a later call would have no
                // DataLib.
                dataLib = null;
                commonLib = null;
                cashFlowRuleIDTable = null;
                userCashFlowTable = null;
            }

            return factSheetDataSet;
        }
        /// <summary>
        /// Takes the table by ref because it assigns a new DataTable to the caller's variable,
        /// replacing whatever it held with an empty CashFlowData table of eighteen typed columns.
        /// </summary>
        void InitializeCashFlowTable(ref DataTable cashFlowTable)
        {
            cashFlowTable = new DataTable("CashFlowData");
            cashFlowTable.Columns.Add("CashFlowRuleId", typeof(Int32));
            cashFlowTable.Columns.Add("CashFlowRuleName", typeof(String));
            cashFlowTable.Columns.Add("CashFlowKey", typeof(Int32));
            cashFlowTable.Columns.Add("CashFlowDesc", typeof(System.String));
            cashFlowTable.Columns.Add("Type", typeof(System.String));
            cashFlowTable.Columns.Add("Frequency", typeof(System.String));
            cashFlowTable.Columns.Add("AppliesTo", typeof(System.String));
            cashFlowTable.Columns.Add("When", typeof(System.String));
            cashFlowTable.Columns.Add("HowMuch", typeof(System.String));
            // The year and term columns are Byte, so they hold values from 0 to 255.
            cashFlowTable.Columns.Add("AmouReceFromYear", typeof(System.Byte));
            cashFlowTable.Columns.Add("AmouReceFromYearOf", typeof(System.Byte));
            cashFlowTable.Columns.Add("AmouReceUptoYear", typeof(System.Byte));
            cashFlowTable.Columns.Add("AmouReceUptoYearOf", typeof(System.Byte));
            cashFlowTable.Columns.Add("FromTerm", typeof(System.Byte));
            cashFlowTable.Columns.Add("ToTerm", typeof(System.Byte));
            cashFlowTable.Columns.Add("AmtExpePer", typeof(float));
            cashFlowTable.Columns.Add("ProdID", typeof(Int32));
            cashFlowTable.Columns.Add("Source", typeof(string));
        }

        #endregion
        /// <summary>
        /// Both folders first get a trailing backslash so that plain concatenation forms valid
        /// paths. Then, for each row, the file name comes from BrocName, any file of that name in
        /// the decrypted folder is deleted, and the brochure-folder copy is decrypted into it with
        /// KEY.
        /// </summary>
        void DecryptBrochureToView(DataRow[] selectedBrochures, string brochurePath, string decryptedPath)
        {
            string source = "";
            string dest = "";
            Bralerio.Shared.Security security = null;
            try
            {
                security = new Bralerio.Shared.Security();
                if (!brochurePath.EndsWith("\\"))
                    brochurePath = brochurePath + "\\";
                if (!decryptedPath.EndsWith("\\"))
                    decryptedPath = decryptedPath + "\\";

                foreach (DataRow dr in selectedBrochures)
                {
                    // A DBNull BrocName converts to an empty string, leaving dest equal to the
                    // folder path itself.
                    dest = decryptedPath + dr["BrocName"]?.ToString();
                    if (System.IO.File.Exists(dest))
                        System.IO.File.Delete(dest);

                    source = brochurePath + dr["BrocName"]?.ToString();
                    security.DecryptFile256(KEY, source, dest);
                }
            }
            catch
            {
                // Rethrows the original exception with its stack trace; only the finally step runs
                // on the way out.
                throw;
            }
            finally
            {
                security = null;
            }
        }
    }
}
