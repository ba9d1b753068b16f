/*
 * Builds the gain/loss report data from an Access (Jet SQL) database. ProcessReportDataEx routes a
 * method name either to GetGainLossData or to resetting the data source key. GetGainLossData reads
 * the report options from ProcessParameters and stages the selected customers, and optionally NAVs
 * up to a date, as temp tables on one open connection. It then runs three queries in turn and adds
 * each result to one DataSet: ledger transactions with their NAV and amount, the distinct
 * policy/fund pairs those transactions touch, and NAV history for those funds. The connection is
 * closed in finally whether or not a query fails.
 */
using System;
using System.Data;
using System.Text;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.VMGold;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// Keeps the DataLib given to its constructor and uses it for every connection and query, so
    /// all calls on one instance share that data source.
    /// </summary>
    internal class GainLossData
    {
        DataLib dataLibrary = null;

        internal GainLossData(DataLib datalib)
        {
            dataLibrary = datalib;
        }

        /// <summary>
        /// Matches methodName exactly. GetGainLossData returns the three-table set.
        /// RestoreConnection points dataLibrary back at DBSettings.DBSourceKey and returns null
        /// instead of data. Any other name throws the application's Exception.
        /// </summary>
        internal DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            switch (methodName)
            {
                case "GetGainLossData":
                    return GetGainLossData(processParameters);
                case "RestoreConnection":
                    dataLibrary.DataSourceKey = DBSettings.DBSourceKey;
                    return null;
                default:
                    throw new Bralerio.AppServices.Exception.Exception("Parameter missing or invalid, error occured in Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MFREClient.GainLoss.ProcessReportDataEx() ");
            }
        }

        /// <summary>
        /// The returned DataSet is named REGainLossDataSet and holds its tables in this order:
        /// REGainLossLedgerTable, UniqueFundPolicyData, RENavHistData. The temp tables live in the
        /// database at the TempDBPath setting, so each one must be created before the query that
        /// joins it runs.
        /// </summary>
        private DataSet GetGainLossData(ProcessParameters processParameters)
        {
            DataSet dsGainLoss = null;
            DataTable dtGainLoss = null;
            DataView dvCustomer = null;

            StringBuilder strbuild = new StringBuilder();
            StringBuilder strbuildJoin = new StringBuilder();
            StringBuilder strbuildInJoin = new StringBuilder();
            IDbConnection dbCon = null;

            CommonLib objCommon = null;
            DALCommon objDALCommon = null;

            string customerTmpTable = "";
            string currentDate = "";
            string upNavTemptbl = "";
            string upNavAsAt = "";
            string tmpDBpath = "";
            string strCondition = "";

            Boolean blnShowLicIC = false;
            Boolean blnTranDateUpTo = false;
            Boolean callByMail = false;
            Boolean blnCustomerExist = false;

            try
            {
                objCommon = new CommonLib(dataLibrary);
                dbCon = dataLibrary.GetConnection();
                // TempDBPath must be present in appSettings; if the key is missing, ToString
                // throws before any query runs.
                tmpDBpath = System.Configuration.ConfigurationManager.AppSettings["TempDBPath"].ToString();

                //Getting Customers Data
                dvCustomer = (DataView)processParameters.Item("TempCustomers").Value;
                // callByMail and ShowLicData are cast straight to bool, so both items must hold
                // booleans. callByMail picks the customer join key below: false matches customers
                // by member id, true by group id.
                callByMail = (bool)processParameters.Item("callByMail").Value;


                //Show Licom Data
                blnShowLicIC = (bool)processParameters.Item("ShowLicData").Value;

                // TranDate Check
                if (processParameters.Item("tranPeriodCheck") != null)
                {
                    // tranPeriodCheck is optional; when it is absent or false, the report runs up
                    // to today.
                    blnTranDateUpTo = Convert.ToBoolean(processParameters.Item("tranPeriodCheck").Value);
                }

                //Finding Currnet Date
                if (blnTranDateUpTo == true)
                {
                    // The cut-off date is written as a day, a three-letter invariant month name
                    // and a four-digit year. This puts a month name rather than a month number
                    // inside the # delimiters of the WHERE clauses below.
                    currentDate = Convert.ToDateTime(processParameters.Item("TranDateUpTo").Value).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    currentDate = DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }

                //Making Customer Query
                if (dvCustomer != null && dvCustomer.Count > 0)
                {
                    // The customer view is staged as a temp table keyed on its LookUpID column,
                    // and the SQL joins that table's Idfld column. A null or empty view skips the
                    // customer filter, so all customers are reported.
                    customerTmpTable = objCommon.CreateTempTable(dbCon, "[" + tmpDBpath + "].TempCustomer", dvCustomer, "LookUpID");
                    blnCustomerExist = true;
                }
                // DALCommon receives the licensed-data flag at construction, so it has to be
                // created after ShowLicData is read.
                objDALCommon = new DALCommon(dataLibrary, blnShowLicIC);

                //Generating Nav Upto Query
                if (processParameters.Item("NavUpTo").Value != null && Convert.ToBoolean(processParameters.Item("NavUpTo").Value) == true)
                {
                    // This runs only when NavUpTo is true. With a NavDateUpTo value, NAVs up to
                    // that date are staged in TempNavUpToData, and the third query reads them from
                    // the temp database.
                    if (processParameters.Item("NavDateUpTo").Value != null)
                    {
                        upNavAsAt = processParameters.Item("NavDateUpTo").Value.ToString();
                        objDALCommon.CreateTempNavUpToTable(dbCon, "TempNavUpToData", callByMail, upNavAsAt, currentDate, dvCustomer);
                        upNavTemptbl = "[" + tmpDBpath + "].TempNavUpToData";
                    }
                    else
                    {
                        // Without a date, and in the outer else below, any TempNavUpToData left
                        // from an earlier run is dropped, and the third query reads vwNAVLatest
                        // instead.
                        upNavAsAt = null;
                        objDALCommon.DropTempTable(dbCon, tmpDBpath, "TempNavUpToData");
                        upNavTemptbl = "vwNAVLatest";
                    }
                }
                else
                {
                    upNavAsAt = null;
                    objDALCommon.DropTempTable(dbCon, tmpDBpath, "TempNavUpToData");
                    upNavTemptbl = "vwNAVLatest";
                }

                // Generating Customer Query           

                if (blnCustomerExist == true)
                {
                    // strbuildJoin adds one opening parenthesis, which the trailing ')' in
                    // strbuildInJoin closes. This keeps Jet's nested join parentheses balanced
                    // when the customer join is inserted. Without customers, both builders stay
                    // empty.
                    if (callByMail == false)
                    {
                        strbuildJoin.Append("(");
                        strbuildInJoin.Append("INNER JOIN [" + tmpDBpath + "].tempCustomer TC ON P.MembID = TC.Idfld) ");
                    }
                    else
                    {
                        strbuildJoin.Append("(");
                        strbuildInJoin.Append("INNER JOIN [" + tmpDBpath + "].tempCustomer TC ON P.GrouID = TC.Idfld) ");
                    }
                }


                // Generate The Condition Statement
                strCondition = " WHERE V.TranDate <= #" + currentDate + "#";

                // Generating The SQL 
                strbuild.Append("SELECT P.GrouID,P.MembId, P.MembInde, P.GrouName, P.GrouCode, P.PoliKey, P.PoliNumb, P.MembFullName as MembName, ");
                strbuild.Append("P.HeadName,P.HeadAddr1 AS Addr1, P.HeadAddr2 AS Addr2, P.HeadAddr3 AS Addr3,P.HeadAddr4 AS Addr4 ,P.HeadCity AS City, ");
                strbuild.Append("P.HeadPinCode AS PinCode, P.HeadDefaLandLine AS DefaLandLine, P.HeadDefaMobi AS DefaMobi, P.HeadBusiEmai AS BusiEmai, ");
                strbuild.Append("V.FundId, P.InsuShorName & ' - ' & V.FundShorName AS FundName, V.TranDate, V.TranTypeId, V.TranID, V.Units, V.CBUnits, P.InsuShorName, P.InsuID, ");
                // A transaction with no UXNAVHist row for its fund on its transaction date falls
                // back to a NAV of 10. TranAmount multiplies the units by that NAV, so 25 units
                // with no matching row give 250.
                strbuild.Append("V.Remarks As Remark, IIf(IsNull(N.NAV), 10, N.NAV) AS TranNAV, (V.Units * TranNAV) as TranAmount ");
                // The FROM clause nests subquery V (transactions, their details and fund names)
                // inside joins to vwPolicyDetails, the optional customer table and the NAV
                // history. Each join is wrapped in parentheses, as Jet requires for more than two
                // tables.
                strbuild.Append("FROM ((" + strbuildJoin);
                strbuild.Append("(SELECT T.PoliKey,D.FundId, F.FundShorName, T.TranDate, T.TranTypeId, T.TranID, D.Units,D.CBUnits,D.Remarks ");
                strbuild.Append("FROM (UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID)");
                strbuild.Append("INNER JOIN UXFundMast F ON F.FundId = D.FundId) AS V ");
                strbuild.Append("INNER JOIN vwPolicyDetails AS P ON V.PoliKey = P.PoliKey)");
                
                if (blnCustomerExist == true)
                    strbuild.Append(strbuildInJoin);
                // The LEFT JOIN keeps transactions that have no NAV row, which is what lets the
                // IIf fallback to 10 apply.
                strbuild.Append("LEFT JOIN UXNAVHist AS N ON (V.FundId = N.FundId AND V.TranDate = N.NavDate))");
                strbuild.Append(strCondition);

                if (blnShowLicIC == true)
                {
                    // The licensed SELECT is joined on with UNION, so its columns must match the
                    // first SELECT in count and order. Rows repeated across both halves appear
                    // only once.
                    strbuild.Append(" UNION ");
                    strbuild.Append("SELECT P.GrouID,P.MembId, P.MembInde, P.GrouName, P.GrouCode, P.PoliKey, P.PoliNumb, P.MembFullName as MembName, ");
                    strbuild.Append("P.HeadName,P.HeadAddr1 AS Addr1, P.HeadAddr2 AS Addr2, P.HeadAddr3 AS Addr3,P.HeadAddr4 AS Addr4 ,P.HeadCity AS City, ");
                    strbuild.Append("P.HeadPinCode AS PinCode, P.HeadDefaLandLine AS DefaLandLine, P.HeadDefaMobi AS DefaMobi, P.HeadBusiEmai AS BusiEmai,");
                    strbuild.Append("V.FundId, P.InsuShorName & ' - ' & V.FundShorName AS FundName, V.TranDate, ");
                    // Licensed transaction types are remapped to this ledger's codes: 6 becomes 5,
                    // 5 and 4 become 3, 3 becomes 4, and any other code passes through unchanged.
                    strbuild.Append("IIf(V.TranTypeId = '6', '5', IIf(V.TranTypeId = '5', '3', IIf(V.TranTypeId = '4', '3', IIf(V.TranTypeId = '3', '4', V.TranTypeId)))) AS TranTypeId, ");
                    strbuild.Append("V.TranID, V.NumbOfUnits, V.CBUnits, P.InsuShorName, P.InsuID, '' As Remark, ");
                    strbuild.Append("IIf(IsNull(N.NAV), 10, N.NAV) AS TranNAV, (V.NumbOfUnits * TranNAV) as TranAmount ");
                    strbuild.Append("FROM ((" + strbuildJoin);
                    // Closing units come from ULUlipStat's closing balance for the policy and
                    // fund, and licensed funds are matched through UXFundMast.VMProFundId.
                    strbuild.Append("(SELECT T.PolicyNo,F.FundId, F.FundShorName, T.TranDate, T.TranTypeId, T.TranID, T.NAV, T.NumbOfUnits,S.UnitClosBala as [CBUnits] ");
                    strbuild.Append("FROM (ULUlipTran AS T INNER JOIN ULUlipStat S ON (T.PolicyNo = S.PolicyNo AND T.FundId = S.FundId)) ");
                    strbuild.Append("INNER JOIN UXFundMast F ON F.VMProFundId = T.FundId) AS V ");
                    strbuild.Append("INNER JOIN vwLicPolicyDetails AS P ON V.PolicyNo = P.PoliNumb)");
                    if (blnCustomerExist == true)
                        strbuild.Append(strbuildInJoin);
                    strbuild.Append("LEFT JOIN UXNAVHist AS N ON (V.FundId = N.FundId AND V.TranDate = N.NavDate))");
                    strbuild.Append(strCondition);
                    // The ORDER BY of a UNION names output columns, so FundId is unqualified here,
                    // while the single-query form below uses V.FundId.
                    strbuild.Append(" ORDER BY TranID, FundId");
                }
                else
                {
                    strbuild.Append(" ORDER BY TranID, V.FundId");
                }


                //Passing The SQL
                dtGainLoss = dataLibrary.GetDataTable(strbuild.ToString(), "REGainLossLedgerTable");
                // The ledger table goes in first; the later results are appended to the same set
                // in query order.
                dsGainLoss = new DataSet("REGainLossDataSet");
                dsGainLoss.Tables.Add(dtGainLoss);

                // Generating SQL For Current Period Nav Balance

                strbuild.Length = 0;

                // strbuild was cleared by setting its length to 0. The same cut-off now applies to
                // T.TranDate, because this query reads the transaction table directly rather than
                // subquery V.
                strCondition = " WHERE T.TranDate <= #" + currentDate + "#";

                strbuild.Append("SELECT DISTINCT P.PoliKey, F.FundID ");
                strbuild.Append("FROM ((((UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID) ");
                strbuild.Append("INNER JOIN UXFundMast AS F ON D.FundId = F.FundID) ");
                strbuild.Append("INNER JOIN UXPolicy AS P ON T.PoliKey = P.PoliKey) ");
                // UCGrouDeta supplies the member's group id, so the callByMail join below can
                // match customers by group.
                strbuild.Append("INNER JOIN UCGrouDeta AS M ON M.MembId = P.MembId) ");

                if (blnCustomerExist == true)
                {
                    if (callByMail == false)
                        strbuild.Append("INNER JOIN [" + tmpDBpath + "].tempCustomer TC ON P.MembID = TC.Idfld ");
                    else
                        strbuild.Append("INNER JOIN [" + tmpDBpath + "].tempCustomer TC ON M.GrouID = TC.Idfld ");
                }

                strbuild.Append(strCondition);

                if (blnShowLicIC == true)
                {
                    strbuild.Append(" UNION ");
                    // The licensed half's PolicyNo values come out under the first half's column
                    // name, PoliKey.
                    strbuild.Append("SELECT DISTINCT P.PolicyNo, F.FundID ");
                    strbuild.Append("FROM (((ULUlipTran AS T INNER JOIN UXFundMast AS F ON T.FundId = F.VMProFundId) ");
                    strbuild.Append("INNER JOIN Policies AS P ON T.PolicyNo = P.PolicyNo) ");
                    strbuild.Append("INNER JOIN UCGrouDeta AS M ON M.MembId = P.MembId) ");
                    if (blnCustomerExist == true)
                    {
                        if (callByMail == false)
                            strbuild.Append("INNER JOIN [" + tmpDBpath + "].tempCustomer TC ON P.MembID = TC.Idfld ");
                        else
                            strbuild.Append("INNER JOIN [" + tmpDBpath + "].tempCustomer TC ON M.GrouID = TC.Idfld ");
                    }
                    strbuild.Append(strCondition);
                }

                

                //Passing the SQL
                DataTable dtFundIdData = dataLibrary.GetDataTable(strbuild.ToString(), "UniqueFundPolicyData");
                dsGainLoss.Tables.Add(dtFundIdData);

                //Generating SQL For Nav History
                strbuild.Length = 0;
                strbuild.Append("SELECT S.FundID, S.NavDate, S.NAV FROM ");
                strbuild.Append(upNavTemptbl + " AS S ");

                if (dtFundIdData.DefaultView.Count > 0)
                {
                    // The funds from the second query are staged as TempFundIdTable, keyed on
                    // FundID, which limits the NAV rows to those funds. When the second query
                    // returned no rows, the join is left out and the whole NAV source is read.
                    string strFundIdTbl = objCommon.CreateTempTable(dbCon, "[" + tmpDBpath + "].TempFundIdTable", dtFundIdData.DefaultView, "FundID");
                    strbuild.Append("INNER JOIN [" + tmpDBpath + "].TempFundIdTable as C ON S.FundID = C.IdFld ");
                }
                
                //Passing the SQL
                DataTable dtNavData = dataLibrary.GetDataTable(strbuild.ToString(), "RENavHistData");
                // RENavHistData holds FundID, NavDate and NAV from whichever NAV source was chosen
                // above.
                dsGainLoss.Tables.Add(dtNavData);
            }
            catch (System.Data.OleDb.OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            finally
            {
                // The catch clauses rethrow with throw;, so the original exception and its stack
                // trace reach the caller, and this block still closes the connection.
                if (dbCon != null)
                    dbCon.Close();
                strbuild = null;
                objCommon = null;
                objDALCommon = null;
                dvCustomer = null;
            }

            return dsGainLoss;
        }
    }
}
