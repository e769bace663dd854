CREATE TABLE GBA2_tagtmbudgetdetail (
    gf_fiscalyear int, gf_agenno varchar(20), gf_agentype varchar(20), gf_accounttype varchar(20),
    gf_processdate varchar(20), gf_processno varchar(20), gf_seqno int, gf_importrecno varchar(20),
    gf_accountno varchar(20), gf_dcid varchar(1), gf_budgetyear int, gf_budgetsource varchar(20),
    gf_budgetno varchar(20), gf_ordinaryid varchar(20), gf_subprojectno varchar(20), gf_objectno varchar(20),
    gf_customeruniversalno varchar(20), gf_customername varchar(100), gf_summarization varchar(200),
    gf_amount decimal(18, 2), gh_deducyear int, gh_deducvoucherno varchar(20), gh_deducamt decimal(18, 2),
    ge_entryno int, ge_entrydate varchar(20), ge_amount decimal(18, 2), ge_summarization varchar(200),
    actGroupNo int, trnTranKind varchar(20),
    acmNo varchar(20), acvNo varchar(20), acmNo1 varchar(20), acvNo1 varchar(20), acmNo2 varchar(20),
    acvNo2 varchar(20), acpPayYear int, acpPayNo varchar(20), acvSubNo varchar(20), acpPayNo1 varchar(20),
    acvSubNo1 varchar(20), acmWorkUserNo varchar(20), acmWorkUnitNo varchar(20), acmWordNum varchar(50)
);

CREATE TABLE codPlanCode (
    codCodeVer int, plnPlanCode varchar(20), plnPlanName varchar(100), plnAliasNo varchar(20),
    plnAliasNo1 varchar(20), plnAliasNo2 varchar(20), plnLevel int, plnLevelEnd int, plnAbatedKind varchar(1)
);

CREATE TABLE codOutlayCode (codCodeVer int, oulOutlayCode varchar(20), oulOutlayName varchar(100));

CREATE TABLE codDepartName (dptCode varchar(20), dptName varchar(100), dptCreateDate date);

CREATE TABLE codBgtOrigin (orgCode varchar(20), orgName varchar(100));

CREATE TABLE codAccKindName (accKind varchar(20), accKindName varchar(100));
