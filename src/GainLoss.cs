/*
 * Serves gain and loss reports through the report interfaces by passing each ProcessReportDataEx
 * call to a new GainLossData built on the same DataLib, which is discarded once the call returns.
 */
namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    using Bralerio.Shared.DataAccess;
    using Bralerio.Shared.Report;
    using System.Data;

    public class GainLoss : IProcessReportDataEx, IProcessReportData
    {
        private DataLib dataLibrary = null;

        public GainLoss(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }

        /// <summary>
        /// Always returns null; report data here comes only from ProcessReportDataEx.
        /// </summary>
        public DataSet ProcessReportData(ProcessParameters processParameters)
        {
            return null;
        }

        public DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName)
        {
            GainLossData gainLossData = null;
            try
            {
                gainLossData = new GainLossData(this.dataLibrary);
                return gainLossData.ProcessReportDataEx(processParameters, methodName);
            }
            catch
            {
                throw;
            }
            finally
            {
                gainLossData = null;
            }
        }
    }
}
