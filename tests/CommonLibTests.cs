/*
 * Checks GetGroupMembersTable on the sample data: group 1's members 11 and 12 come first, then
 * customer 21, the repeated 11 is dropped, and no groups with no customers gives no rows.
 */
using Bralerio.AppServices.DataAccess.AccessDAL;
using Xunit;
using static MIReportData.Tests.ReportDatabase;

namespace MIReportData.Tests
{
    public class CommonLibTests
    {
        [Fact]
        public void GroupMembersAndCustomersAreMergedOnce()
        {
            CommonLib commonLib = new CommonLib(Create(Data));

            Assert.Equal(new[] { "11", "12", "21" }, Cells(commonLib.GetGroupMembersTable(View("GrouID", 1), View("LookUpID", 21, 11)), "MembId"));
            Assert.Empty(commonLib.GetGroupMembersTable(null, View("LookUpID")).Rows);
        }
    }
}
