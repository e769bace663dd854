using System;
using System.Text.RegularExpressions;
using TmWGBA;
using Xunit;

namespace TmWGBA.Tests
{
    public class ToWGBATests
    {
        [Fact]
        public void SqlFollowsItsOptions()
        {
            string mySql = ToWGBA.GetWGBATmpTableSql(null);
            Assert.DoesNotContain("@parYear", mySql);
            Assert.DoesNotContain("@parAcvTranBNo", mySql);
            Assert.DoesNotContain("acpPayNo", mySql);
            Assert.Contains("gf_subprojectno = PN.plnAliasNo1 " + Environment.NewLine + " And 4 Between", mySql);

            mySql = ToWGBA.GetWGBATmpTableSql("11503050001", 115, "1", true);
            Assert.Contains("And (gf_fiscalyear = @parYear )", mySql);
            Assert.Contains("LTrim(RTrim(gf_processno)) = @parAcvTranBNo", mySql);
            Assert.Equal(2, Regex.Matches(mySql, "acpPayYear, acpPayNo, acvSubNo, acpPayNo1, acvSubNo1").Count);
            Assert.Contains("gf_subprojectno = IsNull(PN.plnAliasNo1,'') + IsNull(PN.plnAliasNo2,'')", mySql);
            Assert.DoesNotContain("gf_subprojectno = PN.plnAliasNo1 " + Environment.NewLine + " And 4 Between", mySql);
        }
    }
}
