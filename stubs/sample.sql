-- Sample rows for the SQL Server stand-in: two transactions of year 115, the first with two lines of one entry.
INSERT INTO GBA2_tagtmbudgetdetail (gf_fiscalyear, gf_accounttype, gf_processdate, gf_processno, gf_seqno,
    gf_budgetyear, gf_budgetsource, gf_budgetno, gf_ordinaryid, gf_subprojectno, gf_objectno, gf_customername,
    gf_amount, ge_entryno, actGroupNo, acmNo, acmWorkUnitNo)
VALUES
    (115, '1', '1150305', '0001', 1, 115, '1', '5101010100', '1', '01', '1000', 'Supplier A', 100, 1, 1, 'M1', 'D01'),
    (115, '1', '1150305', '0001', 2, 115, '1', '5101010100', '1', '01', '1000', 'Supplier A', 150, 1, 1, 'M1', 'D01'),
    (115, '1', '1150306', '0002', 3, 115, '1', '5101010100', '1', '01', '1000', 'Supplier B', 300, 2, 1, 'M2', 'D01');

INSERT INTO codPlanCode (codCodeVer, plnPlanCode, plnPlanName, plnAliasNo, plnAliasNo1, plnLevel, plnAbatedKind)
VALUES (115, '51010101', 'Administration', '5101010100', NULL, 3, '1'), (115, '5101010101', 'Office', '5101010100', '01', 4, '0');

INSERT INTO codOutlayCode VALUES (115, '1000', 'Personnel');

INSERT INTO codDepartName VALUES ('D01', 'Accounting', '2020-01-01');

INSERT INTO codBgtOrigin VALUES ('1', 'Annual');

INSERT INTO codAccKindName VALUES ('1', 'General');
