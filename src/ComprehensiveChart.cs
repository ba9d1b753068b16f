namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    using Bralerio.Shared.DataAccess;
    using Bralerio.Shared.Report;
    using System.Data;

    /// <summary>
    /// Comprehensive chart report: policies, cash flows, riders, premium calendar, fund valuation
    /// and NAVs of the chosen customers, built by ComprehensiveChartData.
    /// </summary>
    public class ComprehensiveChart : IProcessReportData
    {
        private DataLib dataLibrary = null;

        public ComprehensiveChart()
        {
        }

        public ComprehensiveChart(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return new ComprehensiveChartData(this.dataLibrary).ProcessReportData(processParameters);
        }
    }
}
