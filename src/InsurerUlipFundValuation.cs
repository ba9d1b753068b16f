/*
 * Builds the data for a unit-linked fund valuation report from a Jet database through OLE DB.
 * ProcessReportData copies the selected customer groups, branches, sales channels and insurers
 * into temp tables and inner-joins them to filter a policy query, and agency picks become IN
 * lists. A UNION with a second policy source is added when the showLicData flag survives the
 * selection checks. The returned policy keys go into a temp policy table that drives a query for
 * fund transactions, and the funds found there drive a query for each fund's latest NAV. The three
 * tables go into one DataSet in that order, and the third is added only when transactions exist.
 */
using System;
using System.Configuration;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// Each instance serves one ProcessReportData call, because that call clears both library
    /// fields when it finishes.
    /// </summary>
    public class InsurerUlipFundValuation : IProcessReportData
    {
        /// <summary>
        /// Supplies the connection and runs every query; set only by the second constructor and set
        /// to null in the finally block of ProcessReportData.
        /// </summary>
        private DataLib dataLib;
        private CommonLib commonLib;

        /// <summary>
        /// Leaves dataLib null, so ProcessReportData on such an instance fails at GetConnection and
        /// the NullReferenceException comes back wrapped as a system exception.
        /// </summary>
        public InsurerUlipFundValuation()
        {
        }

        public InsurerUlipFundValuation(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }
        /// <summary>
        /// Runs four queries in sequence, each later one filtered through a temp table filled from
        /// the previous result: policies, then their fund transactions, then the distinct funds
        /// involved, then those funds' latest NAV.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {

            DataSet result;
            DataTable fundNavHistoryTable = null;
            DataView tmpGrpView = null;
            System.Data.IDbConnection connection = null;
            string tmpFundIdTableName, tmpPolicyTableName, tmpCustomerTableName, tmpBranchTableName, tmpSalesChannelTableName, tmpInsurerTableName;
            DataTable customerReportTable, uniqueFundIdTable;
            System.Text.StringBuilder query = new System.Text.StringBuilder();
            // joinOpen and joins grow together: every filter join adds one opening parenthesis to
            // joinOpen and a join ending in a closing parenthesis to joins, giving the nested form
            // Jet needs when a FROM clause holds several INNER JOINs.
            System.Text.StringBuilder joinOpen = new System.Text.StringBuilder();
            System.Text.StringBuilder joins = new System.Text.StringBuilder();

            bool showLicData = false;



            DataView insurerView = null;
            DataView branchView = null;
            DataView agencyView = null;
            DataView customerView = null;
            DataView salesChannelView = null;
            // Both lists are comma separated with a trailing comma, which is trimmed when the list
            // is placed in an IN clause.
            string agentIds = "";
            string vmProAgencyCodes = "";
            string whereClause = "";



            try
            {
                connection = dataLib.GetConnection();

                commonLib = new CommonLib(dataLib);

                // The temp tables are addressed in the SQL as [path].Name under this configured
                // path.
                string tempPath = System.Configuration.ConfigurationManager.AppSettings["TempDBPath"];

                tmpGrpView = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                customerView = (DataView)processParameters.Item("TempCustomerTable").Value;               
                insurerView = (DataView)processParameters.Item("TempInsurerTable").Value;
                agencyView = (DataView)processParameters.Item("TempAgencyTable").Value;                
                branchView = (DataView)processParameters.Item("TempBranchTable").Value;               
                salesChannelView = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                // The parameter only sets the starting value: the branch, sales-channel and
                // insurer checks below run only while the flag is true and can only keep or clear
                // it, so a false parameter always leaves the second policy source out.
                showLicData = Convert.ToBoolean(processParameters.Item("ShowLicData").Value.ToString());

                //This is the starting step. It simply to filter the records based on the Customer Group. 
                DataTable memberIdTable = commonLib.GetGroupMembersTable(tmpGrpView, customerView);

                // Remembered so the second-source query can re-add the customer filter after the
                // join builders are emptied.
                bool isGroupselected = false;
                // With no group members found, no customer join is added and policies are not
                // limited by customer.
                if (memberIdTable != null && memberIdTable.Rows.Count > 0)
                {
                    tmpCustomerTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempCustomer", memberIdTable, "MembId");
                    joinOpen.Append("(");
                    joins.Append(" INNER JOIN [" + tempPath + "].TempCustomer as C ON P.MembId = C.IDFld)");
                    isGroupselected = true;
                }

                // Rows whose Application is VMPro filter the second source by agency code; every
                // other row is taken as a numeric agent ID for the first source.
                if (agencyView != null && agencyView.Count != 0)
                {
                    for (int i = 0; i < agencyView.Count; i++)
                    {
                        if (agencyView[i].Row["Application"].ToString() == "VMPro")
                        {
                            // Single quotes are doubled so the code stays one SQL string literal:
                            // A'1 becomes 'A''1',.
                            vmProAgencyCodes += "'" + agencyView[i].Row[1].ToString().Replace("'", "''") + "',";
                        }
                        else
                        {
                            // Convert.ToInt64 lets only a number reach the SQL: 12 is added as
                            // "12,", while non-numeric text throws FormatException, which the
                            // SystemException handler wraps.
                            agentIds += Convert.ToInt64(agencyView[i].Row[1], System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                        }
                    }
                }
                if (branchView != null && branchView.Count != 0)
                {
                    // The branch filter joins on B.BranID, the branch of the policy's sales
                    // channel taken from UCBranMast, not on a policy column.
                    tmpBranchTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempSaleChnlBranch", branchView, "LookUpID");
                    joinOpen.Append("(");
                    joins.Append(" INNER JOIN [" + tempPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // The loop sets false on every other value and stops at the first 1, so the
                    // flag ends true exactly when any selected branch has LookUpID 1: {3, 1} keeps
                    // it, {3, 4} clears it.
                    if (showLicData)
                    {
                        for (int i = 0; i < branchView.Count; i++)
                        {
                            if (Convert.ToInt16(branchView[i].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                                showLicData = false;
                        }
                    }
                }
                if (salesChannelView != null && salesChannelView.Count != 0)
                {
                    // The sales-channel filter joins on S.SaleChanID, the alias of UCSaleChanMast
                    // in the first SELECT.
                    tmpSalesChannelTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempSalesChannel", salesChannelView, "LookUpID");
                    joinOpen.Append("(");
                    joins.Append(" INNER JOIN [" + tempPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");

                    // Same any-match rule as the branches, with LookUpID 1; it runs only if the
                    // branch check left the flag set.
                    if (showLicData)
                    { 
                    for (int i = 0; i < salesChannelView.Count; i++)
                    {
                        if (Convert.ToInt16(salesChannelView[i].Row["LookUpID"]) == 1)
                        {
                            showLicData = true;
                            break;
                        }
                        else
                            showLicData = false;
                    }
                    }
                }


                if (insurerView != null && insurerView.Count != 0)
                {
                    tmpInsurerTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempInsurer", insurerView, "LookUpID");
                    joinOpen.Append("(");
                    joins.Append(" INNER JOIN [" + tempPath + "].TempInsurer as A ON P.InsuID = A.IDFld)");
                                
                    // Same rule as the branch check, with LookUpID 0: if the flag is set, insurers
                    // {0, 5} keep it and {5} clears it.
                    if (showLicData)
                    {
                        for (int i = 0; i < insurerView.Count; i++)
                        {
                            if (Convert.ToInt16(insurerView[i].Row["LookUpID"].ToString()) == 0)
                            {
                                showLicData = true;
                                break;
                            }
                            else
                                showLicData = false;
                        }
                    }
                }

                // The column list and order must match the second-source SELECT below, because
                // UNION pairs columns by position.
                query.Append("SELECT P.PoliKey, P.MembID, P.InsuID, P.PoliNumb, P.InsuShorName AS Insurer, P.ProdID, ");
                query.Append("P.ProdShorName AS Product, P.CommDate, P.BranShorName AS Branch, P.InstPrem AS Premium, ");
                query.Append("P.GrouId,P.GrouCode AS GroupCode, P.MembFullName AS MembName, P.Membsalutation as  [salutation], P.HeadSalutation, P.HeadName, ");
                query.Append("P.HeadFullName, P.HeadLastName, P.HeadGender, P.HeadAddr1 as Addr1, P.HeadAddr2 as Addr2, P.HeadAddr3 as Addr3, ");
                query.Append("P.HeadAddr4 as Addr4, P.HeadBusiEmai as BusiEmai, P.HeadCity as [City], ");
                query.Append("P.HeadPinCode as  [PinCode], P.HeadDefaLandLine as DefaLandLine, ");
                query.Append("P.HeadDefaMobi as DefaMobi, P.HeadSubAreaID AS AreaID, P.GrouName, P.TotalPremPaid ");
                // With customer and branch filters chosen, joinOpen is "((" and the clause reads
                // FROM (( ((P JOIN S) JOIN B) JOIN TempCustomer) JOIN TempSaleChnlBranch), one
                // closing parenthesis per filter join.
                query.Append("FROM " + joinOpen.ToString() + " ((vwPolicyDetailsComprehensive AS P ");
                query.Append(" INNER JOIN UCSaleChanMast AS S ON P.SaleChanID = S.SaleChanID)");
                query.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                query.Append(joins);
                whereClause = "Where P.UnitLink = true ";
                
                // With only VMPro agents picked, "1=0" makes the first SELECT return nothing. The
                // result then holds only second-source policies that match those agents, and those
                // only with the second source on.
                if (agentIds == "" && vmProAgencyCodes != "")
                {
                    whereClause += " AND 1=0";
                }
                // Agent IDs restrict only the first SELECT: "12,15," becomes AND P.AgenID IN
                // (12,15).
                if (agentIds != "")
                {
                    whereClause = whereClause + " AND P.AgenID IN (" + agentIds.TrimEnd(',') + ")";
                }
                query.Append(whereClause);
                // The UNION also drops rows that are identical within or across both halves. Its
                // join builders are emptied and only the customer filter is re-added, under alias
                // E; branch, sales-channel and insurer picks reach this half only through the flag
                // checks above.
                if (showLicData)
                {
                    joinOpen.Length = 0;
                    joins.Length = 0;
                    if (isGroupselected)
                    {
                        joinOpen.Append("(");
                        joins.Append(" INNER JOIN [" + tempPath + "].TempCustomer as E ON P.MembId = E.IDFld )");
                    }
                    query.Append(" Union ");
                    query.Append("SELECT PoliKey, MembID, InsuID, PoliNumb, InsuShorName AS Insurer, ProdID, ");
                    query.Append("ProdShorName AS Product, CommDate, BranShorName AS Branch, Premium, ");
                    query.Append("GrouId,GrouCode AS GroupCode, MembFullName AS MembName, Membsalutation as  [salutation], HeadSalutation, HeadName, ");
                    query.Append("HeadFullName, HeadLastName, HeadGender, HeadAddr1 as Addr1, HeadAddr2 as Addr2, HeadAddr3 as Addr3, ");
                    query.Append("HeadAddr4 as Addr4, HeadBusiEmai as BusiEmai, HeadCity as [City], ");
                    query.Append("HeadPinCode as  [PinCode], HeadDefaLandLine as DefaLandLine, ");
                    query.Append("HeadDefaMobi as DefaMobi, HeadSubAreaID AS AreaID, GrouName, TotalPremPaid ");
                    query.Append("FROM " + joinOpen.ToString() + " vwLicPolicyDetails AS P ");
                    query.Append(joins);
                    query.Append("Where UnitLink = true ");
                    // Only the VMPro agency codes filter this half; numeric agent IDs are not
                    // applied to it.
                    if (vmProAgencyCodes != "")
                    {
                        query.Append(" AND P.AgencyCd IN (" + vmProAgencyCodes.TrimEnd(',') + ")");
                    }
                }

                // Result table one: the policy rows, named REFundValCustomerData.
                customerReportTable = dataLib.GetDataTable(connection, query.ToString(), "REFundValCustomerData");
                result = new DataSet("FundValuationDataSet");
                result.Tables.Add(customerReportTable);

                // PoliKey and InsuID together fill the temp policy table, so later joins match a
                // policy only when both its key and its insurer ID agree.
                string[] columnsName = new string[2];
                columnsName.SetValue("PoliKey", 0);
                columnsName.SetValue("InsuID", 1);

                tmpPolicyTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempPolicyTable", customerReportTable.DefaultView, columnsName);
                // Each builder is emptied before reuse, since leftover text would be appended to
                // the next statement.
                query.Length = 0;
                joinOpen.Length = 0;
                joins.Length = 0;

                joinOpen.Append("(");
                joins.Append("INNER JOIN [" + tempPath + "].TempPolicyTable as C ON P.PoliKey = C.PoliKey AND P.InsuId = C.InsuID )");

                // TopUp and Withdrawal are a constant 0 in this half so its columns line up with
                // the second half, which reads them from vwLicUlipInvestment; without the second
                // half the columns are still present, holding 0.
                query.Append("SELECT F.PoliKey, F.FundId, F.FundShorName, F.CBUnits as Units,0 as TopUp, ");
                query.Append("0 as Withdrawal,F.TranDate, F.NAV FROM ((");
                query.Append(joinOpen.ToString());
                query.Append(" vwUlipTranDetails as F)");
                // UXPolicy is joined as P so the temp policy join can compare P.PoliKey and
                // P.InsuId; the parenthesis opened by joinOpen is closed by the one ending joins.
                query.Append(" inner join UXPolicy P ON F.PoliKey = P.PoliKey)");

                query.Append(joins);
                // Within a policy, fund and date, transactions come in TranID order; this
                // tie-breaker is not used once the second half is appended.
                if (!showLicData)
                    query.Append(" Order By F.PoliKey,F.FundID,F.TranDate,F.TranID");
                // The second-source half keeps only temp policies with InsuID 0. CDbl converts
                // F.PoliKey so it can be compared with the temp table's PoliKey. This WHERE comes
                // inside joins, after the closing parenthesis.
                if (showLicData)
                {
                    joinOpen.Length = 0;
                    joins.Length = 0;
                    joinOpen.Append("(");
                    joins.Append("INNER JOIN [" + tempPath + "].TempPolicyTable as C ON CDbl(F.PoliKey) = C.PoliKey) Where C.InsuID = 0");
                    query.Append(" Union ");
                    // UXFundMast maps the second source's VMPro fund ID to a FundId, so both
                    // halves report funds in one numbering and the later fund lookups can use a
                    // single ID.
                    query.Append("SELECT F.PoliKey, UXFundMast.FundId, F.FundShorName, F.Units,I.TopUp, I.Withdrawal,F.TranDate, F.NAV From ((");
                    query.Append(joinOpen);
                    query.Append("vwLicUlipFundWiseUnits AS F INNER JOIN vwLicUlipInvestment AS I ON F.PoliKey = I.PoliKey )");
                    query.Append("INNER JOIN UXFundMast ON F.FundId=UXFundMast.VMProFundID)");
                    query.Append(joins);
                    // A UNION is ordered once, after its last SELECT, by the output column names.
                    query.Append(" Order By PoliKey,FundID,TranDate");

                }

                // Result table two, REFundValuationData: per-policy fund transactions with units,
                // NAV and transaction date.
                fundNavHistoryTable = dataLib.GetDataTable(connection, query.ToString(), "REFundValuationData");
                result.Tables.Add(fundNavHistoryTable);

                // joinOpen stays empty here, because the closing parenthesis that ends joins
                // closes the derived table opened by "from (" in the next statement.
                query.Length = 0;
                joinOpen.Length = 0;
                joins.Length = 0;
                joins.Append(" INNER JOIN [" + tempPath + "].TempPolicyTable as C ON P.PoliKey = C.PoliKey AND P.InsuId = C.InsuID )");

                // With no transactions the NAV step is skipped, so callers can receive a DataSet
                // holding only two tables.
                if (fundNavHistoryTable.Rows.Count > 0)
                {
                    //Query to get the distinct FundIds for the selected Policy
                    query.Append("Select Distinct (FundID),Insurer from (");
                    // Each fund found in UXUlipTranDeta is paired with its policy's insurer,
                    // limited to the temp policies; Distinct then leaves one row per FundID and
                    // insurer.
                    query.Append("SELECT D.FundId as FundID,P.InsuId As Insurer  ");
                    query.Append(" FROM ((UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID )");
                    query.Append(" INNER JOIN UXPolicy AS P ON T.PoliKey = P.PoliKey)");
                    query.Append(joins);


                    // The second-source list maps VMPro fund IDs through UXFundMast and finds
                    // policies in vwLicPolicyDetails by policy number; the UNION merges both lists
                    // and drops repeated pairs.
                    if (showLicData)
                    {
                        query.Append(" Union ");
                        query.Append("Select Distinct (FundID),Insurer FROM (");
                        query.Append(" SELECT MI.FundID,P.InsuId AS Insurer ");
                        query.Append(" FROM (((ULUlipStat AS T INNER JOIN ULUlipTran AS D ON T.PolicyNo = D.PolicyNo ) ");
                        query.Append(" INNER JOIN UXFundMast MI ON MI.VMProFundId=D.FundID)");
                        query.Append(" INNER JOIN vwLicPolicyDetails AS P ON T.PolicyNo = P.PoliNumb)");
                        query.Append(joins);
                    }

                    // This fund list only fills TempFundIdTable and is not added to the result.
                    uniqueFundIdTable = dataLib.GetDataTable(connection, query.ToString(), "UniqueFundIDData");
                    columnsName = new string[2];
                    columnsName.SetValue("FundID", 0);
                    columnsName.SetValue("Insurer", 1);

                    tmpFundIdTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempFundIdTable", uniqueFundIdTable.DefaultView, columnsName);
                    query.Length = 0;
                    joinOpen.Length = 0;
                    joins.Length = 0;

                    joinOpen.Append("(");
                    joins.Append(" INNER JOIN [" + tempPath + "].TempFundIdTable as C ON  H.FundID = C.FundID)");

                    // The inner SELECT takes each fund's latest NavDate on or before Date(), Jet's
                    // current date, so future-dated NAVs are ignored; joining UXNAVHist again on
                    // fund and that date fetches that day's NAV, and TempFundIdTable keeps only
                    // funds of the selected policies. Example: NAVs dated yesterday and tomorrow
                    // give yesterday's.
                    query.Append("Select H.FundID, H.NavDate, H.NAV from ");
                    query.Append(joinOpen);
                    query.Append("(((SELECT UXNAVHist.FundID, Max(UXNAVHist.NavDate) AS MaxOfNavDate ");
                    query.Append("FROM UXNAVHist WHERE (UXNAVHist.NavDate <= Date()) GROUP BY UXNAVHist.FundID) as innTable ");
                    // Funds without a UXFundMast row drop out through this inner join.
                    query.Append("INNER JOIN UXFundMast AS F ON innTable.FundId = F.FundId) ");
                    query.Append("inner join UXNAVHist as H  on H.FundID = innTable.FundID and H.NavDate  = innTable.MaxOfNavDate ) ");
                    query.Append(joins);

                    fundNavHistoryTable = null;
                    // Result table three, RENavHistData: the latest NAV per fund.
                    fundNavHistoryTable = dataLib.GetDataTable(connection, query.ToString(), "RENavHistData");
                    result.Tables.Add(fundNavHistoryTable);
                }
            }
            catch (System.Data.OleDb.OleDbException oleDbException)
            {
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MIREClient.InsurerUlipFundValuation.ProcessReportData() " + oleDbException.Message, oleDbException);
            }
            catch (System.SystemException systemException)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MIREClient.InsurerUlipFundValuation.ProcessReportData() " + systemException.Message, systemException);
            }
            finally
            {
                // Closed whether the queries succeed or throw.
                if (connection != null)
                    connection.Close();
                // With dataLib cleared, a further call on this same instance has no data library,
                // so each report needs a new instance.
                dataLib = null;
                commonLib = null;
                query = null;
                agencyView = null;
                insurerView = null;
                branchView = null;
                salesChannelView = null;
                tmpGrpView = null;
            }
            // Reached only when every query ran; any exception leaves the method by a throw, so no
            // partly filled DataSet is returned.
            return result;

        }
    }
}
