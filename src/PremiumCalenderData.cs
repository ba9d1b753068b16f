/*
 * Builds premium calendar data for one financial year: each premium installment due between April
 * of the chosen year and March of the next, for policies whose premium period overlaps that year.
 * Report parameters become temporary filter tables and bracketed joins, and one Access query over
 * this database fills the first table of the returned DataSet. If the ShowLicData flag is still
 * set after the branch, sales channel and insurer checks, a second query over the companion policy
 * view adds a second table. That table uses the same column names, reuses the customer temp table
 * and applies its own agency list. The connection is closed in finally whether the queries succeed
 * or fail, and data errors are rethrown in the application exception type.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using System.Configuration;
using System.Globalization;
using System.Text;



namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// Builds the premium calendar of policies whose premiums fall due in a given financial year.
    /// </summary>
    internal class PremiumCalenderData
    {
        #region Private Variables

        /// <summary>
        /// Created afresh at the start of each ProcessReportData call and cleared in its finally
        /// block, so it carries no state between calls.
        /// </summary>
        private CommonLib commonLibAccessDAL;
        /// <summary>
        /// Left null by the parameterless constructor, and ProcessReportData dereferences it
        /// without a check, so only instances built with a DataLib can produce data.
        /// </summary>
        private DataLib datalib = null;
        #endregion

        #region Constructor
        internal PremiumCalenderData()
        {

        }

        internal PremiumCalenderData(DataLib dataLibrary)
        {
            datalib = dataLibrary;
        }
        #endregion

        #region Process/ Generate Report Data
        /// <summary>
        /// Reads the filter parameters and creates a temp table and a bracketed join for each
        /// non-empty filter. It then runs the main query and, if displayLicInfo is still true, the
        /// companion query. The result is a DataSet named REpremCalenDataSet holding PremCalenData
        /// and, in that case, PremCalenDataVmpro. Any OleDb or system exception is rethrown
        /// wrapped, so on failure nothing is returned.
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet premCalendData = null;
            DataTable premCalTable = null;
            DataTable grouTable = null;
            DataView viewTempAgency = null;
            DataView viewTempBranch = null;
            DataView viewTempSaleChnl = null;
            DataView viewTempInsurer = null;
            DataView viewTempCustomerClassification = null;
            DataView viewTempPolicyHolder = null;
            string tempTablesDBPath = "";
            string tableNameBranch = "";
            string tableNameSaleChnl = "";
            string tableNameInsurer = "";
            string tableNameCustomer = "";
            int finYear = 0;
            bool mustJoinCustomer = false;
            string agencyCzSql = "";
            string vmProAgencyCzSql = "";
            string premStatSql = "";
            bool recordPol = false;
            bool lapsedPol = false;
            bool displayLicInfo = false;
            StringBuilder queryPremCalend = new StringBuilder();
            StringBuilder subQryPartial = new StringBuilder();
            StringBuilder joinStmt = new StringBuilder();
            IDbConnection dBConn = null;
            try
            {
                dBConn = datalib.GetConnection();
                
                commonLibAccessDAL = new CommonLib(datalib);
                // Database path used as the bracketed prefix of every temp table, giving names
                // such as [path].TempInsurer; both queries reach the temp tables through this
                // prefix.
                tempTablesDBPath = ConfigurationManager.AppSettings["TempDBPath"];
                // These are unboxing casts: a missing entry or a value of another type throws, and
                // the catch blocks below wrap that failure.
                recordPol = (bool)processParameters.Item("IncludeRecord").Value;
                lapsedPol = (bool)processParameters.Item("IncludeLapsed").Value;
                displayLicInfo = (bool)processParameters.Item("ShowLicData").Value;
                finYear = (int)processParameters.Item("FinancialYear").Value;
                // These views may be null or empty; each one is tested before use, and an empty
                // view adds no filter at all.
                viewTempAgency = (DataView)processParameters.Item("TempAgencyTable").Value;

                viewTempBranch = (DataView)processParameters.Item("TempBranchTable").Value;
                viewTempSaleChnl = (DataView)processParameters.Item("TempSaleChnlTable").Value;
                viewTempInsurer = (DataView)processParameters.Item("TempInsurerTable").Value;
                viewTempCustomerClassification = (DataView)processParameters.Item("TempCustomerGroupTable").Value;
                viewTempPolicyHolder = (DataView)processParameters.Item("TempPolicyHolderTable").Value;

                // Agencies are split by their Application column. Rows from any application other
                // than "VMPro" go into a numeric IN list for this database; VMPro rows go into a
                // quoted IN list used only by the companion query. Each list's trailing comma is
                // trimmed where its IN clause is built.
                if (viewTempAgency != null && viewTempAgency.Count != 0)
                {
                    for (int i = 0; i < viewTempAgency.Count; i++)
                    {
                        if (viewTempAgency[i].Row["Application"].ToString() != "VMPro")
                        {
                            // The agency ID comes from the second column and is forced through
                            // Int64, so a non-numeric value throws before it can reach the SQL;
                            // IDs 12 and 40 build the text 12,40,.
                            agencyCzSql = agencyCzSql + Convert.ToInt64(viewTempAgency[i].Row[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ",";
                        }
                        else
                        {
                            // Single quotes are doubled for the SQL literal, so an agency code O'K
                            // becomes 'O''K',.
                            vmProAgencyCzSql = vmProAgencyCzSql + "'" + viewTempAgency[i].Row[1].ToString().Replace("'", "''") + "',";
                            
                        }
                    }
                }
                if (viewTempBranch != null && viewTempBranch.Count != 0)
                {
                    // Each filter follows one pattern: one "(" goes into subQryPartial and one
                    // join ending in ")" goes into joinStmt, which keeps the nested Access joins
                    // balanced. With branch and insurer filters the FROM clause opens eight
                    // brackets: six for the fixed joins and two for these.
                    tableNameBranch = commonLibAccessDAL.CreateTempTable(dBConn, "[" + tempTablesDBPath + "].TempSaleChnlBranch", viewTempBranch, "LookUpID");
                    subQryPartial.Append("(");
                    joinStmt.Append(" INNER JOIN [" + tempTablesDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // displayLicInfo stays true only if some selected branch has LookUpID 1: the
                    // loop sets it false on each miss and breaks on the first hit. Branches with
                    // LookUpID 3 and 1 keep it true; 3 and 4 turn it false.
                    if (displayLicInfo)
                    {
                        for (int i = 0; i < viewTempBranch.Count; i++)
                        {
                            // 1 in Branch's Look up ID for VMPro
                            if (Convert.ToInt16(viewTempBranch[i].Row["LookUpID"]) == 1)
                            { 
                                displayLicInfo = true;
                                break;
                            }
                            else
                                displayLicInfo = false;
                        }
                    }
                }
                if (viewTempSaleChnl != null && viewTempSaleChnl.Count != 0)
                {
                    tableNameSaleChnl = commonLibAccessDAL.CreateTempTable(dBConn, "[" + tempTablesDBPath + "].TempSalesChannel", viewTempSaleChnl, "LookUpID");
                    subQryPartial.Append("(");
                    joinStmt.Append(" INNER JOIN [" + tempTablesDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                    // This check runs only while displayLicInfo is still true, so once an earlier
                    // filter has cleared it, this loop is skipped and the flag stays false.
                    if (displayLicInfo)
                    {
                        for (int i = 0; i < viewTempSaleChnl.Count; i++)
                        {
                            // 1 in Sales Channel's Look up ID for VMPro
                            if (Convert.ToInt16(viewTempSaleChnl[i].Row["LookUpID"]) == 1)
                            {
                                displayLicInfo = true;
                                break;
                            }
                            else
                                displayLicInfo = false;
                        }
                    }
                }
                if (viewTempInsurer != null && viewTempInsurer.Count != 0)
                {
                    tableNameInsurer = commonLibAccessDAL.CreateTempTable(dBConn, "[" + tempTablesDBPath + "].TempInsurer", viewTempInsurer, "LookUpID");
                    subQryPartial.Append("(");
                    joinStmt.Append(" INNER JOIN [" + tempTablesDBPath + "].TempInsurer as I ON V.InsuID = I.IDFld)");
                    // Same narrowing as the two checks above; a false left by either of them skips
                    // this loop.
                    if (displayLicInfo)
                    {
                        for (int i = 0; i < viewTempInsurer.Count; i++)
                        {
                            // 0 in Insurer's Look up ID for VMPro
                            if (Convert.ToInt16(viewTempInsurer[i].Row["LookUpID"]) == 0)
                            {
                                displayLicInfo = true;
                                break;
                            }
                            else
                                displayLicInfo = false;
                        }
                    }
                }
                // Either customer view alone is enough to build the customer filter; both views
                // are passed to GetGroupMembersTable together, and the temp table is keyed on
                // MembId.
                if ((viewTempCustomerClassification != null && viewTempCustomerClassification.Count != 0) ||
                    (viewTempPolicyHolder != null && viewTempPolicyHolder.Count != 0))
                {
                    grouTable = commonLibAccessDAL.GetGroupMembersTable(viewTempCustomerClassification, viewTempPolicyHolder);
                    tableNameCustomer = commonLibAccessDAL.CreateTempTable(dBConn, "[" + tempTablesDBPath + "].TempCustomer", grouTable, "MembId");
                    subQryPartial.Append("(");
                    joinStmt.Append(" INNER JOIN [" + tempTablesDBPath + "].TempCustomer as TC ON M.MembId = TC.IDFld)");
                    // Records that TempCustomer exists, so the companion query can join the same
                    // temp table instead of building it again.
                    mustJoinCustomer = true;
                }

                // These status codes are excluded in every run; IncludeRecord and IncludeLapsed
                // can only keep further codes off the list. With both flags false the list is
                // 3,5,6,7,8,4.
                premStatSql = "3,5,6,7";
                if (!recordPol)
                    premStatSql += ",8";
                if (!lapsedPol)
                    premStatSql += ",4";
                
                // 'MI' tags each row with its source; the companion query aliases its columns to
                // these same names so both tables share one layout.
                queryPremCalend.Append("SELECT 'MI' AS Application,H.GrouID, H.GrouCode, H.GrouName,H.ShorName as HeadName,M.ShorName,P.BranShorName as BranchShortname,");
                queryPremCalend.Append("H.Addr1,H.Addr2,H.Addr3,H.Addr4,H.City,H.PinCode,H.PersEmai,H.BusiEmai,H.DefaLandLine,H.DefaMobi,");
                queryPremCalend.Append("V.InsuID,V.InsuShorName,V.ProdShorName,P.PoliKey,P.PoliNumb,P.CommDate,P.SumAssu,");
                queryPremCalend.Append("PS.InstPrem,P.Term,P.PremTerm,PS.PaymMode,P.PremMont,PS.DueDate");
                queryPremCalend.Append(" FROM ((((((" + subQryPartial + "UXPolicy AS P INNER JOIN ");
                // The inner join with the schedule rows due in the year gives one output row per
                // installment in the window. For a FinancialYear of N the window runs from 1 April
                // of N through 31 March of N+1, both ends included.
                queryPremCalend.Append(" (SELECT PoliKey,DueDate,PaymMode,InstPrem FROM UXPoliPremSche WHERE DueDate BETWEEN #01/Apr/" + finYear + "# AND #31/Mar/" + Convert.ToString(finYear + 1) + "#)");
                queryPremCalend.Append(" PS ON P.PoliKey=PS.PoliKey)");
                queryPremCalend.Append(" INNER JOIN UCGrouDeta AS M ON M.MembID = P.MembID)");
                queryPremCalend.Append(" INNER JOIN vwBaseGroupAddressTelephone AS H ON H.GrouId=M.GrouId)");

                queryPremCalend.Append(" INNER JOIN vwInsuProdPopUp AS V ON P.ProdId = V.ProdId)");

                queryPremCalend.Append(" INNER JOIN UCSaleChanMast AS S ON P.SaleChanID = S.SaleChanID)");
                queryPremCalend.Append(" INNER JOIN UCBranMast AS B ON S.BranID=B.BranID)");
                // The filter joins come after the six fixed ones, and each closes one of the extra
                // brackets opened by subQryPartial.
                queryPremCalend.Append(joinStmt);
                // If only VMPro agencies were chosen, "1=0" empties this database's half, so that
                // only companion policies appear, and those only while the companion data is shown.
                if (agencyCzSql != "")
                {
                    // Each branch ends with WHERE or AND, so the date and status conditions
                    // appended next always follow a valid connector.
                    queryPremCalend.Append(" WHERE P.AgenID IN (" + agencyCzSql.TrimEnd(',') + ") AND ");
                }
                else if (agencyCzSql == "" && vmProAgencyCzSql != "")
                {
                    queryPremCalend.Append(" WHERE 1=0 AND ");
                }
                else
                {
                    queryPremCalend.Append(" WHERE ");
                }

                // Keeps policies whose premium period overlaps the year: begun before 1 April of
                // N+1 and not ending before 1 April of N. A policy begun in May of N+1 is
                // therefore excluded.
                queryPremCalend.Append(" P.CommDate< #01/Apr/" + Convert.ToString(finYear + 1) + "#");
                queryPremCalend.Append(" And P.PremEndDate>= #01/Apr/" + Convert.ToString(finYear) + "#");
                // Rows with payment mode 'S', or with any status in premStatSql, are dropped.
                queryPremCalend.Append(" And P.PaymMode<>'S' And P.PoliStatCode NOT IN (" + premStatSql + ")");


                // To Fill Data Table
                premCalTable = datalib.GetDataTable(dBConn, queryPremCalend.ToString(), "PremCalenData");
                premCalendData = new DataSet("REpremCalenDataSet");
                premCalendData.Tables.Add(premCalTable);
                // Runs only when ShowLicData was set and no branch, sales channel or insurer check
                // cleared it; otherwise the DataSet holds only the first table.
                if (displayLicInfo)
                {
                    // The companion view uses letter status codes, built the same way: a fixed
                    // list plus 'R' and 'L' unless IncludeRecord or IncludeLapsed is set.
                    premStatSql = "'F','S','M','D'";
                    if (!recordPol)
                        premStatSql += ",'R'";
                    if (!lapsedPol)
                        premStatSql += ",'L'";

                    // Clearing the builder lets it be reused; without this step the companion
                    // SELECT would be appended to the first query's text.
                    queryPremCalend.Length = 0;
                    queryPremCalend.Append(" SELECT 'VMPro' AS Application,A.GrouID, A.GrouCode, A.GrouName,A.HeadName,A.MembName as ShorName,A.BranShorName as BranchShortname,");
                    queryPremCalend.Append("A.HeadAddr1 as Addr1,A.HeadAddr2 as Addr2,A.HeadAddr3 as Addr3,A.HeadAddr4 as Addr4,");
                    queryPremCalend.Append("A.HeadCity as City,A.HeadPinCode as PinCode,A.HeadPersEmai as PersEmai,");
                    queryPremCalend.Append("A.HeadBusiEmai as BusiEmai,A.HeadDefaLandLine as DefaLandLine,A.HeadDefaMobi as DefaMobi,A.InsuID,");
                    // The companion view supplies no policy key here, so a constant 0 keeps the
                    // PoliKey column in the shared layout.
                    queryPremCalend.Append("A.InsuShorName,A.ProdShorName,0 as PoliKey,A.PoliNumb,A.CommDate,A.SumAssu, ");
                    // The due date comes from FUPDate and no due-date window is applied; only the
                    // commencement and premium-end tests below limit these rows to the year.
                    queryPremCalend.Append("A.Premium as InstPrem,A.Term,A.PremTerm,A.PaymMode,A.PremMont,A.FUPDate as [DueDate]");
                    queryPremCalend.Append(" FROM vwLicPolicyDetails A ");
                    // Only the customer filter reaches this query; branch, sales channel and
                    // insurer selections act only through displayLicInfo.
                    if (mustJoinCustomer)
                    {
                        queryPremCalend.Append(" INNER JOIN [" + tempTablesDBPath + "].TempCustomer AS C ON A.MembId = C.IDFld");
                    }
                    // Agency handling mirrors the main query: VMPro codes filter here, and when
                    // only other agencies were chosen, '1=0' empties this half.
                    if (vmProAgencyCzSql != "")
                    {
                        queryPremCalend.Append(" WHERE A.AgencyCd IN (" + vmProAgencyCzSql.TrimEnd(',') + ") AND ");
                    }
                    else if (displayLicInfo && agencyCzSql != "" && vmProAgencyCzSql == "")
                    {
                        queryPremCalend.Append(" WHERE 1=0 AND ");
                    }
                    else
                    {
                        queryPremCalend.Append(" WHERE ");
                    }
                    

                    queryPremCalend.Append(" A.CommDate< #01/Apr/" + Convert.ToString(finYear + 1) + "#");
                    // Same overlap test as the main query, but the excluded payment mode here is
                    // 'O'.
                    queryPremCalend.Append(" And A.PremEndDate>= #01/Apr/" + Convert.ToString(finYear) + "# And A.PaymMode <>'O'");
                    queryPremCalend.Append(" And A.Status NOT IN (" + premStatSql + ")");

                    // Added as the second table of the DataSet, after PremCalenData.
                    premCalTable = datalib.GetDataTable(dBConn, queryPremCalend.ToString(), "PremCalenDataVmpro");
                    premCalendData.Tables.Add(premCalTable);
                }
            }
            catch (System.Data.OleDb.OleDbException oldbExp)
            {
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumCalenderData.ProcessReportData() " + oldbExp.Message, oldbExp);
            }
            catch( System.SystemException exp )
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.PremiumCalenderData.ProcessReportData() " + exp.Message, exp);
            }
            finally
            {
                // Runs on success and on failure; the null check covers a GetConnection call that
                // threw before assigning.
                if (dBConn != null)
                    dBConn.Close();
                commonLibAccessDAL = null;

                viewTempPolicyHolder = null;
                viewTempAgency = null;
                viewTempBranch = null;
                viewTempSaleChnl = null;
                viewTempCustomerClassification = null;
                viewTempInsurer = null;

                queryPremCalend = null;

            }

            // Reached only on success, with one or two tables in the DataSet.
            return premCalendData;
        }
        #endregion
    }

}
