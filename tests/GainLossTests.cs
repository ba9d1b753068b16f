using Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.Report;
using Xunit;

namespace MIReportData.Tests
{
    public class GainLossTests
    {
        [Fact]
        public void UnknownMethodNameThrowsTheApplicationException()
        {
            GainLoss report = new GainLoss(new DataLib());

            Assert.Throws<Bralerio.AppServices.Exception.Exception>(() => report.ProcessReportDataEx(new ProcessParameters(), "GetLedger"));
        }
    }
}
