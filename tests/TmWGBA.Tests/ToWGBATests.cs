/*
 * Checks ToWGBA in two ways: the SQL text that GetWGBATmpTableSql builds for different options,
 * and the rows that GetWGBATmpTableDT fetches over a live connection. The second test depends on a
 * server at the given address that holds known sample rows, so its counts, amount and names hold
 * only for that data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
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
            // With only a null transaction number, neither the year nor the transaction filter
            // appears, there is no pay-number grouping, and the sub-project join uses plnAliasNo1
            // alone.
            string mySql = ToWGBA.GetWGBATmpTableSql(null);
            Assert.DoesNotContain("@parYear", mySql);
            Assert.DoesNotContain("@parAcvTranBNo", mySql);
            Assert.DoesNotContain("acpPayNo", mySql);
            Assert.Contains("gf_subprojectno = PN.plnAliasNo1 " + Environment.NewLine + " And 4 Between", mySql);

            // With every option given, both filters appear and the grouping column list occurs
            // exactly twice. The sub-project match also switches to the two alias numbers joined,
            // each null-guarded.
            mySql = ToWGBA.GetWGBATmpTableSql("11503050001", 115, "1", true);
            Assert.Contains("And (gf_fiscalyear = @parYear )", mySql);
            Assert.Contains("LTrim(RTrim(gf_processno)) = @parAcvTranBNo", mySql);
            Assert.Equal(2, Regex.Matches(mySql, "acpPayYear, acpPayNo, acvSubNo, acpPayNo1, acvSubNo1").Count);
            Assert.Contains("gf_subprojectno = IsNull(PN.plnAliasNo1,'') + IsNull(PN.plnAliasNo2,'')", mySql);
            Assert.DoesNotContain("gf_subprojectno = PN.plnAliasNo1 " + Environment.NewLine + " And 4 Between", mySql);
        }

        // Runs against the SQL Server stand-in and the sample rows that stubs/start brings up
        [Fact]
        public void FetchGivesTheGroupedRowsWithTheirNames()
        {
            ToolsFun.MsDbFun.ConnString = "Data Source=127.0.0.1,14330;User ID=sa;Password=sa;Encrypt=false";
            // A known transaction in year 115 gives exactly one grouped row of amount 250, with
            // every plan, unit, department, organisation and kind name resolved.
            DataTable myDT = ToWGBA.GetWGBATmpTableDT("11503050001", 115);
            Assert.Equal(1, myDT.Rows.Count);
            DataRow myRow = myDT.Rows[0];
            Assert.Equal(250m, Convert.ToDecimal(myRow["gf_amount"], CultureInfo.InvariantCulture));
            Assert.Equal("Office|5101010100-Administration|01-Office|1000-Personnel|Accounting|Annual|General", string.Join("|"
                , myRow["plnPlanName"], myRow["WorkPlanName"], myRow["SubPlanName"], myRow["OulName"], myRow["dptName"]
                , myRow["orgName"], myRow["accKindName"]));

            // An unknown number gives no rows, while a null number drops the transaction filter
            // and returns both sample rows for the year.
            Assert.Equal(0, ToWGBA.GetWGBATmpTableDT("99999999999", 115).Rows.Count);
            Assert.Equal(2, ToWGBA.GetWGBATmpTableDT(null, 115).Rows.Count);

            SqlConnection myConn = ToolsFun.MsDbFun.NewConn();
            SqlTransaction myTran = null;
            // GetDbTable works here with an unopened connection and a null transaction.
            Assert.Single(ToolsFun.MsDbFun.GetDbTable(new SqlCommand("SELECT 1"), ref myConn, ref myTran).Rows);
        }
    }
}
