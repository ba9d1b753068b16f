/*
 * Builds the insurer ULIP fund ledger report. ProcessReportData turns the selected policies,
 * agencies, branches, sales channels, insurers and customers into temp tables or IN lists, then
 * composes Jet SQL with those filters and runs three queries on one connection. The ledger query
 * returns transactions in the date range, UNIONed with licensed-data transactions when the
 * licensed flag survives the filter checks. A second query collects distinct fund/insurer pairs,
 * which are staged as a temp table that restricts the third query, the latest NAV per fund. Only
 * the ledger and NAV tables go into the returned DataSet.
 */
using System;
using System.Data;
using System.Text;
using System.Configuration;
using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.Exception;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// dataLib is the only source for connections and queries; commonLib is created inside each
    /// call and is used to build the temp tables.
    /// </summary>
    public class InsurerUlipFundLedger : IProcessReportData
    {
        private DataLib dataLib;
        private CommonLib commonLib;

        /// <summary>
        /// Leaves dataLib unset, so ProcessReportData needs an instance built with the DataLib
        /// constructor below.
        /// </summary>
        public InsurerUlipFundLedger()
        {

        }

        public InsurerUlipFundLedger(DataLib dataLibrary)
        {
            this.dataLib = dataLibrary;
        }

        /// <summary>
        /// dataLib and commonLib are cleared before this method returns, so each instance serves
        /// one call. Temp tables are created under the TempDBPath setting on dbConn, before any SQL
        /// that references them runs. The returned DataSet is named InsuUlipFundLedgerDataSet and
        /// holds REFundLedgerTable, then RENavHistData.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet DsInsurerUlipFundLedger;
            DataTable dtFundLedger = null;
            DataTable dtNavData = null;
            DataView Policy = null, Agency = null, Branch = null, SaleChnl = null, Insurer = null, Customer = null;
            IDbConnection dbConn = null;

            string insurerTmpTable = "";
            string customerTmpTable = "";
            string policynotable = "";
            string strCondition = "";
            string agencyCodes = "";
            string ulipAgencyCode = "";
            Boolean blnShowLicIC = false;
            string tmpDBpath;
            bool blnCustomerExist = false;
            string fromDate = "";
            string toDate = "";

            StringBuilder strbuild = new StringBuilder();
            StringBuilder strbuildJoin = new StringBuilder();
            StringBuilder strbuildIN = new StringBuilder();



            try
            {
                dbConn = dataLib.GetConnection();
                commonLib = new CommonLib(dataLib);
                tmpDBpath = ConfigurationManager.AppSettings["TempDBPath"];

                // Unlike the other views, Policy is used below without a null check, so
                // TempPolicyTable must hold a DataView. The other views may be null or empty,
                // which means no filter.
                Policy = (DataView)processParameters.Item("TempPolicyTable").Value;
                Agency = (DataView)processParameters.Item("TempAgencyTable").Value;
                Branch = (DataView)processParameters.Item("TempBranchTable").Value;
                SaleChnl = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                Insurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                Customer = (DataView)processParameters.Item("TempPolicyHolderTable").Value;

                // ShowLicData sets the initial licensed-data flag. The branch, sales channel and
                // insurer checks below can clear a true flag but cannot turn a false one on.
                blnShowLicIC = Convert.ToBoolean(processParameters.Item("ShowLicData").Value.ToString());

                // The date range applies only when both FromDate and ToDate are non-empty.
                fromDate = processParameters.Item("FromDate").Value.ToString();
                toDate = processParameters.Item("ToDate").Value.ToString();


                //Making Agency Query

                if ((Agency != null) && Agency.Count != 0)
                {
                    // Agencies don't become a temp table; their codes go into IN lists instead.
                    // Row[1] holds the code, and a non-VMPro code that isn't numeric makes
                    // Convert.ToInt64 throw.
                    for (int c = 0; c < Agency.Count; c++)
                    {
                        // Agency codes are split by source: VMPro codes are quoted text for the
                        // licensed query, and the others are parsed as integers for P.AgenID. Both
                        // lists' trailing commas are trimmed where their IN clauses are built.
                        if (Agency[c].Row["Application"].ToString() == "VMPro")
                        {
                            // Single quotes inside a VMPro code are doubled, so each code stays
                            // one quoted literal: a'b is appended as 'a''b',.
                            ulipAgencyCode = ulipAgencyCode + "'" + Agency[c].Row[1].ToString().Replace("'", "''") + "',";

                        }
                        else
                        {
                            agencyCodes = agencyCodes + Convert.ToInt64(Agency[c].Row[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                        }
                    }

                }


                //Making Branch Query 
                if ((Branch != null) && Branch.Count != 0)
                {
                    // Each filter adds one '(' to strbuildJoin and a join ending in ')' to
                    // strbuildIN, so every added join closes one parenthesis. With both branch and
                    // customer filters, strbuildJoin holds (( and two ')'-terminated joins follow
                    // the base joins.
                    string branchTmpTable = commonLib.CreateTempTable(dbConn, "[" + tmpDBpath + "].TempSaleChnlBranch", Branch, "LookUpID");
                    strbuildJoin.Append("(");
                    strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // The flag survives only if some selected branch has LookUpID 1. With rows 3
                    // then 1, the loop sets the flag false, then true, and stops. With rows 2 and
                    // 3, the flag ends false.
                    if (blnShowLicIC == true)
                    {
                        for (int c = 0; c < Branch.Count; c++)
                        {
                            if (Convert.ToInt16(Branch[c].Row["LookUpID"]) == 1)
                            {
                                blnShowLicIC = true;
                                break;
                            }
                            else
                            {
                                blnShowLicIC = false;
                            }
                        }
                    }
                }

                //Making Sale Channel Query
                if ((SaleChnl != null) && SaleChnl.Count != 0)
                {
                    string saleChnlTmpTable = commonLib.CreateTempTable(dbConn, "[" + tmpDBpath + "].TempSalesChannel", SaleChnl, "LookUpID");
                    strbuildJoin.Append("(");
                    strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                    // Sales channels follow the same LookUpID 1 rule. Because this check runs
                    // after the branch check, a flag the branch check cleared stays cleared.
                    if (blnShowLicIC == true)
                    {
                        for (int c = 0; c < SaleChnl.Count; c++)
                        {
                            if (Convert.ToInt16(SaleChnl[c].Row["LookUpID"]) == 1)
                            {
                                blnShowLicIC = true;
                                break;
                            }
                            else
                            {
                                blnShowLicIC = false;
                            }
                        }
                    }
                }


                //Making Policy Query
                if (Policy.Count > 0)
                {
                    string[] InsuCodepolicyFilter = { "LookupID", "InsuID" };
                    // Policies are staged with both LookupID and InsuID, so a row matches only
                    // when both the policy number and the insurer match.
                    policynotable = commonLib.CreateTempTable(dbConn, "[" + tmpDBpath + "].TempPolicyTable", Policy, InsuCodepolicyFilter);
                    strbuildJoin.Append("(");
                    strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempPolicyTable as C ON P.PoliNumb = C.LookupID AND P.InsuId = C.InsuID )");
                }


                //Making Insurer Query
                if ((Insurer != null) && Insurer.Count != 0)
                {

                    insurerTmpTable = commonLib.CreateTempTable(dbConn, "[" + tmpDBpath + "].TempInsurer", Insurer, "LookUpID");
                    strbuildJoin.Append("(");
                    strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempInsurer as K ON I.InsuID = K.IDFld)");
                    if (blnShowLicIC == true)
                    {
                        for (int c = 0; c < Insurer.Count; c++)
                        {
                            // Insurer ID 0 stands for the licensed data. Like the branch and sales
                            // channel checks, this loop can only keep the flag or clear it.
                            if (Convert.ToInt16(Insurer[c].Row["LookUpID"].ToString()) == 0)
                            {
                                blnShowLicIC = true;
                                break;
                            }
                            else
                            {
                                blnShowLicIC = false;
                            }


                        }
                    }

                }

                //Making Customer Table
                if ((Customer != null) && Customer.Count != 0)
                {
                    // Customers filter on P.MembId. blnCustomerExist lets the licensed half
                    // reapply this join after the builders are reset.
                    customerTmpTable = commonLib.CreateTempTable(dbConn, "[" + tmpDBpath + "].TempCustomer", Customer, "LookUpId");
                    strbuildJoin.Append("(");
                    strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempCustomer AS TC ON P.MembId = TC.IDFld)");
                    blnCustomerExist = true;
                }

                //Changing Date format
                if (fromDate != "" && toDate != "")
                {
                    // Convert.ToDateTime parses the incoming strings with the current culture. The
                    // dates are then rewritten with an invariant month name for the # literals.
                    fromDate = Convert.ToDateTime(fromDate).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    toDate = Convert.ToDateTime(toDate).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }

                //<--------------------Making FundLeder table--------------->
                strbuild.Append("SELECT P.GrouID,P.MembId, P.GrouName, P.GrouCode, T.PoliKey, P.PoliNumb, P.MembSalutation as Salutation, P.MembFullName as FullName, ");
                strbuild.Append("P.HeadName,P.HeadAddr1 AS Addr1, P.HeadAddr2 AS Addr2, P.HeadAddr3 AS Addr3,P.HeadAddr4 AS Addr4 ,P.HeadCity AS City, ");
                strbuild.Append("P.HeadPinCode AS PinCode, P.HeadDefaLandLine AS DefaLandLine, P.HeadDefaMobi AS DefaMobi, P.HeadBusiEmai AS BusiEmai,");
                strbuild.Append("P.CommDate, P.ProdID, P.ProdShorName,P.BranShorName as BranchShortname, D.FundId, F.FundShorName, T.TranDate, T.TranTypeId, ");
                // Opening, Debits, Credits and Description are constant columns, with the same
                // value on every row of both halves.
                strbuild.Append("T.TranID, D.NAV, D.Units, D.CBUnits, P.InsuShorName, P.InsuID, 0.1 AS Opening, 0.1 AS Debits, ");
                strbuild.Append("0.1 AS Credits, '' AS Description ,D.Remarks As Remark FROM ");
                strbuild.Append(strbuildJoin);
                // The seven opening parentheses match the seven joins that follow, each of which
                // ends in ')'.
                strbuild.Append("(((((((UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID)");
                strbuild.Append("INNER JOIN UXFundMast AS F ON D.FundId = F.FundID )");
                strbuild.Append("INNER JOIN vwPolicyDetails AS P ON T.PoliKey = P.PoliKey)");
                strbuild.Append(" INNER JOIN UXInsuMast as I ON P.InsuID=I.InsuID)");
                strbuild.Append(" INNER JOIN UXAgenMast as A ON P.AgenID=A.AgenID)");
                strbuild.Append(" INNER JOIN UCSaleChanMast AS S ON P.SaleChanID = S.SaleChanID)");
                strbuild.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                strbuild.Append(strbuildIN);


                // When only VMPro agency codes were chosen, the main query gets an always-false
                // condition, so it returns no rows and only the licensed half can supply data.
                if (agencyCodes == "" && ulipAgencyCode != "")
                {
                    strCondition = " Where 1=0";
                }
                if (agencyCodes != "")
                {
                    // Numeric codes become the IN list after the trailing comma is trimmed: 12,40,
                    // becomes IN (12,40). This condition and the 1=0 case above can never both
                    // apply.
                    strCondition = " Where P.AgenID IN (" + agencyCodes.TrimEnd(',') + ")";
                }
                if (fromDate != "" && toDate != "")
                {
                    if (strCondition != "")
                    {
                        // The date range joins an existing condition with AND, or starts the WHERE
                        // clause itself when there is no other condition.
                        strCondition = strCondition + " AND (T.TranDate >= #" + fromDate + "# and T.TranDate <= #" + toDate + "# )";
                    }
                    else
                    {
                        strCondition = " Where (T.TranDate >= #" + fromDate + "# and T.TranDate <= #" + toDate + "# )";
                    }
                }
                strbuild.Append(strCondition);
                //--------------------License coding starts here--------------//   
                if (blnShowLicIC == true)
                {
                    //for selecting only vm pro agency 
                    strCondition = "";
                    // The licensed half runs when VMPro codes were chosen or when there is no
                    // agency filter at all. With only numeric agency codes, it is skipped even if
                    // the flag is set.
                    if ((ulipAgencyCode != "") || (ulipAgencyCode == "" && agencyCodes == ""))
                    {
                        // The builders are reset because the licensed tables carry only the
                        // customer and policy filters. The branch, sales channel and insurer temp
                        // tables are not joined here.
                        strbuildJoin.Length = 0;
                        strbuildIN.Length = 0;
                        //we assume that the attributes used for filteration in the Ulipfund ledger same in ulipfundledger in ui part
                        if (blnCustomerExist == true)
                        {
                            strbuildJoin.Append("(");
                            strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempCustomer AS TC ON P.MembId = TC.IDFld)");
                        }
                        //Making Policy Query
                        if (Policy.Count > 0)
                        {
                            strbuildJoin.Append("(");
                            // CStr converts the licensed policy number to text before comparing it
                            // with LookupID.
                            strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempPolicyTable as C ON CStr(P.PoliNumb) = C.LookupID AND P.InsuId = C.InsuID)");
                        }
                        // The UNION needs the same column count and order as the first SELECT.
                        // FundDesc sits in the FundShorName position, and CBUnits is fixed at 0.
                        strbuild.Append(" Union ");
                        strbuild.Append("SELECT P.GrouID,P.MembId, P.GrouName, P.GrouCode, T.PolicyNo, P.PoliNumb, P.MembSalutation as Salutation, P.MembFullName as FullName, ");
                        strbuild.Append("P.HeadName,P.HeadAddr1 AS Addr1, P.HeadAddr2 AS Addr2, P.HeadAddr3 AS Addr3,P.HeadAddr4 AS Addr4 ,P.HeadCity AS City, ");
                        strbuild.Append("P.HeadPinCode AS PinCode, P.HeadDefaLandLine AS DefaLandLine, P.HeadDefaMobi AS DefaMobi, P.HeadBusiEmai AS BusiEmai,");
                        strbuild.Append("P.CommDate, P.ProdID, P.ProdShorName,P.BranShorName as BranchShortname,T.FundId, F.FundDesc, T.TranDate, T.TranTypeId, ");
                        strbuild.Append("T.TranID, T.NAV, T.NumbOfUnits, 0 AS [CBUnits], P.InsuShorName, P.InsuID, 0.1 AS Opening, 0.1 AS Debits, ");
                        strbuild.Append("0.1 AS Credits, '' AS Description,'' As Remark FROM ");
                        strbuild.Append(strbuildJoin);
                        strbuild.Append("(((ULUlipTran AS T ");
                        strbuild.Append("INNER JOIN SLULIPFundMast AS F ON T.FundId = F.FundID )");
                        strbuild.Append("INNER JOIN vwLicPolicyDetails AS P ON T.PolicyNo = P.PoliNumb)");
                        strbuild.Append("INNER JOIN Agmast as A ON P.AgencyCd = A.AgencyCd)");
                        strbuild.Append(strbuildIN);
                        // The licensed filter uses the quoted VMPro codes, and the date range then
                        // joins with AND. Without VMPro codes, the date range starts the WHERE
                        // clause.
                        if (ulipAgencyCode != "")
                        {
                            strbuild.Append(" WHERE P.AgencyCd IN (" + ulipAgencyCode.TrimEnd(',') + ")");
                            if (fromDate != "" && toDate != "")
                            {
                                strCondition = " AND (T.TranDate >= #" + fromDate + "# and T.TranDate <= #" + toDate + "# )";
                            }
                        }
                        else
                        {
                            if (fromDate != "" && toDate != "")
                            {
                                strCondition = " WHERE (T.TranDate >= #" + fromDate + "# and T.TranDate <= #" + toDate + "# )";
                            }
                        }
                        strbuild.Append(strCondition);
                    }
                }
                //-------------------License coding ends here---------------//
                dtFundLedger = dataLib.GetDataTable(dbConn, strbuild.ToString(), "REFundLedgerTable");
                DsInsurerUlipFundLedger = new DataSet("InsuUlipFundLedgerDataSet");
                DsInsurerUlipFundLedger.Tables.Add(dtFundLedger);
                //<--------------------Making fundid table--------------->
                strbuild.Length = 0;
                strbuildJoin.Length = 0;
                strbuildIN.Length = 0;
                // The builders are cleared, and the fund/insurer query reapplies only the policy
                // filter.
                if (Policy.Count > 0)
                {
                    strbuildJoin.Append("(");
                    strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempPolicyTable as C ON P.PoliNumb = C.LookupID AND P.InsuId = C.InsuID )");
                }
                // Lists each distinct fund/insurer pair with UX transactions for the selected
                // policies; no date range applies to this query.
                strbuild.Append("Select Distinct (FundID),Insurer from (SELECT D.FundId as FundID,P.InsuId As Insurer  FROM ");
                strbuild.Append(strbuildJoin);
                strbuild.Append("(UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID ) ");
                strbuild.Append(" INNER JOIN UXPolicy AS P ON T.PoliKey = P.PoliKey) ");
                strbuild.Append(strbuildIN);
                if (blnShowLicIC == true)
                {
                    strbuildJoin.Length = 0;
                    strbuildIN.Length = 0;
                    if (Policy.Count > 0)
                    {
                        strbuildJoin.Append("(");
                        // Licensed pairs come from ULUlipStat joined to ULUlipTran by policy
                        // number. The policy filter is compared as text through CStr.
                        strbuildIN.Append(" INNER JOIN [" + tmpDBpath + "].TempPolicyTable as C ON CStr(T.PolicyNo) = C.LookupID AND P.InsuId = C.InsuID )");
                    }
                    strbuild.Append(" Union ");
                    strbuild.Append("Select Distinct (FundID),Insurer FROM (");
                    strbuild.Append("SELECT D.FundId as FundID,P.InsuId AS Insurer FROM ");
                    strbuild.Append(strbuildJoin);
                    strbuild.Append("(ULUlipStat AS T INNER JOIN ULUlipTran AS D ON T.PolicyNo = D.PolicyNo ) ");
                    strbuild.Append(" INNER JOIN vwLicPolicyDetails AS P ON T.PolicyNo = P.PoliNumb) ");
                    strbuild.Append(strbuildIN);
                }
                // UniqFundID is not added to the DataSet; it only feeds the TempFundIdTable filter
                // below.
                DataTable UniqFundID = dataLib.GetDataTable(dbConn, strbuild.ToString(), "UniqueFundIDData");
                strbuild.Length = 0;
                strbuildIN.Length = 0;
                strbuildJoin.Length = 0;
                if (UniqFundID.DefaultView.Count > 0)
                {
                    string[] FundInsurerFilter = { "FundID", "Insurer" };
                    // The pairs are staged with both FundID and Insurer, so the NAV join matches a
                    // fund only for the insurer it was selected with. When there are no pairs, the
                    // NAV queries run over every fund.
                    string UnqID = commonLib.CreateTempTable(dbConn, "[" + tmpDBpath + "].TempFundIdTable", UniqFundID.DefaultView, FundInsurerFilter);
                    strbuildIN.Append(" ) INNER JOIN [" + tmpDBpath + "].TempFundIdTable as C ON  H.FundID = C.FundID AND F.InsuId = C.Insurer ");
                    strbuildJoin.Append("(");
                }
                // For each fund, the inner query finds the latest NavDate not after today (Access
                // Date()), and the outer join fetches that day's NAV, regardless of the report's
                // date range. A fund with NAVs on two past days and one future day returns the
                // later of the two past days.
                strbuild.Append("Select H.FundID, H.NavDate, H.NAV from ");
                strbuild.Append(strbuildJoin);
                strbuild.Append("((SELECT UXNAVHist.FundID, Max(UXNAVHist.NavDate) AS MaxOfNavDate ");
                strbuild.Append("FROM UXNAVHist WHERE (UXNAVHist.NavDate <= Date()) GROUP BY UXNAVHist.FundID) as innTable ");
                strbuild.Append("INNER JOIN UXFundMast AS F ON innTable.FundId = F.FundId) ");
                strbuild.Append("inner join UXNAVHist as H  on H.FundID = innTable.FundID and H.NavDate  = innTable.MaxOfNavDate ");
                strbuild.Append(strbuildIN);
                if (blnShowLicIC == true)
                {
                    strbuildJoin.Length = 0;
                    strbuildIN.Length = 0;
                    if (UniqFundID.DefaultView.Count > 0)
                    {
                        strbuildJoin.Append("(");
                        // Licensed NAVs come from ULNAVHist with the same latest-date rule,
                        // limited to the pairs whose Insurer is 0, the licensed insurer id.
                        strbuildIN.Append(" ) INNER JOIN [" + tmpDBpath + "].TempFundIdTable as C ON  H.FundID = C.FundID Where C.Insurer = 0");
                    }
                    strbuild.Append(" Union ");
                    strbuild.Append("Select H.FundID, H.NavDate, H.NAV from ");
                    strbuild.Append(strbuildJoin);
                    strbuild.Append("(SELECT ULNAVHist.FundID, Max(ULNAVHist.NavDate) AS MaxOfNavDate ");
                    strbuild.Append("FROM ULNAVHist WHERE (ULNAVHist.NavDate <= Date()) GROUP BY ULNAVHist.FundID) as innTable ");
                    strbuild.Append("inner join ULNAVHist as H on H.FundID = innTable.FundID and H.NavDate  = innTable.MaxOfNavDate ");
                    strbuild.Append(strbuildIN);
                }
                dtNavData = dataLib.GetDataTable(dbConn, strbuild.ToString(), "RENavHistData");
                DsInsurerUlipFundLedger.Tables.Add(dtNavData);
                // dataLib is cleared on success as well as in finally, so a second call on this
                // instance has no DataLib.
                dataLib = null;
                commonLib = null;
            }
            catch (System.Data.OleDb.OleDbException ex1)
            {
                // OleDbException is itself a SystemException, so its clause must come first. Both
                // clauses wrap the error with the method name and message and keep the original as
                // the inner exception. Exceptions of other types propagate unwrapped.
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.InsurerUlipFundLedger.ProcessReportData() " + ex1.Message, ex1);
            }
            catch (System.SystemException ex2)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.InsurerUlipFundLedger.ProcessReportData() " + ex2.Message, ex2);
            }
            finally
            {
                // Closes the connection whether the queries succeed or fail.
                if (dbConn != null)
                    dbConn.Close();
                dataLib = null;
                commonLib = null;

                Insurer = null;
                SaleChnl = null;
                Branch = null;
                Agency = null;
                Policy = null;
                Customer = null;
                strbuildIN = null;
                strbuildJoin = null;
                strbuild = null;
            }

            return DsInsurerUlipFundLedger;
        }
    }
}
