/*
 * Supplies premium calendar report data by passing the process parameters to a PremiumCalenderData
 * object built from the stored DataLib, and wraps system exceptions in the application's exception
 * type.
 */
using System;
using System.Data;
using Bralerio.Shared.DataAccess; 
using Bralerio.Shared.Report;
using Bralerio.AppServices.Exception;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MI
{
    /// <summary>
    /// Premium Calender Report
    /// </summary>
    public class PremiumCalendar : IProcessReportData
    {
        /// <summary>
        /// Replaced by a new instance on every call, so it holds the one created by the latest
        /// call.
        /// </summary>
        PremiumCalenderData premiumCalenderData;
        #region Class variables

       /// <summary>
       /// Null when the parameterless constructor is used; passed unchanged to PremiumCalenderData.
       /// </summary>
       private DataLib datalib = null; 

     #endregion 

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PremiumCalendar()
        {
            
        }

        /// <summary>
        /// Overloaded Constructor which intializes with the parameter DataLib
        /// </summary>
        /// <param name="dataLibrary">Object of DataLib</param>
        public PremiumCalendar(DataLib dataLibrary)
        {
           datalib = dataLibrary;
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Process Data
        /// </summary>
        /// <param name="processParameters">process and selection parameters</param>
        /// <returns></returns>
        public System.Data.DataSet ProcessReportData(Bralerio.Shared.Report.ProcessParameters processParameters)
        {
          try
          {
              premiumCalenderData = new PremiumCalenderData(datalib);
              return premiumCalenderData.ProcessReportData(processParameters);
          }
          catch (Bralerio.AppServices.Exception.Exception ex)
          {
              // Application exceptions are rethrown as they are, so they are not wrapped a second
              // time.
              throw ex;
          }
          catch (SystemException sysexp)
          {
              // Any other system exception is wrapped with its message prefixed and kept as the
              // inner exception.
              throw new Bralerio.AppServices.Exception.Exception("SYSTEM EXCEPTION occured in Bralerio.AppServices.DataAccess.AccessDAL.VMGold.MIREOffice.PremiumDue.ProcessReportData() " + sysexp.Message, sysexp);
          }
        }

        #endregion
   }

}
