/*
 * Builds the data set for a policy fact-sheet report by running a series of SQL queries against
 * the report database and adding each result as a named table. Filter views passed in the process
 * parameters are first copied into temp tables under a configured temp database path. Each filter
 * adds an opening parenthesis to joinOpen and a matching INNER JOIN to joinClause, so every later
 * query carries the same filters. When the filters leave no policies, a where clause that matches
 * nothing is set, and agent IDs restrict only the policy query. Two private helpers build the
 * address-and-telephone queries, and the fund IDs found by one query feed the temp table used by
 * the final NAV history query.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Data;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    public class PolicyFactSheet : IProcessReportData
    {
        #region Class variables

        /// <summary>
        /// Set only by the DataLib constructor, so it is null after the parameterless one.
        /// ProcessReportData also sets it back to null in its finally block, so an instance serves
        /// one successful call; a later call fails at GetConnection, and the SystemException
        /// handler wraps that error.
        /// </summary>
        DataLib dataLib;
        /// <summary>
        /// Created fresh at the start of each ProcessReportData call from dataLib and released in
        /// its finally block; it builds the temp tables on the open connection and merges the group
        /// and customer filters.
        /// </summary>
        CommonLib commonLib = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PolicyFactSheet()
        {
        }

        /// <summary>
        /// Overloaded Constructor which intializes with the parameter DataLib
        /// </summary>
        /// <param name="dataLibrary">Object of DataLib</param>
        public PolicyFactSheet(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Process Data
        /// </summary>
        /// <param name="processParameters">parameters obtained from REQueryFormat</param>
        /// <returns>DataSet</returns>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            // Each query below adds one table to this set in a fixed order, and the third argument
            // of each GetDataTable call sets that table's name.
            DataSet MIReportData = new System.Data.DataSet("FactSheetDataSet");
            
            DataTable fundUnique, reNavHistTable, REFundLedgerTable;
            IDbConnection idbConnection = null;
            // Collects a comma-separated list of numeric agent IDs, for example "12,7"; it stays
            // empty when no agency filter applies, and then the policy query gets no agent
            // condition.
            string empIDs = "";
            string tempDBPath;
            // Either empty or " WHERE 1=0 ". It is appended after joinClause in most data queries,
            // so when set those queries return no rows but still return tables with their columns.
            string whereClause = "";
            string queryString, branchTempTable, salesChannelTempTable, policyTempTable, customerTempTable, insurerTempTable, fundTempTable;
            DataTable allModesData, custOffiAddrTeleTable, custResiAddrTeleTable, policyData, addiInfoData, riderData,cashFlowData;
            DataTable annuityData,premDepoData, UlipTransData;

            StringBuilder tempStrBuild = new StringBuilder();
            // joinOpen and joinClause grow together: each applied filter adds one "(" to joinOpen
            // and one INNER JOIN ending in ")" to joinClause. With a branch and an insurer filter,
            // joinOpen is "((" and joinClause holds two joins, each closing one of those
            // parentheses, which keeps the nested-join syntax of every query balanced.
            StringBuilder joinOpen = new StringBuilder();
            StringBuilder joinClause = new StringBuilder();
            // Only the customer filter adds to this; its join is on A.MembId so it fits the
            // UCGrouDeta alias used inside the address-and-telephone helpers.
            StringBuilder customerJoinClause = new StringBuilder();

            DataView tblAgency = null;
            DataView tblBranchTemp = null;
            DataView tblSalesChannel = null;
            DataView tblInsurerTemp = null;
            DataView tblPolicy = null;
            DataView tblLICPolicy = null;
            DataView tblGroupTemp = null;
            DataView tblCustomerTemp = null;

            try
            {
                // Create Data connection
                idbConnection = dataLib.GetConnection();
                commonLib = new CommonLib(dataLib);
                // Every temp table name and temp join below is prefixed with this bracketed path.
                tempDBPath = ConfigurationManager.AppSettings["TempDBPath"];

                // Get the filter tables from the process parameters
                tblAgency = (DataView)processParameters.Item("TempAgencyTable").Value;
                tblBranchTemp = (DataView)processParameters.Item("TempBranchTable").Value;
                tblSalesChannel = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                tblInsurerTemp = (DataView)processParameters.Item("TempInsurerTable").Value;
                tblPolicy = (DataView)processParameters.Item("TempPolicyTable").Value;
                tblGroupTemp = (DataView)processParameters.Item("TempGroupTable").Value;
                tblCustomerTemp = (DataView)processParameters.Item("TempCustomerTable").Value;           

                #region Creating temp tables

                if ((tblAgency != null) && (tblAgency.Count != 0))
                {
                    for (int i = 0; i <= tblAgency.Count - 1; i++)
                    {
                        // Rows whose Application column is "VMPro" are left out, and the agent ID
                        // is read from the second column by position, not by name.
                        if (tblAgency[i].Row["Application"].ToString() != "VMPro")
                        {
                            string agentId = tblAgency[i].Row[1].ToString();
                            long agentIdValue;
                            // Non-numeric IDs are skipped silently: values "12", "abc" and "7"
                            // give "12,7,".
                            if (long.TryParse(agentId, out agentIdValue))
                                empIDs = empIDs + agentIdValue.ToString() + ",";
                        }
                    }
                    // Removes the trailing comma, turning "12,7," into "12,7"; the length check
                    // keeps Substring from running when no ID parsed.
                    if (empIDs.Length > 0) empIDs = empIDs.Trim().Substring(0, empIDs.Length - 1);
                }

                if ((tblBranchTemp != null) && (tblBranchTemp.Count != 0))
                {
                    // The temp table is built from the view's LookUpID column, and the join
                    // compares its IDFld column with the branch ID, so only policies in selected
                    // branches remain.
                    branchTempTable = commonLib.CreateTempTable(idbConnection, "[" + tempDBPath + "].TempSaleChnlBranch", tblBranchTemp, "LookUpID");
                    joinOpen.Append("(");
                    joinClause.Append(" INNER JOIN [" + tempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                }
                if ((tblSalesChannel != null) && (tblSalesChannel.Count != 0))
                {
                    salesChannelTempTable = commonLib.CreateTempTable(idbConnection, "[" + tempDBPath + "].TempSalesChannel", tblSalesChannel, "LookUpID");
                    joinOpen.Append("(");
                    joinClause.Append(" INNER JOIN [" + tempDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                }
                if (tblInsurerTemp != null && tblInsurerTemp.Count > 0)
                {
                    insurerTempTable = commonLib.CreateTempTable(idbConnection, "[" + tempDBPath + "].TempInsurer", tblInsurerTemp, "LookupId");
                    joinOpen.Append("(");
                    joinClause.Append(" INNER JOIN [" + tempDBPath + "].TempInsurer TI ON P.InsuId = TI.IDFld)");
                }

                #region Creating TempCustomerTable by merging Group Members and Customer
                // The merged table is keyed by MembId. Its join goes into both joinClause and
                // customerJoinClause, so the policy queries and the address queries are filtered
                // by the same members.
                DataTable dataTableTempCustomerTable = commonLib.GetGroupMembersTable(tblGroupTemp, tblCustomerTemp);
                if (dataTableTempCustomerTable != null && dataTableTempCustomerTable.Rows.Count > 0)
                {
                    customerTempTable = commonLib.CreateTempTable(idbConnection, "[" + tempDBPath + "].TempCustomer", dataTableTempCustomerTable, "MembId");
                    joinOpen.Append("(");
                    joinClause.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer TC ON P.MembId = TC.IDFld)");
                    customerJoinClause.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer TC ON A.MembId = TC.IDFld)");
                }
                #endregion

                // A policy filter takes precedence: when present, no count check runs and
                // whereClause stays empty.
                if (tblPolicy != null && tblPolicy.Count > 0)
                {
                    string[] cols = { "PolicyNo", "InsuId" };
                    // Two key columns are copied, and the join below requires a policy to match
                    // both its number and its insurer ID.
                    policyTempTable = commonLib.CreateTempTable(idbConnection, "[" + tempDBPath + "].TempPolicyTable", tblPolicy, cols);
                    joinOpen.Append("(");
                    joinClause.Append(" INNER JOIN [" + tempDBPath + "].TempPolicyTable TP ON (P.PoliNumb = TP.[PolicyNo] AND P.InsuId=TP.[InsuId]))");
                }
                else
                {
                    // Without a policy filter but with other filters, a count of the policies that
                    // pass every filter join decides the outcome; a count of zero sets whereClause
                    // so every later query returns no rows.
                    if (joinOpen.Length > 0 && joinClause.Length > 0)
                    {
                        tempStrBuild.Length = 0;
                        // The two extra "(" belong to the sales channel and branch joins that
                        // follow, while joinOpen supplies one per filter join.
                        tempStrBuild.Append("SELECT COUNT(P.PoliKey) FROM ((" + joinOpen + "UXPolicy P");
                        tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                        tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)" + joinClause);
                        int count = Convert.ToInt32(dataLib.ExecuteScalar(CommandType.Text, tempStrBuild.ToString()));
                        if (count < 1)
                            whereClause = " WHERE 1=0 ";
                    }
                    else
                    {
                        // With no filters at all, a non-empty LIC policy filter alone forces the
                        // empty result, since this method turns none of its values into a temp
                        // table.
                        tblLICPolicy = (DataView)processParameters.Item("TempLICPolicyTable").Value;
                        if (tblLICPolicy != null && tblLICPolicy.Count > 0) whereClause = " WHERE 1=0 ";
                    }
                }

                #endregion

                #region Data Result of All Modes
                // The builder is reused for every statement, so it is emptied before each query.
                tempStrBuild.Length = 0;
                tempStrBuild.Append("SELECT C.CombDesc, D.ListFielText, D.BounColuText FROM SXCombMast as C");
                tempStrBuild.Append(" INNER JOIN SXCombDeta as D ON C.CombID = D.CombID");
                // Lookup rows for the combo lists named here plus relation rows from vwRelations,
                // combined with UNION, which also drops duplicate rows.
                tempStrBuild.Append(" WHERE C.CombDesc In ('Nominee Types','Policy Status','Premium Modes','Payment Modes','CashFlow Types')");
                tempStrBuild.Append(" UNION Select 'Nominee Relation' as CombDesc, Relation as ListFielText, RelaId as BounColuText from vwRelations");
                allModesData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "AllModesData");
                MIReportData.Tables.Add(allModesData);
                #endregion

                #region Data Result of Customer Offical Address and Telephone
                tempStrBuild.Length = 0;
                // customerJoinClause is empty unless a customer or group filter was given; in that
                // case the helper wraps UCGrouDeta in a filtered subquery.
                queryString = BuildCustOffiAddrTeleQry(customerJoinClause.ToString(), tempDBPath);
                custOffiAddrTeleTable = dataLib.GetDataTable(idbConnection, queryString, "CustOffiAddrTeleTable");
                MIReportData.Tables.Add(custOffiAddrTeleTable);
                #endregion

                #region Data Result of Customer Resi Address and Telephone
                tempStrBuild.Length = 0;
                queryString = BuildCustResiAddrTeleQry(customerJoinClause.ToString(), tempDBPath);
                custResiAddrTeleTable = dataLib.GetDataTable(idbConnection, queryString, "CustResiAddrTeleTable");
                MIReportData.Tables.Add(custResiAddrTeleTable);
                #endregion

                #region Data Result of Policy
                tempStrBuild.Length = 0;

                tempStrBuild.Append(" SELECT P.PoliKey, P.PoliNumb,P.InsuId, P.MembID, P.Term, P.PremTerm, P.PaymMode, P.ExtrPrem, P.InstPrem,");
                tempStrBuild.Append(" P.FUPDate, P.ProdShorName, P.BranShorName, P.SumAssu, P.BasiPrem, P.OwnAgen, P.TaxOnPrem,");
                tempStrBuild.Append(" P.PoliStatCode,P.GrouId, P.GrouCode, P.GrouName, P.MembFullName, P.MembAddr1, P.MembAddr2, P.MembAddr3,");
                tempStrBuild.Append(" P.MembAddr4,P.MembCity, P.MembPinCode, P.MembDefaLandLine, P.MembDefaMobi, P.MembBusiEmai, P.MembBirtDate, P.MembSalutation,");
                tempStrBuild.Append(" P.Nominee, P.NomiType, P.NomiRelaCode, A.AgenShorName as Agency, P.InsuShorName, P.CommDate,");
                // The quoted columns hold a single space in every row; OffiTelePhone and
                // ResiTelePhone on the next line are formed the same way.
                tempStrBuild.Append(" ' ' AS NomiRelation, ' ' AS Type, ' ' AS PremMode, ' ' AS PolicyStatus, ' ' AS RiderPrem, ");
                tempStrBuild.Append(" S.ChanShorName,B.BranName, P.CompDate, ' ' as OffiTelePhone,' ' as ResiTelePhone, G.HeadMembID, ");
                tempStrBuild.Append(" IB.BranFullName,IB.Address1 As BranAddr1,IB.Address2 AS BranAddr2,IB.Address3 AS BranAddr3,IB.Address4 AS BranAddr4,IB.City AS BranCity,IB.TeleNums AS BranTele,IB.EmailID AS BranEmailID");
                // The five fixed "(" match the five fixed joins below, each ending in ")", and
                // joinOpen adds one more for each filter join in joinClause.
                tempStrBuild.Append(" FROM (((((" + joinOpen + "vwPolicyDetails AS P");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast AS S ON P.SaleChanID = S.SaleChanID)");
                tempStrBuild.Append(" INNER JOIN UCBranMast AS B ON B.BranID = S.BranID)");
                tempStrBuild.Append(" INNER JOIN UXAgenMast AS A ON P.AgenID = A.AgenID)");
                // The insurer branch join is a LEFT JOIN on the branch short name, so a policy
                // without a matching insurer branch still appears with null IB columns. The other
                // joins are INNER and drop policies lacking a sales channel, branch, agent or
                // group.
                tempStrBuild.Append(" LEFT JOIN UXInsuBranMast AS IB ON P.BranShorName = IB.BranName)");
                tempStrBuild.Append(" INNER JOIN UCGrouMast AS G ON P.GrouID = G.GrouID)" + joinClause + whereClause);

                // The agent filter applies only to this query. It extends an existing " WHERE 1=0
                // " with AND, giving " WHERE 1=0 AND A.AgenID IN (12,7)", or starts its own WHERE
                // clause otherwise.
                if (empIDs != "")
                {
                    if (whereClause != "")
                        tempStrBuild.Append(" AND A.AgenID IN (" + empIDs + ")");
                    else
                        tempStrBuild.Append(" WHERE A.AgenID IN (" + empIDs + ")");
                }                
                policyData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "PolicyData");
                MIReportData.Tables.Add(policyData);
                #endregion

                #region Data Result of AddiInfo
                tempStrBuild.Length = 0;
                tempStrBuild.Append("SELECT A.PoliAddiInfoID, P.PoliKey, A.RowID, A.ColuValu, A.ColuName ");
                tempStrBuild.Append("FROM (((" + joinOpen);
                // Like the detail queries after it, this one joins UXPolicy to the same sales
                // channel and branch tables, which lets the shared filter joins and whereClause
                // refer to P, S and B.
                tempStrBuild.Append("UXPolicy P INNER JOIN UXPoliAddiInfo A ON P.PoliKey=A.PoliKey) ");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                addiInfoData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "AddiInfoData");
                MIReportData.Tables.Add(addiInfoData);

                #endregion

                #region Data Result of Rider
                tempStrBuild.Length = 0;
                tempStrBuild.Append(" SELECT P.PoliKey,P.PoliNumb,P.InsuId, R.RideName, A.RideCommDate, A.RideSum, A.RidePrem, A.RideTerm,");
                tempStrBuild.Append(" A.RidePremTerm, A.RideExpiDate FROM ((((" + joinOpen);
                tempStrBuild.Append("UXPolicy P INNER JOIN UXPoliRideInfo A ON P.PoliKey=A.PoliKey)");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                tempStrBuild.Append(" INNER JOIN UXRideMast R ON A.RideID = R.RideID)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                riderData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "RiderData");
                MIReportData.Tables.Add(riderData);
                #endregion

                #region Data Result of CashFlow
                tempStrBuild.Length = 0;
                tempStrBuild.Append(" SELECT C.PoliKey,P.PoliNumb,P.InsuId, C.CashFlowDate, C.CashFlowDesc,P.MembBirtDate, '' as Age, ");
                // IIf splits one amount by type: a 'G' row of 500 gives GuaAmount 500 and
                // NonGuaAmount null, and any other type gives the reverse. A null type fails both
                // tests, so both amounts are null.
                tempStrBuild.Append(" IIf(C.CashFlowType='G',C.CashFlowAmou,null) AS GuaAmount,IIf(C.CashFlowType<>'G',C.CashFlowAmou,null) AS NonGuaAmount ");
                tempStrBuild.Append(" FROM (((" + joinOpen);
                tempStrBuild.Append("UXPoliCashFlow AS C INNER JOIN vwPolicyDetails AS P ON C.PoliKey = P.PoliKey)");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                tempStrBuild.Append(" Order By C.CashFlowDate");
                cashFlowData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "CashFlowData");
                MIReportData.Tables.Add(cashFlowData);
                #endregion

                #region Data Result of Annuity
                tempStrBuild.Length = 0;
                tempStrBuild.Append(" SELECT P.PoliKey,P.PoliNumb,P.InsuId, A.AnnuStarDate, A.AnnuAmou, A.CommAmou, A.AnnuMode,");
                tempStrBuild.Append(" A.MiniAnnuEndDate, ' ' AS Mode,A.Remarks FROM (((" + joinOpen);
                tempStrBuild.Append("UXPolicy P INNER JOIN UXPoliAnnuInfo A ON P.PoliKey=A.PoliKey)");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                annuityData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "AnnuityData");
                MIReportData.Tables.Add(annuityData);
                #endregion

                #region Data Result of PremDepo

                tempStrBuild.Length = 0;
                tempStrBuild.Append(" SELECT D.PoliKey,P.PoliNumb,P.InsuId, D.DueFrom AS DueDate, D.DateOfPaym, D.NumbOfPrem, D.Premium,");
                tempStrBuild.Append(" D.LateFees, D.TotaAmou, SX.Description AS PayMode, D.CheqNumb, D.TranNumb");
                tempStrBuild.Append(" FROM ((((" + joinOpen);
                tempStrBuild.Append("UXPremDepo AS D INNER JOIN UXPolicy AS P ON D.PoliKey=P.PoliKey)");
                // cStr converts ModeofPaym to text so it can be compared with SX.CombID, and the
                // CombDesc condition limits matches to payment-mode entries. Deposits whose mode
                // finds no entry are dropped by the inner join.
                tempStrBuild.Append(" INNER JOIN vwSXCombData As SX ON (cStr(D.ModeofPaym) = SX.CombID AND SX.CombDesc='Payment Modes'))");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                premDepoData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "PremDepoData");
                MIReportData.Tables.Add(premDepoData);

                // Fund mapping table
                tempStrBuild.Length = 0;
                // Unlike the other queries, this one uses no filter joins or whereClause, so it
                // returns every fund row for the insurer ID given.
                tempStrBuild.Append("SELECT FundID, VMProFundId FROM UXFundMast WHERE InsuID=9");
                DataTable vmProMIFundMapp = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "VMProMIFundMapp");
                MIReportData.Tables.Add(vmProMIFundMapp);

                #endregion

                #region Data Result of Ulip Transaction Details
                tempStrBuild.Length = 0;
                tempStrBuild.Append("SELECT T.TranID, T.TranDate, '' AS TranType, T.TranTypeId, F.FundShorName, TD.NAV, TD.Units,");
                tempStrBuild.Append(" T.Remarks,P.InsuId,P.PoliNumb, P.PoliKey, F.FundName FROM ((((" + joinOpen);
                tempStrBuild.Append("UXPolicy P INNER JOIN UXUlipTran T ON P.PoliKey=T.PoliKey)");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                // The nested join pairs each transaction detail with its fund before joining to
                // the transaction, so each detail line gives one row.
                tempStrBuild.Append(" INNER JOIN (UXFundMast AS F INNER JOIN UXUlipTranDeta AS TD ON F.FundID = TD.FundId) ON T.TranID= TD.TranID)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                UlipTransData = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "UlipTransData");
                MIReportData.Tables.Add(UlipTransData);
                #endregion

                #region Data Result of Unique FundId
                tempStrBuild.Length = 0;
                // The distinct fund IDs found here become the temp table for the NAV history
                // query, so this query must run before that one.
                tempStrBuild.Append("Select Distinct (FundID) from (SELECT D.FundId as FundID ");
                tempStrBuild.Append(" FROM ((((" + joinOpen);
                tempStrBuild.Append("UXPolicy P INNER JOIN UXUlipTran T ON P.PoliKey=T.PoliKey)");
                tempStrBuild.Append("INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID ) ");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                // whereClause therefore lands on the outer SELECT rather than inside the subquery.
                tempStrBuild.Append(" " + joinClause + ")" + whereClause);  //Extra ")" closes the sub query
                fundUnique = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "UniqueFundIDData");
                MIReportData.Tables.Add(fundUnique);
                #endregion

                #region Data Result of Fund Ledger
                tempStrBuild.Length = 0;

                tempStrBuild.Append("SELECT P.GrouID, P.GrouName, P.GrouCode, T.PoliKey, P.PoliNumb, P.MembSalutation as Salutation, P.MembFullName as FullName, ");
                tempStrBuild.Append("P.CommDate, P.ProdID, P.ProdShorName, D.FundId, F.FundShorName, T.TranDate, T.TranTypeId, ");
                // Opening, Debits and Credits are the constant 0.1 in every row, and Description
                // is empty.
                tempStrBuild.Append("T.TranID, D.NAV, D.Units, D.CBUnits, P.InsuShorName, P.InsuID, 0.1 AS Opening, 0.1 AS Debits, ");
                tempStrBuild.Append("0.1 AS Credits, '' AS Description, F.FundName FROM ");
                tempStrBuild.Append("(((((" + joinOpen);
                tempStrBuild.Append("UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID)");
                tempStrBuild.Append(" INNER JOIN UXFundMast AS F ON D.FundId = F.FundID)");
                tempStrBuild.Append(" INNER JOIN vwPolicyDetails AS P ON T.PoliKey = P.PoliKey)");
                tempStrBuild.Append(" INNER JOIN UCSaleChanMast S ON S.SaleChanId=P.SaleChanId)");
                tempStrBuild.Append(" INNER JOIN UCBranMast B ON B.BranId=S.BranId)");
                tempStrBuild.Append(" " + joinClause + whereClause);
                REFundLedgerTable = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "REFundLedgerTable");
                MIReportData.Tables.Add(REFundLedgerTable);
                #endregion

                #region Data Result of NAV History
                tempStrBuild.Length = 0;
                // joinClause is cleared and reused here, so the filter joins above no longer
                // apply; the only filter left is the fund temp table.
                joinClause.Length = 0;
                // Built from the unique-fund result, so only funds with transactions under the
                // current filters get NAV rows.
                fundTempTable = commonLib.CreateTempTable(idbConnection, "[" + tempDBPath + "].TempFundIdTable", fundUnique.DefaultView, "FundID");
                joinClause.Append(" INNER JOIN [" + tempDBPath + "].TempFundIdTable as C ON outTable.FundID = C.IDFld ");

                tempStrBuild.Append("Select outTable.*  from (  ");
                tempStrBuild.Append("Select H.FundID, H.NavDate, H.NAV from ( ");
                // For each fund, the inner query picks the latest NAV date not after the current
                // date, and the self-join then fetches the NAV on that date. For a fund with NAVs
                // on days 1, 10 and a future day, day 10 is chosen; if two rows share that date,
                // both are returned.
                tempStrBuild.Append("SELECT UXNAVHist.FundID, Max(UXNAVHist.NavDate) AS MaxOfNavDate FROM UXNAVHist ");
                tempStrBuild.Append("WHERE (UXNAVHist.NavDate <= Date()) GROUP BY UXNAVHist.FundID) as innTable ");
                tempStrBuild.Append("INNER JOIN UXNAVHist as H  on H.FundID = innTable.FundID and H.NavDate  = innTable.MaxOfNavDate ) as outTable ");
                tempStrBuild.Append(joinClause);


                reNavHistTable = dataLib.GetDataTable(idbConnection, tempStrBuild.ToString(), "RENavHistData");
                MIReportData.Tables.Add(reNavHistTable);
                #endregion
            }
            catch (System.Data.OleDb.OleDbException oledbexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("Oledb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyFactSheet.ProcessReportData() " + oledbexp.Message, oledbexp);
            }
            catch (SystemException sysexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyFactSheet.ProcessReportData() " + sysexp.Message, sysexp);
            }
            finally
            {
                // The connection is closed whether the queries succeeded or failed. All references
                // are then dropped, including dataLib, so this instance cannot run again.
                if (idbConnection != null)
                    idbConnection.Close();
                dataLib = null;
                tempStrBuild = null;
                tblInsurerTemp = null;
                tblAgency = null;
                tblBranchTemp = null;
                tblSalesChannel = null;
                tblPolicy = null;
                tblLICPolicy = null;
                tblCustomerTemp = null;
                tblGroupTemp = null;
                commonLib = null;
            }
            // Reached only when no exception escaped, so the caller gets either every table added
            // above or a wrapped exception.
            return MIReportData;
        }

        /// <summary>
        /// Build Customer Offcial Address And Tele Phone Queries.
        /// </summary>
        /// <param name="joinClause">join clause of query</param>
        /// <param name="tempDBPath">string containing path of TempDB</param>
        /// <returns></returns>
        private string BuildCustOffiAddrTeleQry(string joinClause, string tempDBPath)
        {
            StringBuilder tempStrBuild = new StringBuilder();
            string queryString;
            try
            {
                tempStrBuild.Append("SELECT Sub.GrouID,Sub.MembID,B.TeleID,B.TeleNo,B.TeleType,B.Extension,B.IsDefault ");
                tempStrBuild.Append("FROM (UCAddrTeleMapp C LEFT JOIN UCTeleMast B ON C.TeleID = B.TeleID) LEFT JOIN ");
                if (joinClause.Length > 0)
                {
                    tempStrBuild.Append("(SELECT A.GrouID, A.MembID, A.OffiAddrID ");
                    tempStrBuild.Append("FROM (UCGrouDeta AS A " + joinClause + ")");
                }
                else
                {
                    tempStrBuild.Append("UCGrouDeta");
                }
                // Both joins are LEFT joins from the mapping table, so mapping rows whose address
                // belongs to no selected member still appear with null GrouID and MembID.
                tempStrBuild.Append(" AS Sub ON C.AddrID = Sub.OffiAddrID ORDER BY Sub.GrouID");
                queryString = tempStrBuild.ToString();
            }
            catch (System.Data.OleDb.OleDbException oledbexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("Oledb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyFactSheet.BuildCustOffiAddrTeleQry() " + oledbexp.Message, oledbexp);
            }
            finally
            {
                tempStrBuild = null;
            }
            return queryString;
        }

        /// <summary>
        /// Build Customer Resi and  Address Tele Queries.
        /// </summary>
        /// <param name="joinClause">join clause of query</param>
        /// <param name="tempDBPath">string containing TempDB Path</param>
        /// <returns></returns>
        private string BuildCustResiAddrTeleQry(string joinClause, string tempDBPath)
        {
            string queryString;

            StringBuilder tempStrBuild = new StringBuilder();
            try
            {
                tempStrBuild.Append("SELECT Sub.GrouID,Sub.MembID,B.TeleID,B.TeleNo,B.TeleType,B.Extension,B.IsDefault ");
                tempStrBuild.Append("FROM (UCAddrTeleMapp C LEFT JOIN UCTeleMast B ON C.TeleID = B.TeleID) LEFT JOIN ");
                if (joinClause.Length > 0)
                {
                    tempStrBuild.Append("(SELECT A.GrouID, A.MembID, A.ResiAddrID ");
                    tempStrBuild.Append("FROM (UCGrouDeta AS A " + joinClause + ")");
                }
                else
                {
                    tempStrBuild.Append("UCGrouDeta");
                }
                tempStrBuild.Append(" AS Sub ON C.AddrID = Sub.ResiAddrID ORDER BY Sub.GrouID");
                queryString = tempStrBuild.ToString();
            }
            catch (System.Data.OleDb.OleDbException oledbexp)
            {
                throw new Bralerio.AppServices.Exception.Exception("Oledb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PolicyFactSheet.BuildCustResiAddrTeleQry() " + oledbexp.Message, oledbexp);
            }
            finally
            {
                tempStrBuild = null;
            }
            return queryString;
        }


        #endregion
    }
}
