/*
 * Checks GainLoss through ProcessReportDataEx, which picks an operation by name. Run asks for
 * GetGainLossData with an empty customer view, no transaction end date and NAVs as at 2025-12-31
 * when navUpTo is set.
 */
using System.Data;
using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class GainLossTests
    {
        private static DataSet Run(DataLib dataLib, bool showLicData, bool navUpTo)
        {
            return new GainLoss(dataLib).ProcessReportDataEx(Parameters("TempCustomers", View("LookUpID"), "callByMail", false,
                "ShowLicData", showLicData, "NavUpTo", navUpTo, "NavDateUpTo", "2025-12-31", "TranDateUpTo", ""), "GetGainLossData");
        }

        [Fact]
        public void LedgerValuesEachTransactionAtItsDaysNav()
        {
            DataSet data = Run(Create(Data), true, true);

            // Units times the NAV of the transaction's day, 10 where that day has none; the
            // companion half's type codes 6 and 3 read as 5 and 4.
            Assert.Equal(new[]
            {
                "1|1|1|20|20000", "1|2|1|40|20000", "2|1|1|25|20000", "2|2|1|10|2500",
                "7001|3|5|10|10000", "7002|3|4|16|14400"
            }, Cells(data.Tables["REGainLossLedgerTable"], "TranID", "FundId", "TranTypeId", "TranNAV", "TranAmount"));
            // Local policy keys and companion policy numbers share the PoliKey column, each paired
            // once with every fund it holds.
            Assert.Equal(new[] { "1|1", "1|2", "900200|3" }, Cells(data.Tables["UniqueFundPolicyData"], "PoliKey", "FundID"));
        }

        [Fact]
        public void NavsAreAsAtNavDateUpToOrElseTheLatest()
        {
            DataLib dataLib = Create(Data);

            // With NavUpTo, fund 1 takes 25 from 2025-06-15 instead of the later 30; without it
            // the latest NAVs are used, and without ShowLicData fund 3 is absent.
            Assert.Equal(new[] { "1|2025-06-15|25", "2|2024-06-15|40", "3|2025-07-01|16" }, Cells(Run(dataLib, true, true).Tables["RENavHistData"], "FundID", "NavDate", "NAV"));
            Assert.Equal(new[] { "1|2026-01-02|30", "2|2026-01-02|44" }, Cells(Run(dataLib, false, false).Tables["RENavHistData"], "FundID", "NavDate", "NAV"));
            // Fund 3 has transactions in both sources: its NAV is written once.
            Assert.Equal(new[] { "1|2025-06-15|25", "2|2024-06-15|40", "3|2025-07-01|16" },
                Cells(Run(Create(Data + "INSERT INTO UXUlipTranDeta VALUES (2, 3, 100, 100, 16, 'LIC Growth');"), true, true).Tables["RENavHistData"], "FundID", "NavDate", "NAV"));
        }

        [Fact]
        public void RestoreConnectionSetsTheConfiguredKeyBack()
        {
            DataLib dataLib = Create("");
            // The key is changed first, so the assertion shows RestoreConnection setting it back
            // to MI and returning null.
            dataLib.DataSourceKey = "VMGSys_OleDB";

            Assert.Null(new GainLoss(dataLib).ProcessReportDataEx(new ProcessParameters(), "RestoreConnection"));
            Assert.Equal("MI", dataLib.DataSourceKey);
        }

        [Fact]
        public void UnknownMethodNameThrowsTheApplicationException()
        {
            // A new DataLib is enough here, since the unknown operation name alone raises the
            // application exception.
            GainLoss report = new GainLoss(new DataLib());

            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => report.ProcessReportDataEx(new ProcessParameters(), "GetLedger"));
        }
    }
}
