using System.Data;

namespace Bralerio.Shared.Report
{
    /// <summary>
    /// A report class that builds its data set from the host's parameters.
    /// </summary>
    public interface IProcessReportData
    {
        DataSet ProcessReportData(ProcessParameters processParameters);
    }
}
