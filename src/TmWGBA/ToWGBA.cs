/*
 * Builds and runs one grouped SELECT over GBA2_tagtmbudgetdetail that sums amounts per budget line
 * and adds names looked up from the plan, outlay, department, budget origin and account kind code
 * tables. GetWGBATmpTableSql assembles the text from fixed pieces plus optional pieces chosen by
 * its arguments. GetWGBATmpTableDT passes the same arguments to it, binds the matching SQL
 * parameters and returns the rows as a DataTable. Both methods must add @parYear and
 * @parAcvTranBNo under the same conditions, so the placeholders in the text and the bound
 * parameters match.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace TmWGBA
{
    public class ToWGBA
    {
        public static string GetWGBATmpTableSql(string parAcvTranBNo, int parYear = 0
            , string parGroupFlag = "0"
            , bool parGBAEndLevel = false)
        {
            string mySql = "";

            // MyKey joins fiscal year, entry number, account type and actGroupNo with hyphens, so
            // 112, 5, 1, 3 gives "112-5-1-3". The later ORDER BY 1 sorts this string as text, so
            // "112-10-..." comes before "112-5-...". For account 211400 with an object code of two
            // or more characters, the CASE keeps the first two characters and appends '00', so
            // '2103' shows as '2100'. GROUP BY still uses the raw gf_objectno, so such rows stay
            // separate even when they show the same code.
            mySql = mySql
                + " SELECT DISTINCT      Max( convert(varchar, gf_fiscalyear) "
                + Environment.NewLine
                + " + '-' + convert(varchar, ge_entryno) "
                + Environment.NewLine
                + " + '-' + convert(varchar, gf_accounttype)  "
                + Environment.NewLine
                + " + '-' + convert(varchar, actGroupNo) "
                + Environment.NewLine
                + " ) As MyKey "
                + Environment.NewLine
                + " , gf_fiscalyear, gf_agenno, gf_agentype, gf_accounttype, gf_processdate ,Max(gf_seqno)as seqno"
                + Environment.NewLine
                + " , gf_processno, gf_importrecno, gf_accountno, gf_dcid, gf_budgetyear "
                + Environment.NewLine
                + " , gf_budgetsource, gf_budgetno, gf_ordinaryid, gf_subprojectno, (Case When gf_accountno='211400' And len(gf_objectno)>=2 then Left(gf_objectno,2) +'00' Else  gf_objectno End) As gf_objectno "
                + Environment.NewLine
                + " , MIN(gf_customeruniversalno) AS gf_customeruniversalno "
                + Environment.NewLine
                + " , MAX(gf_summarization) AS gf_summarization, SUM(gf_amount) AS gf_amount "
                + Environment.NewLine
                + " , MAX(gh_deducyear) AS gh_deducyear, MAX(gh_deducvoucherno) AS gh_deducvoucherno "
                + Environment.NewLine
                + " , MAX(gh_deducamt) AS gh_deducamt, ge_entryno "
                + Environment.NewLine
                + " , MAX(ge_entrydate) AS ge_entrydate, Max(ge_amount) AS ge_amount, max(ge_summarization) As ge_summarization "
                + Environment.NewLine
                + " , trnTranKind "
                ;

            // The same eleven columns are appended to GROUP BY further down under the identical
            // test. Both blocks must change together, or the query fails because a selected column
            // is not grouped.
            if (parGroupFlag == "1")
            {
                mySql = mySql
                    + " , acmNo, acvNo, acmNo1, acvNo1, acmNo2, acvNo2,  acpPayYear, acpPayNo, acvSubNo, acpPayNo1, acvSubNo1"
                    ;
            }

            // Takes the matching plan row with the highest plnPlanCode whose plnAliasNo is a
            // prefix of gf_budgetno and whose plnAliasNo1 equals gf_subprojectno. NULLIF skips
            // rows whose alias is empty or null. With no match the column is NULL.
            mySql = mySql
                + ", (SELECT TOP 1 plnPlanName FROM codPlanCode PN "
                + Environment.NewLine
                + " WHERE NULLIF (plnAliasNo, '') IS NOT NULL AND PN.codCodeVer = gf_budgetyear "
                + Environment.NewLine
                + " AND gf_budgetno LIKE PN.plnAliasNo + '%' AND gf_subprojectno = PN.plnAliasNo1 "
                + Environment.NewLine
                + " ORDER BY   PN.plnPlanCode DESC)  AS plnPlanName "
                + Environment.NewLine
                ;

            // Unlike plnPlanName, this requires an exact budget number match and a level range
            // that contains 3. When plnLevelEnd is null, the range is plnLevel alone.
            mySql = mySql
                + ", (SELECT TOP 1 IsNull(PN.plnAliasNo,'') + '-' + plnPlanName FROM codPlanCode PN "
                + Environment.NewLine
                + " WHERE NULLIF (plnAliasNo, '') IS NOT NULL AND PN.codCodeVer = gf_budgetyear "
                + Environment.NewLine
                + " AND gf_budgetno = PN.plnAliasNo "
                + Environment.NewLine
                + " And 3 Between PN.plnLevel And IsNull(PN.plnLevelEnd, PN.plnLevel) "
                + Environment.NewLine
                + " ORDER BY   PN.plnPlanCode DESC)  AS WorkPlanName "
                + Environment.NewLine
                ;
            // Here the subproject is compared with plnAliasNo1 and plnAliasNo2 joined, nulls
            // treated as empty, and the level test is disabled with "--". The NewLine after it
            // ends that SQL comment, so ORDER BY still takes effect.
            if (parGBAEndLevel)
            {
                mySql = mySql
                    + ", (SELECT TOP 1 IsNull(PN.plnAliasNo1,'') + IsNull(PN.plnAliasNo2,'') + '-' + plnPlanName FROM codPlanCode PN "
                    + Environment.NewLine
                    + " WHERE NULLIF (plnAliasNo, '') IS NOT NULL AND PN.codCodeVer = gf_budgetyear "
                    + Environment.NewLine
                    + " AND gf_budgetno LIKE PN.plnAliasNo + '%' AND gf_subprojectno = IsNull(PN.plnAliasNo1,'') + IsNull(PN.plnAliasNo2,'') "
                    + Environment.NewLine
                    + " --And 4 Between PN.plnLevel And IsNull(PN.plnLevelEnd, PN.plnLevel) "
                    + Environment.NewLine
                    + " ORDER BY   PN.plnPlanCode DESC)  AS SubPlanName "
                    + Environment.NewLine
                    ;
            }
            else
            {
                // The default form matches the subproject against plnAliasNo1 only and requires a
                // level range that contains 4.
                mySql = mySql
                    + ", (SELECT TOP 1 IsNull(PN.plnAliasNo1,'') + '-' + plnPlanName FROM codPlanCode PN "
                    + Environment.NewLine
                    + " WHERE NULLIF (plnAliasNo, '') IS NOT NULL AND PN.codCodeVer = gf_budgetyear "
                    + Environment.NewLine
                    + " AND gf_budgetno LIKE PN.plnAliasNo + '%' AND gf_subprojectno = PN.plnAliasNo1 "
                    + Environment.NewLine
                    + " And 4 Between PN.plnLevel And IsNull(PN.plnLevelEnd, PN.plnLevel) "
                    + Environment.NewLine
                    + " ORDER BY   PN.plnPlanCode DESC)  AS SubPlanName "
                    + Environment.NewLine
                    ;
            }

            // Inside the SELECT list, gf_objectno refers to the table column and not to the CASE
            // alias above, so the outlay name is looked up with the raw object code.
            mySql = mySql
                 + ", (SELECT TOP 1 OD.oulOutlayCode +'-' + oulOutlayName FROM codOutlayCode OD "
                + Environment.NewLine
                + " WHERE OD.codCodeVer = gf_budgetyear "
                + Environment.NewLine
                + " AND gf_objectno = OD.oulOutlayCode "
                + Environment.NewLine
                + " ORDER BY   OD.oulOutlayCode DESC)  AS OulName "
                ;

            // In this grouped query, dptName uses the group's Max(acmWorkUnitNo) and takes the
            // most recently created department row that passes the year test. The customer name is
            // shown only when the first matching plan's plnAbatedKind sorts above the string '0';
            // otherwise it is NULL. "WHERE 1=1" lets each optional filter below start with AND.
            mySql = mySql
                + Environment.NewLine

                + " , MAX(dbo.GBA2_tagtmbudgetdetail.acmWorkUserNo) AS acmWorkUserNo "
                + Environment.NewLine
                + " , (SELECT TOP 1 dptName FROM codDepartName DD WHERE (DD.dptCode = Max(acmWorkUnitNo)) "
                + Environment.NewLine
                + " AND (YEAR(dptCreateDate) - 1911 <= gf_fiscalyear) Order By dptCreateDate Desc ) AS dptName "
                + Environment.NewLine
                + " , MAX(dbo.GBA2_tagtmbudgetdetail.acmWordNum) AS acmWordNum "
                + Environment.NewLine
                + " , MAX(BO.orgName) AS orgName, MAX(AK.accKindName) AS accKindName "
                + Environment.NewLine
                + " , (CASE WHEN "
                + Environment.NewLine
                + " (SELECT TOP 1 C.plnAbatedKind FROM codPlanCode C "
                + Environment.NewLine
                + " WHERE ISNULL(C.plnAliasNo, '') <> '' "
                + Environment.NewLine
                + " AND C.codCodeVer = MAX(GBA2_tagtmbudgetdetail.gf_budgetyear) "
                + Environment.NewLine
                + " AND MAX(GBA2_tagtmbudgetdetail.gf_budgetno) LIKE C.plnPlanCode + '%' "
                + Environment.NewLine
                + " ORDER BY   C.plnPlanCode DESC) "
                + Environment.NewLine
                + " > '0' "
                + Environment.NewLine
                + " THEN MAX(dbo.GBA2_tagtmbudgetdetail.gf_customername) ELSE NULL END) AS gf_customername "
                + Environment.NewLine
                + " FROM GBA2_tagtmbudgetdetail "
                + Environment.NewLine
                + " LEFT OUTER JOIN codBgtOrigin BO ON BO.orgCode = dbo.GBA2_tagtmbudgetdetail.gf_budgetsource "
                + Environment.NewLine
                + " LEFT OUTER JOIN codAccKindName AK ON AK.accKind = dbo.GBA2_tagtmbudgetdetail.gf_ordinaryid "
                + Environment.NewLine
                + " WHERE  1=1 "
                + Environment.NewLine
                ;

            // A year of 0 or less adds no filter, so every fiscal year is returned.
            if (parYear > 0)
            {
                mySql = mySql
                    + " And (gf_fiscalyear = @parYear ) "
                    + Environment.NewLine
                    ;
            }

            // Only null skips this filter; an empty string still filters. The trimmed process date
            // and process number are joined before comparing, so ' A1 ' and '07' match 'A107'.
            if (parAcvTranBNo != null)
            {
                mySql = mySql
                    + "  AND LTrim(RTrim(gf_processdate)) + LTrim(RTrim(gf_processno)) = @parAcvTranBNo "
                    + Environment.NewLine
                    ;
            }

            // These are the non-aggregated columns of the SELECT; any column added there without
            // an aggregate must also be added here.
            mySql = mySql
                + " GROUP BY  gf_fiscalyear, gf_agenno, gf_agentype, gf_accounttype, gf_processdate "
                + Environment.NewLine
                + " , gf_processno, gf_importrecno, gf_accountno, gf_dcid, gf_budgetyear "
                + Environment.NewLine
                + " , gf_budgetsource, gf_budgetno, gf_ordinaryid, gf_subprojectno, gf_objectno "
                + Environment.NewLine
                + " , ge_entryno, trnTranKind "
                + Environment.NewLine
                ;

            if (parGroupFlag == "1")
            {
                mySql = mySql
                    + " , acmNo, acvNo, acmNo1, acvNo1, acmNo2, acvNo2,  acpPayYear, acpPayNo, acvSubNo, acpPayNo1, acvSubNo1"
                    ;
            }

            // Drops groups whose summed amount is zero or negative, and groups where every
            // gf_amount is NULL.
            mySql = mySql
                + " Having Sum(gf_amount) > 0 "
                ;

            // Column 1 is MyKey, and seqno is the alias of Max(gf_seqno).
            mySql = mySql
                + " Order By  1 ,seqno "
                ;

            return mySql;
        }

        /// <summary>
        /// Uses the same argument meanings as GetWGBATmpTableSql. Each call opens and disposes its
        /// own connection, and any exception is rethrown to the caller.
        /// </summary>
        public static DataTable GetWGBATmpTableDT(string parAcvTranBNo, int parYear = 0
            , string parGroupFlag = "0"
            , bool parGBAEndLevel = false)
        {
            SqlConnection myConn = ToolsFun.MsDbFun.NewConn();
            myConn.Open();
            SqlCommand myCmd = new SqlCommand();
            SqlTransaction myTran = myConn.BeginTransaction();
            myCmd.Connection = myConn;
            myCmd.Transaction = myTran;
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = GetWGBATmpTableSql(parAcvTranBNo, parYear, parGroupFlag, parGBAEndLevel);
            // This test mirrors the one that adds @parYear to the text. Binding a name the text
            // lacks, or leaving one out that it contains, makes the command fail.
            if (parYear > 0)
            {
                myCmd.Parameters.Add(new SqlParameter("@parYear", parYear));

            }

            // This is the same null test that adds the @parAcvTranBNo filter; an empty string is
            // still bound.
            if (parAcvTranBNo != null)
            {
                myCmd.Parameters.Add(new SqlParameter("@parAcvTranBNo", parAcvTranBNo));
            }

            try
            {
                myTran.Commit();

                return ToolsFun.MsDbFun.GetDbTable(myCmd, ref myConn, ref myTran);
            }
            catch (Exception err)
            {
                // If Rollback itself throws, that exception replaces the original one.
                try
                {
                    myTran.Rollback();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                throw err;
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed after the DataTable
                // is returned or after the exception leaves this method.
                myCmd.Dispose();
                myConn.Close();
                myConn.Dispose();
            }
        }
    }
}
