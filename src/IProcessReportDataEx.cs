using System.Data;

namespace Bralerio.Shared.Report
{
    /// <summary>
    /// A report class with more than one method, chosen by name.
    /// </summary>
    public interface IProcessReportDataEx
    {
        DataSet ProcessReportDataEx(ProcessParameters processParameters, string methodName);
    }
}
