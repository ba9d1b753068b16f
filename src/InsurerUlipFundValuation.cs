using System;
using System.Configuration;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// Builds the unit-linked fund valuation report. It selects the policies, then their fund unit
    /// transactions, then the latest NAV for each fund they hold, and returns these as tables of
    /// one DataSet.
    /// </summary>
    public class InsurerUlipFundValuation : IProcessReportData
    {
        private DataLib dataLib;
        private CommonLib commonLib;

        public InsurerUlipFundValuation()
        {
        }

        /// <summary>
        /// ProcessReportData reads dataLib, so this is the constructor that makes a usable
        /// instance.
        /// </summary>
        public InsurerUlipFundValuation(DataLib dataLibrary)
        {
            dataLib = dataLibrary;
        }
        /// <summary>
        /// Tables are added in this order: REFundValCustomerData, REFundValuationData, then
        /// RENavHistData. RENavHistData is added only when at least one transaction row was found.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {

            DataSet result;
            DataTable fundNavHistoryTable = null;
            DataView tmpGrpView = null;
            System.Data.IDbConnection connection = null;
            string tmpFundIdTableName, tmpPolicyTableName, tmpCustomerTableName, tmpInsurerTableName;
            DataTable customerReportTable, uniqueFundIdTable;
            System.Text.StringBuilder customerDataQyery = new System.Text.StringBuilder();
            System.Text.StringBuilder customerQyeryFromClause = new System.Text.StringBuilder();
            System.Text.StringBuilder customerQyeryWhereClause = new System.Text.StringBuilder();

            bool ConsiderNegativeUnits = false;



            DataView dvwinsuSlected = null;
            DataView dvwrespBranch = null;
            DataView satDataView = null;
            DataView csataDataView = null;
            DataView dvwSalRespCnlSelected = null;
            string strAgent = "";
            string strSatAgent = "";
            string strInsClause = "";



            try
            {
                connection = dataLib.GetConnection();

                commonLib = new CommonLib(dataLib);

                // Temp tables live in the database at this path. Queries reach them with the
                // bracketed "[path].Table" form.
                string tempPath = System.Configuration.ConfigurationManager.AppSettings["TempDBPath"];

                tmpGrpView = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                csataDataView = (DataView)processParameters.Item("TempCustomerTable").Value;               
                dvwinsuSlected = (DataView)processParameters.Item("TempInsurerTable").Value;
                satDataView = (DataView)processParameters.Item("TempAgencyTable").Value;                
                dvwrespBranch = (DataView)processParameters.Item("TempBranchTable").Value;               
                dvwSalRespCnlSelected = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                // Convert.ToBoolean on a string accepts only "True" or "False" in any case. Any
                // other text throws FormatException, which the SystemException handler wraps. This
                // flag decides whether the second-source query halves are unioned in.
                ConsiderNegativeUnits = Convert.ToBoolean(processParameters.Item("ShowLicData").Value.ToString());

                //This is the starting step. It simply to filter the records based on the Customer Group. 
                DataTable memberIdTable = commonLib.GetGroupMembersTable(tmpGrpView, csataDataView);

                bool isGroupselected = false;
                if (memberIdTable != null && memberIdTable.Rows.Count > 0)
                {
                    // Each optional filter adds one "(" here and its closing ")" at the end of its
                    // join. The parentheses must stay paired for the nested INNER JOIN syntax
                    // Access needs, so add and remove these two pieces together.
                    tmpCustomerTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempCustomer", memberIdTable, "MembId");
                    customerQyeryFromClause.Append("(");
                    customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempCustomer as C ON P.MembId = C.IDFld)");
                    isGroupselected = true;
                }

                if (satDataView != null && satDataView.Count != 0)
                {
                    for (int i = 0; i < satDataView.Count; i++)
                    {
                        // VMPro agents are matched on the second source's text AgencyCd, so they
                        // are quoted and single quotes are doubled. Other agents are parsed as
                        // Int64 with the invariant culture, so a non-numeric value throws here.
                        if (satDataView[i].Row["Application"].ToString() == "VMPro")
                        {
                            strSatAgent += "'" + satDataView[i].Row[1].ToString().Replace("'", "''") + "',";
                        }
                        else
                        {
                            strAgent += Convert.ToInt64(satDataView[i].Row[1], System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                        }
                    }
                }
                if (dvwrespBranch != null && dvwrespBranch.Count != 0)
                {
                    tmpCustomerTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempSaleChnlBranch", dvwrespBranch, "LookUpID");
                    customerQyeryFromClause.Append("(");
                    customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // The branch check can only keep the flag or clear it. If the flag is already
                    // false it stays false. If true, it stays true only when some LookUpID equals
                    // 1.
                    if (ConsiderNegativeUnits)
                    {
                        for (int i = 0; i < dvwrespBranch.Count; i++)
                        {
                            if (Convert.ToInt16(dvwrespBranch[i].Row["LookUpID"]) == 1)
                            {
                                ConsiderNegativeUnits = true;
                                break;
                            }
                            else
                                ConsiderNegativeUnits = false;
                        }
                    }
                }
                if (dvwSalRespCnlSelected != null && dvwSalRespCnlSelected.Count != 0)
                {
                    tmpCustomerTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempSalesChannel", dvwSalRespCnlSelected, "LookUpID");
                    customerQyeryFromClause.Append("(");
                    customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");

                    // Same rule as the branch check, applied to the sales channels.
                    if (ConsiderNegativeUnits)
                    { 
                    for (int i = 0; i < dvwSalRespCnlSelected.Count; i++)
                    {
                        if (Convert.ToInt16(dvwSalRespCnlSelected[i].Row["LookUpID"]) == 1)
                        {
                            ConsiderNegativeUnits = true;
                            break;
                        }
                        else
                            ConsiderNegativeUnits = false;
                    }
                    }
                }


                if (dvwinsuSlected != null && dvwinsuSlected.Count != 0)
                {
                    tmpInsurerTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempInsurer", dvwinsuSlected, "LookUpID");
                    customerQyeryFromClause.Append("(");
                    customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempInsurer as A ON P.InsuID = A.IDFld)");
                                
                    // Same rule as the branch check, with LookUpID 0: if the flag is set, insurers
                    // {0, 5} keep it and {5} clears it.
                    if (ConsiderNegativeUnits)
                    {
                        for (int i = 0; i < dvwinsuSlected.Count; i++)
                        {
                            if (Convert.ToInt16(dvwinsuSlected[i].Row["LookUpID"].ToString()) == 0)
                            {
                                ConsiderNegativeUnits = true;
                                break;
                            }
                            else
                                ConsiderNegativeUnits = false;
                        }
                    }
                }

                customerDataQyery.Append("SELECT P.PoliKey, P.MembID, P.InsuID, P.PoliNumb, P.InsuShorName AS Insurer, P.ProdID, ");
                customerDataQyery.Append("P.ProdShorName AS Product, P.CommDate, P.BranShorName AS Branch, P.InstPrem AS Premium, ");
                customerDataQyery.Append("P.GrouId,P.GrouCode AS GroupCode, P.MembFullName AS MembName, P.Membsalutation as  [salutation], P.HeadSalutation, P.HeadName, ");
                customerDataQyery.Append("P.HeadFullName, P.HeadLastName, P.HeadGender, P.HeadAddr1 as Addr1, P.HeadAddr2 as Addr2, P.HeadAddr3 as Addr3, ");
                customerDataQyery.Append("P.HeadAddr4 as Addr4, P.HeadBusiEmai as BusiEmai, P.HeadCity as [City], ");
                customerDataQyery.Append("P.HeadPinCode as  [PinCode], P.HeadDefaLandLine as DefaLandLine, ");
                customerDataQyery.Append("P.HeadDefaMobi as DefaMobi, P.HeadSubAreaID AS AreaID, P.GrouName, P.TotalPremPaid ");
                customerDataQyery.Append("FROM " + customerQyeryFromClause.ToString() + " ((vwPolicyDetailsComprehensive AS P ");
                customerDataQyery.Append(" INNER JOIN UCSaleChanMast AS S ON P.SaleChanID = S.SaleChanID)");
                customerDataQyery.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                customerDataQyery.Append(customerQyeryWhereClause);
                strInsClause = "Where P.UnitLink = true ";
                
                // With only VMPro agents picked, "1=0" makes the first SELECT return nothing. The
                // result then holds only second-source policies that match those agents, and those
                // only with the second source on.
                if (strAgent == "" && strSatAgent != "")
                {
                    strInsClause += " AND 1=0";
                }
                if (strAgent != "")
                {
                    strInsClause = strInsClause + " AND P.AgenID IN (" + strAgent.TrimEnd(',') + ")";
                }
                customerDataQyery.Append(strInsClause);
                // The second-source SELECT rebuilds its own join text. It reuses only the group
                // filter, because branch, channel and insurer joins do not apply to
                // vwLicPolicyDetails.
                if (ConsiderNegativeUnits)
                {
                    customerQyeryFromClause.Length = 0;
                    customerQyeryWhereClause.Length = 0;
                    if (isGroupselected)
                    {
                        customerQyeryFromClause.Append("(");
                        customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempCustomer as E ON P.MembId = E.IDFld )");
                    }
                    // UNION needs this SELECT to have the same column count and order as the first
                    // one, so change both lists together. UNION also drops rows that are identical
                    // in both halves.
                    customerDataQyery.Append(" Union ");
                    customerDataQyery.Append("SELECT PoliKey, MembID, InsuID, PoliNumb, InsuShorName AS Insurer, ProdID, ");
                    customerDataQyery.Append("ProdShorName AS Product, CommDate, BranShorName AS Branch, Premium, ");
                    customerDataQyery.Append("GrouId,GrouCode AS GroupCode, MembFullName AS MembName, Membsalutation as  [salutation], HeadSalutation, HeadName, ");
                    customerDataQyery.Append("HeadFullName, HeadLastName, HeadGender, HeadAddr1 as Addr1, HeadAddr2 as Addr2, HeadAddr3 as Addr3, ");
                    customerDataQyery.Append("HeadAddr4 as Addr4, HeadBusiEmai as BusiEmai, HeadCity as [City], ");
                    customerDataQyery.Append("HeadPinCode as  [PinCode], HeadDefaLandLine as DefaLandLine, ");
                    customerDataQyery.Append("HeadDefaMobi as DefaMobi, HeadSubAreaID AS AreaID, GrouName, TotalPremPaid ");
                    customerDataQyery.Append("FROM " + customerQyeryFromClause.ToString() + " vwLicPolicyDetails AS P ");
                    customerDataQyery.Append(customerQyeryWhereClause);
                    customerDataQyery.Append("Where UnitLink = true ");
                    if (strSatAgent != "")
                    {
                        customerDataQyery.Append(" AND P.AgencyCd IN (" + strSatAgent.TrimEnd(',') + ")");
                    }
                }

                customerReportTable = dataLib.GetDataTable(connection, customerDataQyery.ToString(), "REFundValCustomerData");
                result = new DataSet("FundValuationDataSet");
                result.Tables.Add(customerReportTable);

                string[] columnsName = new string[2];
                columnsName.SetValue("PoliKey", 0);
                columnsName.SetValue("InsuID", 1);

                // The temp policy table is keyed on PoliKey and InsuID together. A PoliKey from
                // the second source is told apart from the same number in the first by its InsuID.
                tmpPolicyTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempPolicyTable", customerReportTable.DefaultView, columnsName);
                customerDataQyery.Length = 0;
                customerQyeryFromClause.Length = 0;
                customerQyeryWhereClause.Length = 0;

                customerQyeryFromClause.Append("(");
                customerQyeryWhereClause.Append("INNER JOIN [" + tempPath + "].TempPolicyTable as C ON P.PoliKey = C.PoliKey AND P.InsuId = C.InsuID )");

                // First-source rows have no top-up or withdrawal figures, so both are written as
                // 0. This keeps the columns in line with the unioned second-source rows.
                customerDataQyery.Append("SELECT F.PoliKey, F.FundId, F.FundShorName, F.CBUnits as Units,0 as TopUp, ");
                customerDataQyery.Append("0 as Withdrawal,F.TranDate, F.NAV FROM ((");
                customerDataQyery.Append(customerQyeryFromClause.ToString());
                customerDataQyery.Append(" vwUlipTranDetails as F)");
                customerDataQyery.Append(" inner join UXPolicy P ON F.PoliKey = P.PoliKey)");

                customerDataQyery.Append(customerQyeryWhereClause);
                if (!ConsiderNegativeUnits)
                    customerDataQyery.Append(" Order By F.PoliKey,F.FundID,F.TranDate,F.TranID");
                // The second-source half keeps only temp policies with InsuID 0. CDbl converts
                // F.PoliKey so it can be compared with the temp table's PoliKey. This WHERE comes
                // inside customerQyeryWhereClause, after the closing parenthesis.
                if (ConsiderNegativeUnits)
                {
                    customerQyeryFromClause.Length = 0;
                    customerQyeryWhereClause.Length = 0;
                    customerQyeryFromClause.Append("(");
                    customerQyeryWhereClause.Append("INNER JOIN [" + tempPath + "].TempPolicyTable as C ON CDbl(F.PoliKey) = C.PoliKey) Where C.InsuID = 0");
                    customerDataQyery.Append(" Union ");
                    customerDataQyery.Append("SELECT F.PoliKey, UXFundMast.FundId, F.FundShorName, F.Units,I.TopUp, I.Withdrawal,F.TranDate, F.NAV From ((");
                    customerDataQyery.Append(customerQyeryFromClause);
                    customerDataQyery.Append("vwLicUlipFundWiseUnits AS F INNER JOIN vwLicUlipInvestment AS I ON F.PoliKey = I.PoliKey )");
                    // Second-source fund ids are mapped through UXFundMast.VMProFundID, so the
                    // output FundId uses the same ids as the first source.
                    customerDataQyery.Append("INNER JOIN UXFundMast ON F.FundId=UXFundMast.VMProFundID)");
                    customerDataQyery.Append(customerQyeryWhereClause);
                    // A UNION is ordered once, after its last SELECT, by the output column names.
                    customerDataQyery.Append(" Order By PoliKey,FundID,TranDate");

                }

                fundNavHistoryTable = dataLib.GetDataTable(connection, customerDataQyery.ToString(), "REFundValuationData");
                result.Tables.Add(fundNavHistoryTable);

                customerDataQyery.Length = 0;
                customerQyeryFromClause.Length = 0;
                customerQyeryWhereClause.Length = 0;
                customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempPolicyTable as C ON P.PoliKey = C.PoliKey AND P.InsuId = C.InsuID )");

                // Without transactions there are no funds to price, so the fund id and NAV queries
                // are skipped.
                if (fundNavHistoryTable.Rows.Count > 0)
                {
                    //Query to get the distinct FundIds for the selected Policy
                    customerDataQyery.Append("Select Distinct (FundID),Insurer from (");
                    customerDataQyery.Append("SELECT D.FundId as FundID,P.InsuId As Insurer  ");
                    customerDataQyery.Append(" FROM ((UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID )");
                    customerDataQyery.Append(" INNER JOIN UXPolicy AS P ON T.PoliKey = P.PoliKey)");
                    customerDataQyery.Append(customerQyeryWhereClause);


                    if (ConsiderNegativeUnits)
                    {
                        customerDataQyery.Append(" Union ");
                        customerDataQyery.Append("Select Distinct (FundID),Insurer FROM (");
                        customerDataQyery.Append(" SELECT MI.FundID,P.InsuId AS Insurer ");
                        // Second-source fund ids are mapped to UXFundMast ids, the same way as in
                        // the transaction query.
                        customerDataQyery.Append(" FROM (((ULUlipStat AS T INNER JOIN ULUlipTran AS D ON T.PolicyNo = D.PolicyNo ) ");
                        customerDataQyery.Append(" INNER JOIN UXFundMast MI ON MI.VMProFundId=D.FundID)");
                        customerDataQyery.Append(" INNER JOIN vwLicPolicyDetails AS P ON T.PolicyNo = P.PoliNumb)");
                        customerDataQyery.Append(customerQyeryWhereClause);
                    }

                    uniqueFundIdTable = dataLib.GetDataTable(connection, customerDataQyery.ToString(), "UniqueFundIDData");
                    columnsName = new string[2];
                    columnsName.SetValue("FundID", 0);
                    columnsName.SetValue("Insurer", 1);

                    // The temp fund table is keyed on FundID and Insurer. The NAV join below
                    // matches on FundID only.
                    tmpFundIdTableName = commonLib.CreateTempTable(connection, "[" + tempPath + "].TempFundIdTable", uniqueFundIdTable.DefaultView, columnsName);
                    customerDataQyery.Length = 0;
                    customerQyeryFromClause.Length = 0;
                    customerQyeryWhereClause.Length = 0;

                    customerQyeryFromClause.Append("(");
                    customerQyeryWhereClause.Append(" INNER JOIN [" + tempPath + "].TempFundIdTable as C ON  H.FundID = C.FundID)");

                    customerDataQyery.Append("Select H.FundID, H.NavDate, H.NAV from ");
                    customerDataQyery.Append(customerQyeryFromClause);
                    // For each fund, the inner query takes the latest NavDate on or before today's
                    // date (Date()). Joining UXNAVHist back on FundID and that date returns its
                    // NAV. If one fund has two rows on that date, both come back.
                    customerDataQyery.Append("(((SELECT UXNAVHist.FundID, Max(UXNAVHist.NavDate) AS MaxOfNavDate ");
                    customerDataQyery.Append("FROM UXNAVHist WHERE (UXNAVHist.NavDate <= Date()) GROUP BY UXNAVHist.FundID) as innTable ");
                    // Joining UXFundMast drops NAV history for funds that are not in the fund
                    // master.
                    customerDataQyery.Append("INNER JOIN UXFundMast AS F ON innTable.FundId = F.FundId) ");
                    customerDataQyery.Append("inner join UXNAVHist as H  on H.FundID = innTable.FundID and H.NavDate  = innTable.MaxOfNavDate ) ");
                    customerDataQyery.Append(customerQyeryWhereClause);

                    fundNavHistoryTable = null;
                    fundNavHistoryTable = dataLib.GetDataTable(connection, customerDataQyery.ToString(), "RENavHistData");
                    result.Tables.Add(fundNavHistoryTable);
                }
            }
            catch (System.Data.OleDb.OleDbException oleDbException)
            {
                // The OleDb error is wrapped with the method name, and the original is kept as the
                // inner exception.
                throw new Bralerio.AppServices.Exception.Exception("SQL EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MIREClient.InsurerUlipFundValuation.ProcessReportData() " + oleDbException.Message, oleDbException);
            }
            catch (System.SystemException systemException)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MIREClient.InsurerUlipFundValuation.ProcessReportData() " + systemException.Message, systemException);
            }
            finally
            {
                if (connection != null)
                    connection.Close();
                // dataLib is cleared after every call, so an instance runs ProcessReportData only
                // once.
                dataLib = null;
                commonLib = null;
                customerDataQyery = null;
                satDataView = null;
                dvwinsuSlected = null;
                dvwrespBranch = null;
                dvwSalRespCnlSelected = null;
                tmpGrpView = null;
            }
            return result;

        }
    }
}
