/*
 * Fills a table in the temp database with the latest NAV of each fund that a report needs, and
 * also offers helpers to drop temp tables and select the OLE DB data source. Four
 * CreateTempNavUpToTable overloads feed one private builder with different mixes of transaction
 * cut-off, date range and customer or policy filter. The builder drops and recreates the named
 * table, then inserts rows for funds traded in the base policy tables. When VMPro data is enabled,
 * it also adds funds from the VMPro tables that are not already present. TempCustomer and
 * TempPolicy must exist before a filtered call.
 */
namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    using Bralerio.Shared.DataAccess;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.OleDb;

    internal class DALCommon
    {
        private DataLib dataLib = null;
        /// <summary>
        /// Set only by the two-argument constructor; when true, the NAV table also gets funds
        /// traded in ULUlipTran for the Policies table.
        /// </summary>
        private bool showVMProData = false;

        internal DALCommon(DataLib dataLibrary)
        {
            this.dataLib = dataLibrary;
        }

        internal DALCommon(DataLib dataLibrary, bool isVMProInstalled)
        {
            this.dataLib = dataLibrary;
            this.showVMProData = isVMProInstalled;
        }

        /// <summary>
        /// Filters by a customer or group view; isGroup forces the TempCustomer join onto the group
        /// ID.
        /// </summary>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, bool callByMail, string navUpToDate, string tranDateUpTo, DataView groupView, bool isGroup)
        {
            try
            {
                this.CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", groupView, null, isGroup);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Customer filter without group mode: the join key is the group ID when callByMail is true
        /// and the member ID otherwise.
        /// </summary>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, bool callByMail, string navUpToDate, string tranDateUpTo, DataView customerView)
        {
            try
            {
                this.CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, tranDateUpTo, "", "", customerView, null, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// No filter; only transactions dated before today count.
        /// </summary>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, bool callByMail, string navUpToDate)
        {
            try
            {
                this.CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, "", "", "", null, null, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Filters through TempPolicy and counts transactions between fromDate and toDate,
        /// inclusive, instead of those before a cut-off.
        /// </summary>
        internal void CreateTempNavUpToTable(IDbConnection conn, string newTableName, bool callByMail, string navUpToDate, string fromDate, string toDate, DataView policyView)
        {
            try
            {
                this.CreateTempNAVTable(conn, newTableName, callByMail, navUpToDate, "", fromDate, toDate, null, policyView, false);
            }
            catch
            {
                throw;
            }
        }

        private void CreateTempNAVTable(IDbConnection conn, string newTableName, bool callByMail, string navUpToDate, string tranDateUpTo, string fromDate, string toDate, DataView customerView, DataView policyView, bool isGroup)
        {
            string commandText = "";
            string createCommand = "";
            string tempDBPath = "";
            string joinOpen = "";
            string joins = "";
            int rowsAffected = 0;
            try
            {
                tempDBPath = ConfigurationManager.AppSettings["TempDBPath"].ToString();
                // Every date becomes invariant dd/MMM/yyyy text for Jet # literals. An empty
                // tranDateUpTo becomes today, so the default window is transactions strictly
                // before today.
                navUpToDate = Convert.ToDateTime(navUpToDate).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                if (tranDateUpTo.Trim() == "")
                {
                    tranDateUpTo = DateTime.Today.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    tranDateUpTo = Convert.ToDateTime(tranDateUpTo).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (fromDate.Trim().Length != 0)
                {
                    fromDate = Convert.ToDateTime(fromDate).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (toDate.Trim().Length != 0)
                {
                    toDate = Convert.ToDateTime(toDate).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                // Dropping first lets the same name be rebuilt on every call; DropTempTable
                // ignores the error when the table does not exist yet.
                this.DropTempTable(conn, tempDBPath, newTableName);
                // FUNDID is the primary key, so each fund can appear only once, which is why the
                // VMPro insert excludes funds already inserted.
                createCommand = "CREATE TABLE [" + tempDBPath + "]." + newTableName + "( [FUNDID] Long CONSTRAINT PrimaryKey PRIMARY KEY ,[NAVDATE] DateTime NOT NULL , [NAV] Single NULL)";
                this.dataLib.ExecuteNonQuery(CommandType.Text, createCommand);
                // Each filter adds one parenthesis to joinOpen and a join ending in a closing
                // parenthesis, keeping Jet's nested join syntax balanced.
                if ((customerView != null) && (customerView.Count > 0))
                {
                    joinOpen = "(";
                    if (isGroup)
                    {
                        joins = " INNER JOIN [" + tempDBPath + "].TempCustomer TC ON TC.IDFld = G.GrouID) ";
                    }
                    else
                    {
                        joins = "  INNER JOIN [" + tempDBPath + "].TempCustomer TC ON TC.IDFld = " + (callByMail ? " G.GrouID) " : " P.MembID) ");
                    }
                }
                if ((policyView != null) && (policyView.Count > 0))
                {
                    joinOpen = joinOpen + "(";
                    joins = joins + " INNER JOIN [" + tempDBPath + "].TempPolicy TP ON TP.IDFld = T.PoliKey) ";
                }
                // For each fund, takes the NAV row at its latest NavDate on or before navUpToDate,
                // keeping only funds that appear in policy transactions left after the filters and
                // the date condition.
                commandText = " INSERT INTO [" + tempDBPath + "]." + newTableName + " SELECT A.FUNDID, A.NAVDATE, A.NAV FROM (UXNAVHist AS A INNER JOIN (SELECT FundId, MAX(NavDate) AS MaxNavDate  FROM  UXNAVHist WHERE NavDate <= #" + navUpToDate + "# GROUP BY FundId) AS B  ON (A.FUNDID = B.FundId AND A.NavDate = B.MaxNavDate)) INNER JOIN (SELECT DISTINCT D.FundID FROM (((" + joinOpen + "UXUlipTran T INNER JOIN UXUlipTranDeta D ON T.TranId = D.TranId) INNER JOIN UXPolicy P ON T.PoliKey = P.PoliKey) INNER JOIN UCGrouDeta G ON  G.MembID = P.MembID) " + joins;
                // When both fromDate and toDate are empty, the cut-off form is used; otherwise the
                // BETWEEN range applies and tranDateUpTo plays no part.
                if ((fromDate.Trim().Length == 0) && (toDate.Trim().Length == 0))
                {
                    commandText = commandText + " WHERE T.TranDate < #" + tranDateUpTo + "#";
                }
                else
                {
                    commandText = commandText + " WHERE T.TranDate Between #" + fromDate + "# AND #" + toDate + "#";
                }
                commandText = commandText + " ) AS X ON A.FundID = X.FundID";
                rowsAffected = this.dataLib.ExecuteNonQuery(CommandType.Text, commandText);
                // Repeats the insert for the VMPro tables. Fund IDs are mapped through
                // UXFundMast.VMProFundId, and TempPolicy is matched on the policy number instead
                // of the policy key. rowsAffected sums both inserts.
                if (this.showVMProData)
                {
                    commandText = "";
                    joinOpen = "";
                    joins = "";
                    if ((customerView != null) && (customerView.Count > 0))
                    {
                        joinOpen = "(";
                        if (isGroup)
                        {
                            joins = " INNER JOIN [" + tempDBPath + "].TempCustomer TC ON TC.IDFld = G.GrouID) ";
                        }
                        else
                        {
                            joins = "  INNER JOIN [" + tempDBPath + "].TempCustomer TC ON TC.IDFld = " + (callByMail ? " G.GrouID) " : " P.MembID) ");
                        }
                    }
                    if ((policyView != null) && (policyView.Count > 0))
                    {
                        joinOpen = joinOpen + "(";
                        joins = joins + " INNER JOIN [" + tempDBPath + "].TempPolicy TP ON TP.IDFld = T.PolicyNo) ";
                    }
                    commandText = " INSERT INTO [" + tempDBPath + "]." + newTableName + " SELECT A.FUNDID, A.NAVDATE, A.NAV FROM (UXNAVHist AS A INNER JOIN (SELECT FundId, MAX(NavDate) AS MaxNavDate  FROM UXNAVHist WHERE NavDate <= #" + navUpToDate + "# GROUP BY FundId) AS B  ON (A.FUNDID = B.FundId AND A.NavDate = B.MaxNavDate)) INNER JOIN (SELECT DISTINCT F.FundID FROM (((" + joinOpen + "ULUlipTran T INNER JOIN UXFundMast F ON T.FundId = F.VMProFundId) INNER JOIN Policies P ON T.PolicyNo = P.PolicyNo) INNER JOIN UCGrouDeta G ON  G.MembID = P.MembID) " + joins;
                    if ((fromDate.Trim().Length == 0) && (toDate.Trim().Length == 0))
                    {
                        commandText = commandText + " WHERE T.TranDate < #" + tranDateUpTo + "#";
                    }
                    else
                    {
                        commandText = commandText + " WHERE T.TranDate Between #" + fromDate + "# AND #" + toDate + "#";
                    }
                    commandText = commandText + " ) AS X ON A.FundID = X.FundID WHERE A.FundID NOT IN (SELECT FUNDID FROM [" + tempDBPath + "]." + newTableName + ")";
                    rowsAffected += this.dataLib.ExecuteNonQuery(CommandType.Text, commandText);
                }
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Always points dataLib at the VMGSys_OleDB data source. A null argument returns a new
        /// connection from dataLib; otherwise the given connection is returned unchanged.
        /// </summary>
        internal IDbConnection CreateOleDBConnection(IDbConnection gConnection)
        {
            IDbConnection connection = null;
            try
            {
                if (gConnection == null)
                {
                    this.dataLib.DataSourceKey = "VMGSys_OleDB";
                    return this.dataLib.GetConnection();
                }
                connection = gConnection;
                this.dataLib.DataSourceKey = "VMGSys_OleDB";
            }
            catch (OleDbException)
            {
                throw;
            }
            catch
            {
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Swallows every error, so a missing table or any other failed drop passes silently.
        /// </summary>
        internal void DropTempTable(IDbConnection conn, string tempDBPath, string tempTableName)
        {
            try
            {
                this.dataLib.ExecuteNonQuery(CommandType.Text, "DROP TABLE [" + tempDBPath + "]." + tempTableName);
            }
            catch
            {
            }
        }
    }
}
