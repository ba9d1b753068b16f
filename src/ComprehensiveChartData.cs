/*
 * Builds the data set for a comprehensive policy chart report by running a series of Jet SQL
 * queries over one OLE DB connection and adding each result as a named table. Process parameters
 * supply a cash flow date, a LIC flag and optional lookup views. Each non-empty branch, sales
 * channel, insurer, customer group or policy holder view is copied into a table in the temp
 * database and joined into the queries as a filter. The same join fragments, status lists and
 * agent lists are reused across the policy, cash flow, rider, calendar and fund queries, so they
 * must all be built before any query is assembled.
 */
namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    using Bralerio.AppServices.Exception;
    using Bralerio.Shared.DataAccess;
    using Bralerio.Shared.Report;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;

    /// <summary>
    /// Holds no state between calls apart from the DataLib passed in, so one instance can serve
    /// repeated ProcessReportData calls.
    /// </summary>
    internal class ComprehensiveChartData
    {
        /// <summary>
        /// Created afresh from datalib on each ProcessReportData call and reset to null in its
        /// finally block.
        /// </summary>
        private CommonLib commonLibAccessDAL;
        /// <summary>
        /// Supplies the connection and runs every query. With the parameterless constructor it
        /// stays null, and ProcessReportData then fails at GetConnection with a
        /// NullReferenceException, which the SystemException handler rethrows wrapped.
        /// </summary>
        private DataLib datalib = null;

        internal ComprehensiveChartData()
        {
        }

        internal ComprehensiveChartData(DataLib dataLibrary)
        {
            this.datalib = dataLibrary;
        }

        /// <summary>
        /// Returns a DataSet named RECompreChartDataSet whose tables come in this order:
        /// outputData, CashFlowData, RiderDetails, PremiumCalendarData, then
        /// PremiumCalendarDataVMPro only when LIC data stays enabled, then REFundValuationData,
        /// RENavHistData and MembGrouMapp.
        /// </summary>
        internal DataSet ProcessReportData(ProcessParameters processParameters)
        {
            DataSet dataSet;
            DataTable reportTable = null;
            DataTable premiumCalendarTable = null;
            DataTable uniqueFundTable = null;
            DataTable fundValuationTable = null;
            DataTable navHistoryTable = null;
            DataView agencyView = null;
            DataView insurerView = null;
            DataView branchView = null;
            DataView salesChannelView = null;
            DataView customerGroupView = null;
            DataView policyStatusView = null;
            DataView policyHolderView = null;
            bool includeLapsed = false;
            bool includeRecord = false;
            bool showLicData = false;
            bool generateCalendar = false;
            string agentIds = "";
            string vmProAgencyCodes = "";
            string policyStatusCodes = "";
            string licStatusCodes = "";
            string tempDBPath = "";
            string customerTempTable = "";
            string branchTempTable = "";
            string salesChannelTempTable = "";
            string insurerTempTable = "";
            string fundTempTable = "";
            StringBuilder query = new StringBuilder();
            // Each filter appends one opening parenthesis to an open builder and a join ending in
            // a closing parenthesis to the matching joins builder, because Jet SQL needs every
            // extra join nested in its own parentheses. The report, calendar and lic pairs serve
            // different queries, whose table aliases differ.
            StringBuilder reportJoinOpen = new StringBuilder();
            StringBuilder calendarJoinOpen = new StringBuilder();
            StringBuilder licJoinOpen = new StringBuilder();
            StringBuilder reportJoins = new StringBuilder();
            StringBuilder calendarJoins = new StringBuilder();
            StringBuilder licJoins = new StringBuilder();
            IDbConnection connection = null;
            try
            {
                connection = this.datalib.GetConnection();
                this.commonLibAccessDAL = new CommonLib(this.datalib);
                // Path of the separate database that holds the temp filter tables; it is written
                // in brackets before each temp table name so the queries can reach into that
                // database.
                tempDBPath = ConfigurationManager.AppSettings["TempDBPath"];
                // A value of another type makes these direct casts throw InvalidCastException,
                // which the SystemException handler below rethrows wrapped.
                includeLapsed = (bool) processParameters.Item("IncludeLapsed").Value;
                includeRecord = (bool) processParameters.Item("IncludeRecord").Value;
                showLicData = (bool) processParameters.Item("ShowLicData").Value;
                generateCalendar = (bool) processParameters.Item("GenerateCalendar").Value;
                agencyView = (DataView) processParameters.Item("TempAgencyTable").Value;
                branchView = (DataView) processParameters.Item("TempBranchTable").Value;
                salesChannelView = (DataView) processParameters.Item("TempSaleChnlTable").Value;
                insurerView = (DataView) processParameters.Item("TempInsurerTable").Value;
                customerGroupView = (DataView) processParameters.Item("TempCustomerGroupTable").Value;
                policyHolderView = (DataView) processParameters.Item("TempPolicyHolderTable").Value;
                policyStatusView = (DataView) processParameters.Item("TempPolicyStatus").Value;
                // Formatted with the invariant culture and an abbreviated month name, so the Jet #
                // date literal below reads the same whatever the server's regional settings are.
                string cashFlowDate = Convert.ToDateTime(processParameters.Item("CashFlowDate").Value).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                if ((agencyView != null) && (agencyView.Count != 0))
                {
                    int index;
                    for (index = 0; index < agencyView.Count; index++)
                    {
                        // Rows marked VMPro hold agency codes for the LIC policies table; these
                        // are quoted as text with any embedded single quote doubled. All other
                        // rows hold numeric agent IDs, and Convert.ToInt64 throws on a non-numeric
                        // value. Both lists keep a trailing comma, which is trimmed where they are
                        // used.
                        if (agencyView[index].Row["Application"].ToString() == "VMPro")
                        {
                            vmProAgencyCodes = vmProAgencyCodes + "'" + agencyView[index].Row[1].ToString().Replace("'", "''") + "',";
                        }
                        else
                        {
                            agentIds = agentIds + Convert.ToInt64(agencyView[index].Row[1]).ToString() + ",";
                        }
                    }
                }
                if ((branchView != null) && (branchView.Count != 0))
                {
                    // Each temp table exposes the selected IDs in an IDFld column, and the INNER
                    // JOIN on it keeps only policies whose branch is among them.
                    branchTempTable = this.commonLibAccessDAL.CreateTempTable(connection, "[" + tempDBPath + "].TempSaleChnlBranch", branchView, "LookUpID");
                    reportJoinOpen.Append("(");
                    reportJoins.Append(" INNER JOIN [" + tempDBPath + "].TempSaleChnlBranch as TB ON SB.BranID = TB.IDFld)");
                    calendarJoinOpen.Append("(");
                    calendarJoins.Append(" INNER JOIN [" + tempDBPath + "].TempSaleChnlBranch as TB ON B.BranID = TB.IDFld)");
                    // When LIC data is requested, it stays on only if some selected branch has
                    // LookUpID 1. Each non-matching row sets the flag false, and the first match
                    // sets it true and stops. So for IDs 3 then 1 the result is true, and for IDs
                    // 3 then 4 it is false. The sales channel check works the same way, and each
                    // check can only turn the flag off, since it is skipped once the flag is
                    // false.
                    if (showLicData)
                    {
                        for (int index = 0; index < branchView.Count; index++)
                        {
                            if (Convert.ToInt16(branchView[index].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            showLicData = false;
                        }
                    }
                }
                if ((salesChannelView != null) && (salesChannelView.Count != 0))
                {
                    salesChannelTempTable = this.commonLibAccessDAL.CreateTempTable(connection, "[" + tempDBPath + "].TempSalesChannel", salesChannelView, "LookUpID");
                    reportJoinOpen.Append("(");
                    reportJoins.Append(" INNER JOIN [" + tempDBPath + "].TempSalesChannel as TS ON A.SaleChanID = TS.IDFld)");
                    calendarJoinOpen.Append("(");
                    calendarJoins.Append(" INNER JOIN [" + tempDBPath + "].TempSalesChannel as TS ON S.SaleChanID = TS.IDFld)");
                    if (showLicData)
                    {
                        for (int index = 0; index < salesChannelView.Count; index++)
                        {
                            if (Convert.ToInt16(salesChannelView[index].Row["LookUpID"]) == 1)
                            {
                                showLicData = true;
                                break;
                            }
                            showLicData = false;
                        }
                    }
                }
                if ((insurerView != null) && (insurerView.Count != 0))
                {
                    insurerTempTable = this.commonLibAccessDAL.CreateTempTable(connection, "[" + tempDBPath + "].TempInsurer", insurerView, "LookUpID");
                    reportJoinOpen.Append("(");
                    reportJoins.Append(" INNER JOIN [" + tempDBPath + "].TempInsurer AS I ON A.InsuID = I.IDFld)");
                    calendarJoinOpen.Append("(");
                    calendarJoins.Append(" INNER JOIN [" + tempDBPath + "].TempInsurer AS TI ON I.InsuID = TI.IDFld)");
                    // Unlike the branch and channel checks, LIC data stays on here only when some
                    // selected insurer has LookUpID 0.
                    if (showLicData)
                    {
                        for (int index = 0; index < insurerView.Count; index++)
                        {
                            if (Convert.ToInt16(insurerView[index].Row["LookUpID"].ToString()) == 0)
                            {
                                showLicData = true;
                                break;
                            }
                            showLicData = false;
                        }
                    }
                }
                // The customer group and policy holder filters are the only ones also added to the
                // LIC joins; the LIC queries expose A.GrouId and A.MembId, which these two joins
                // match.
                if ((customerGroupView != null) && (customerGroupView.Count != 0))
                {
                    customerTempTable = this.commonLibAccessDAL.CreateTempTable(connection, "[" + tempDBPath + "].TempGrouTable", customerGroupView, "GrouID");
                    reportJoinOpen.Append("(");
                    reportJoins.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable as TG ON A.GrouId = TG.IDFld)");
                    calendarJoinOpen.Append("(");
                    calendarJoins.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable as TG ON G.GrouId = TG.IDFld)");
                    licJoinOpen.Append("(");
                    licJoins.Append(" INNER JOIN [" + tempDBPath + "].TempGrouTable AS TG ON A.GrouId = TG.IDFld)");
                }
                if ((policyHolderView != null) && (policyHolderView.Count != 0))
                {
                    customerTempTable = this.commonLibAccessDAL.CreateTempTable(connection, "[" + tempDBPath + "].TempCustomer", policyHolderView, "LookUpId");
                    reportJoinOpen.Append("(");
                    reportJoins.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer AS TC ON A.MembId = TC.IDFld)");
                    calendarJoinOpen.Append("(");
                    calendarJoins.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer AS TC ON M.MembId = TC.IDFld)");
                    licJoinOpen.Append("(");
                    licJoins.Append(" INNER JOIN [" + tempDBPath + "].TempCustomer AS TC ON A.MembId = TC.IDFld)");
                }
                // Builds two parallel lists from the selected statuses. One holds the numeric IDs
                // for PoliStatCode. The other holds a quoted one-letter code for each ID from 1 to
                // 8, used against the LIC Status column; IDs outside that range reach only the
                // numeric list. For selected IDs 2 and 4, the lists become 2,4 and 'P','L' once
                // the trailing comma is cut.
                if (policyStatusView != null)
                {
                    for (int index = 0; index < policyStatusView.Count; index++)
                    {
                        policyStatusCodes = policyStatusCodes + policyStatusView[index]["LookUpID"].ToString() + ",";
                        switch (policyStatusView[index]["LookUpID"].ToString())
                        {
                            case "1":
                                licStatusCodes = licStatusCodes + "'I',";
                                break;

                            case "2":
                                licStatusCodes = licStatusCodes + "'P',";
                                break;

                            case "3":
                                licStatusCodes = licStatusCodes + "'F',";
                                break;

                            case "4":
                                licStatusCodes = licStatusCodes + "'L',";
                                break;

                            case "5":
                                licStatusCodes = licStatusCodes + "'S',";
                                break;

                            case "6":
                                licStatusCodes = licStatusCodes + "'M',";
                                break;

                            case "7":
                                licStatusCodes = licStatusCodes + "'D',";
                                break;

                            case "8":
                                licStatusCodes = licStatusCodes + "'R',";
                                break;
                        }
                    }
                    // The trailing comma is cut here. An empty view falls back to IDs 1 to 7 and
                    // their seven letter codes, as a null view does below, so ID 8 and its code
                    // are used only when chosen explicitly.
                    if (policyStatusCodes.Length > 0)
                    {
                        policyStatusCodes = policyStatusCodes.Trim().Substring(0, policyStatusCodes.Length - 1);
                    }
                    else
                    {
                        policyStatusCodes = "1,2,3,4,5,6,7";
                    }
                    if (licStatusCodes.Length > 0)
                    {
                        licStatusCodes = licStatusCodes.Trim().Substring(0, licStatusCodes.Length - 1);
                    }
                    else
                    {
                        licStatusCodes = "'I','P','F','L','S','M','D'";
                    }
                }
                else
                {
                    policyStatusCodes = "1,2,3,4,5,6,7";
                    licStatusCodes = "'I','P','F','L','S','M','D'";
                }
                // Main policy query: one row per policy from the comprehensive view. It reaches
                // branch through the sales channel and branch masters, then narrows by the filter
                // joins, the status list and, when agents were chosen, the agent IDs.
                query.Append("SELECT A.PoliKey, A.PoliNumb, A.MembID,A.MembInde,A.BranShorName as BranchShortname,( A.InsuShorName & ' - ' & A.ProdShorName) AS ProdShorName, A.InsuShorName, A.GrouID, A.GrouCode,");
                query.Append("A.GrouName,A.HeadFullName, A.MembName AS ShorName, A.MembBirtDate AS [BirtDate], A.HeadAddr1 AS [Addr1],");
                query.Append("A.HeadAddr2 AS Addr2, A.HeadAddr3 AS Addr3, A.HeadAddr4 AS Addr4,A.HeadCity AS [City],");
                query.Append("A.HeadPinCode AS PinCode, A.HeadPersEmai AS [PersEmai], A.HeadBusiEmai AS [BusiEmai],");
                query.Append("A.HeadDefaMobi AS DefaMobi, A.CommDate, A.Term, A.PremTerm,");
                query.Append("A.PremMont, A.PaymMode,A.InstPrem,A.SumAssu, A.MatuDate,A.PremEndDate, A.Nominee, A.TaxBene,");
                query.Append("A.StatusDesc,A.FUPDate,A.TotalPremPaid AS PremPaid, A.VestBonu, A.SurrValu, A.RiskCove, A.LoanAvai,");
                query.Append("A.PurcPric,A.AnnuStarDate,A.MiniAnnuEndDate,A.AnnuMode,A.AnnuAmou,A.AnnuRemarks,");
                query.Append("A.CommAmou,A.RemiDate,A.ProdTypeCode,A.UnitLink,A.HeadDefaLandLine,A.ProdID");
                // reportJoinOpen must come before the base joins so that its parentheses close at
                // the filter joins appended after them.
                query.Append(" FROM " + reportJoinOpen + " ((vwPolicyDetailsComprehensive AS A ");
                query.Append("INNER JOIN UCSaleChanMast AS S ON A.SaleChanID = S.SaleChanID) ");
                query.Append("INNER JOIN UCBranMast AS SB ON S.BranID= SB.BranID)");
                query.Append(reportJoins);
                query.Append(" WHERE A.PoliStatCode IN(" + policyStatusCodes + ")");
                if (agentIds != "")
                {
                    query.Append(" AND A.AgenID IN (" + agentIds.TrimEnd(',') + ")");
                }
                // The temp tables created above must exist before this query and the later ones
                // run, since their joins read from them.
                reportTable = this.datalib.GetDataTable(connection, query.ToString(), "outputData");
                dataSet = new DataSet("RECompreChartDataSet");
                dataSet.Tables.Add(reportTable);
                query = new StringBuilder();
                // Cash flow rows dated on or after the cash flow date. Each amount is also placed
                // in Guaranted when CashFlowType is G, or in NonGuaranted otherwise, leaving the
                // other column null. Age is DateDiff in years, which counts calendar year
                // boundaries crossed rather than completed years.
                query.Append("SELECT B.CashFlowDate, A.MembName AS ShorName, A.MembBirtDate AS BirtDate,datediff('YYYY',A.MembBirtDate,B.CashFlowDate) AS Age,");
                query.Append("A.Groucode, A.PoliKey, A.PoliNumb, IIf(B.CashFlowType='G',B.CashFlowAmou,null) AS Guaranted,IIf(B.CashFlowType<>'G',B.CashFlowAmou,null) AS NonGuaranted, B.CashFlowAmou,B.CashFlowType, B.CashFlowDesc ,A.InsuShorName ");
                query.Append(" FROM " + reportJoinOpen + "(((vwPolicyDetails AS A INNER JOIN UXPoliCashFlow AS B ON A.PoliKey = B.PoliKey)");
                query.Append("INNER JOIN UCSaleChanMast AS S ON A.SaleChanID = S.SaleChanID) ");
                query.Append("INNER JOIN UCBranMast AS SB ON S.BranID= SB.BranID)");
                query.Append(reportJoins);
                query.Append(" WHERE B.CashFlowDate>=# " + cashFlowDate + "#");
                query.Append(" And A.PoliStatCode IN (" + policyStatusCodes + ")");
                reportTable = this.datalib.GetDataTable(connection, query.ToString(), "CashFlowData");
                dataSet.Tables.Add(reportTable);
                query = new StringBuilder();
                // Rider rows per policy, taking the rider name from its master table, under the
                // same filter joins and status list.
                query.Append("Select A.GrouCode,A.MembID, A.GrouID,A.MembInde,P.PoliKey,A.PoliNumb ,R.RideName,P.RideCommDate, P.RideSum,P.RidePrem, P.RideTerm, P.RidePremTerm,P.RideExpiDate ,A.InsuShorName, A.MembName AS ShorName");
                query.Append(" FROM " + reportJoinOpen + "((( vwPolicyDetails AS A  INNER JOIN (UXPoliRideInfo AS P INNER JOIN UXRideMast AS R ON P.RideID = R.RideID) ON A.PoliKey = P.PoliKey)");
                query.Append("INNER JOIN UCSaleChanMast AS S ON A.SaleChanID = S.SaleChanID) ");
                query.Append("INNER JOIN UCBranMast AS SB ON S.BranID= SB.BranID)");
                query.Append(reportJoins);
                query.Append(" WHERE A.PoliStatCode IN(" + policyStatusCodes + ")");
                reportTable = this.datalib.GetDataTable(connection, query.ToString(), "RiderDetails");
                dataSet.Tables.Add(reportTable);
                // Picks the April-to-March year that contains today. A run in February of year Y
                // covers 01 Apr of Y-1 to 31 Mar of Y, while a run in May of Y covers 01 Apr of Y
                // to 31 Mar of Y+1.
                int year = DateTime.Today.Year;
                if (DateTime.Today.Month < 4)
                {
                    year--;
                }
                query = new StringBuilder();
                // Premium calendar built from the base policy tables rather than the views, so it
                // has its own aliases and uses calendarJoins. The LEFT JOIN keeps policies that
                // have no schedule row in the window, with null DueDate, InstPrem and PaymMode.
                // Policies with schedule rows get one row per due date.
                query.Append("SELECT G.GrouID,G.GrouCode,M.MembId,M.ShorName,I.InsuID,I.InsuShorName,");
                query.Append("P.PoliKey,P.PoliNumb,P.CommDate,PS.InstPrem,PS.PaymMode,P.PremMont,P.PremEndDate,PS.DueDate");
                // The six literal opening parentheses pair with the six joins written below.
                // calendarJoinOpen follows them to pair with the filter joins appended afterwards.
                query.Append(" FROM ((((((" + calendarJoinOpen + "UXPolicy AS P");
                query.Append(" INNER JOIN UCGrouDeta AS M ON M.MembID = P.MembID)");
                query.Append(" INNER JOIN UCGrouMast AS G ON G.GrouId = M.GrouId)");
                query.Append(" INNER JOIN UXInsuMast AS I ON P.InsuId = I.InsuId)");
                query.Append(" INNER JOIN UCSaleChanMast AS S ON P.SaleChanID = S.SaleChanID)");
                query.Append(" INNER JOIN UCBranMast AS B ON S.BranID = B.BranID)");
                query.Append(" LEFT JOIN (SELECT PoliKey,DueDate,PaymMode,InstPrem FROM UXPoliPremSche WHERE DueDate ");
                query.Append(" BETWEEN #01/Apr/" + year.ToString() + "# AND #31/Mar/" + Convert.ToString(year + 1) + "#)PS ");
                query.Append(" ON P.PoliKey=PS.PoliKey)");
                query.Append(calendarJoins);
                query.Append(" WHERE P.PoliStatCode IN (" + policyStatusCodes + ")");
                if (agentIds != "")
                {
                    query.Append(" AND P.AgenID IN (" + agentIds.TrimEnd(',') + ")");
                }
                premiumCalendarTable = this.datalib.GetDataTable(connection, query.ToString(), "PremiumCalendarData");
                dataSet.Tables.Add(premiumCalendarTable);
                // Runs only when LIC data survived the filter checks. It shapes rows from the
                // policies table into the PremiumCalendarData columns: InsuID and PoliKey are set
                // to 0, InsuShorName is fixed to LIC and FUPDate serves as DueDate. Rows are
                // limited to the LIC status codes and to any VMPro agency codes.
                if (showLicData)
                {
                    query = new StringBuilder();
                    query.Append("SELECT A.GrouID,A.GrouCode,A.MembId,A.ShorName,0 as InsuID,'LIC' As InsuShorName,");
                    query.Append("0 as PoliKey,P.PolicyNo AS PoliNumb,P.ComDate AS CommDate,P.Premium as InstPrem,P.Payment as PaymMode,P.PremMonths as PremMont,P.PremEndDate,P.FUPDate as DueDate");
                    query.Append(" FROM (" + licJoinOpen + "policies AS P INNER JOIN ");
                    query.Append(" (SELECT G.GrouId,G.GrouCode,M.MembId,M.ShorName FROM UCGrouDeta AS M");
                    query.Append(" INNER JOIN UCGrouMast AS G ON G.GrouId = M.GrouId) AS A ON P.MembId = A.MembId)");
                    query.Append(licJoins);
                    query.Append(" WHERE P.Status IN (" + licStatusCodes + ")");
                    if (vmProAgencyCodes != "")
                    {
                        query.Append(" AND P.AgencyCd IN (" + vmProAgencyCodes.TrimEnd(',') + ")");
                    }
                    DataTable licPremiumCalendarTable = this.datalib.GetDataTable(connection, query.ToString(), "PremiumCalendarDataVMPro");
                    dataSet.Tables.Add(licPremiumCalendarTable);
                }
                query = new StringBuilder();
                // Unit transactions for each ULIP fund of each filtered policy, with units and NAV
                // per transaction date. When LIC data is on, a UNION adds LIC fund units; these
                // are mapped to the fund master through VMProFundID and carry PoliKey 0, with the
                // policy number in PoliNumb.
                query.Append("SELECT F.PoliKey,A.PoliNumb,A.GrouID,A.GrouCode,A.CommDate,F.FundId,F.FundShorName, ");
                query.Append("F.CBUnits as Units,F.TranDate, F.NAV,TotalPremPaid ,A.InsuShorName FROM ");
                query.Append(reportJoinOpen);
                query.Append("((((vwUlipTranDetails AS F)");
                query.Append("INNER JOIN vwPolicyDetailsComprehensive AS A ON F.PoliKey = A.PoliKey)");
                query.Append("INNER JOIN UCSaleChanMast AS S ON A.SaleChanID = S.SaleChanID) ");
                query.Append("INNER JOIN UCBranMast AS SB ON S.BranID= SB.BranID)");
                query.Append(reportJoins);
                if (showLicData)
                {
                    query.Append(" UNION ");
                    query.Append("SELECT 0 as PoliKey, F.PoliKey AS PoliNumb,A.GrouID,A.FamilyCode as GrouCode,A.ComDate AS CommDate,");
                    query.Append("UXFundMast.FundId,UXFundMast.FundShorName,F.Units,F.TranDate, F.NAV,0 as TotalPremPaid ,'LIC' AS InsuShorName FROM ");
                    query.Append(licJoinOpen);
                    query.Append("(((SELECT P.PolicyNo,P.MembId,P.FamilyCode,D.GrouId,P.ComDate FROM policies P ");
                    query.Append("INNER JOIN UCGrouDeta D On D.MembId = P.MembId) AS A ");
                    query.Append("INNER JOIN vwLicUlipFundWiseUnits AS F ON F.PoliKey = A.PolicyNo )");
                    query.Append("INNER JOIN UXFundMast ON F.FundId=UXFundMast.VMProFundID)");
                    query.Append(licJoins);
                    // An ORDER BY after a UNION sorts the combined result and can name only its
                    // output columns, so it omits the F. prefix and TranID used in the
                    // single-query sort.
                    query.Append(" Order By PoliKey,FundID,TranDate");
                }
                else
                {
                    query.Append(" Order By F.PoliKey,F.FundID,F.TranDate,F.TranID");
                }
                fundValuationTable = this.datalib.GetDataTable(connection, query.ToString(), "REFundValuationData");
                dataSet.Tables.Add(fundValuationTable);
                query = new StringBuilder();
                // Collects every fund ID that has any ULIP transaction, plus LIC funds when
                // enabled. The report filter joins are not applied here, and the result is not
                // added to the data set; it only feeds TempFundIdTable.
                query.Append("Select Distinct (FundID) from (SELECT D.FundId AS FundID FROM (");
                query.Append("UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID)");
                query.Append("INNER JOIN UXPolicy AS A ON T.PoliKey = A.PoliKey)");
                if (showLicData)
                {
                    query.Append(" Union ");
                    query.Append("Select Distinct (FundID) FROM (");
                    query.Append(" SELECT MI.FundID,P.InsuId AS Insurer ");
                    query.Append(" FROM (((ULUlipStat AS T INNER JOIN ULUlipTran AS D ON T.PolicyNo = D.PolicyNo ) ");
                    query.Append(" INNER JOIN UXFundMast MI ON MI.VMProFundId=D.FundID)");
                    query.Append(" INNER JOIN vwLicPolicyDetails AS P ON T.PolicyNo = P.PoliNumb))");
                }
                uniqueFundTable = this.datalib.GetDataTable(connection, query.ToString(), "UniqueFundIDData");
                query = new StringBuilder();
                // Copies the distinct fund IDs into TempFundIdTable's IDFld column, which the NAV
                // query below joins on.
                fundTempTable = this.commonLibAccessDAL.CreateTempTable(connection, "[" + tempDBPath + "].TempFundIdTable", uniqueFundTable.DefaultView, "FundID");
                reportJoinOpen.Append("(");
                reportJoins.Append(" INNER JOIN [" + tempDBPath + "].TempFundIdTable AS C ON  H.FundID = C.IDFld ");
                // Gives each listed fund's NAV at its latest NavDate on or before today. The inner
                // query finds the maximum date per fund, and the join back to UXNAVHist returns
                // that row, so a fund with two entries on its latest date yields two rows.
                query.Append("Select outTable.*  FROM ( Select H.FundID, H.NavDate, H.NAV FROM (( ");
                query.Append("SELECT UXNAVHist.FundID, Max(UXNAVHist.NavDate) AS MaxOfNavDate FROM UXNAVHist ");
                query.Append("WHERE (UXNAVHist.NavDate <= Date()) GROUP BY UXNAVHist.FundID) AS innTable ");
                query.Append("INNER JOIN UXNAVHist AS H  on H.FundID = innTable.FundID and H.NavDate  = innTable.MaxOfNavDate)");
                query.Append(" INNER JOIN [" + tempDBPath + "].TempFundIdTable AS C ON  H.FundID = C.IDFld) AS outTable ");
                navHistoryTable = this.datalib.GetDataTable(connection, query.ToString(), "RENavHistData");
                dataSet.Tables.Add(navHistoryTable);
                // Maps every member to its group ID and code, with no report filter applied.
                DataTable memberGroupTable = this.datalib.GetDataTable(connection, "SELECT DISTINCT D.MembID, M.GrouID, M.GrouCode FROM UCGrouDeta D INNER JOIN UCGrouMast M ON D.GrouId = M.GrouId", "MembGrouMapp");
                dataSet.Tables.Add(memberGroupTable);
            }
            catch (OleDbException oleDbException)
            {
                // OleDbException is caught first so that database errors get their own message.
                // Any other SystemException, including cast and format errors from the parameters,
                // is wrapped the same way, with the original kept as the inner exception.
                throw new Bralerio.AppServices.Exception.Exception("OleDb EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ComprehesiveChartData.ProcessReportData() " + oleDbException.Message, oleDbException);
            }
            catch (SystemException systemException)
            {
                throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI.ComprehesiveChartData.ProcessReportData() " + systemException.Message, systemException);
            }
            finally
            {
                // Runs on both success and failure, so the connection is closed even when a query
                // throws. This method does not drop the temp tables it created.
                if (connection != null)
                    connection.Close();
                this.commonLibAccessDAL = null;
                agencyView = null;
                branchView = null;
                salesChannelView = null;
                insurerView = null;
                customerGroupView = null;
                policyHolderView = null;
                query = null;
                reportJoinOpen = null;
                reportJoins = null;
                calendarJoinOpen = null;
                calendarJoins = null;
                licJoinOpen = null;
                licJoins = null;
            }
            // Reached only when the try block completes, because both handlers rethrow, so dataSet
            // is always assigned here.
            return dataSet;
        }
    }
}
