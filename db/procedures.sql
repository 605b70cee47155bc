-- The stored procedures the pages call.
CREATE PROCEDURE cdsl_ISBilledMonth @currentDate varchar(30), @dpid varchar(20) AS
BEGIN
  IF EXISTS (SELECT 1 FROM Trans_CdslBilling WHERE CdslBilling_DPID = @dpid AND year(CdslBilling_BillDate) = year(@currentDate) AND month(CdslBilling_BillDate) = month(@currentDate))
  BEGIN
    SELECT '1' AS Billed;
  END
  ELSE
  BEGIN
    SELECT '0' AS Billed;
  END
END
GO
-- Rows of the file: ISIN|DDMMYYYY|price.
CREATE PROCEDURE SP_Import_CdslDPPrice @FilePath varchar(500), @Module varchar(20), @ModifyUser varchar(10), @DPPrice_DP varchar(10) AS
BEGIN
  CREATE TABLE #price (ISIN varchar(12), PriceDate varchar(8), Price varchar(20));
  EXEC('BULK INSERT #price FROM ''' + @FilePath + ''' WITH (FIELDTERMINATOR = ''|'', ROWTERMINATOR = ''\n'')');
  INSERT INTO Trans_DPPrice (DPPrice_ISIN, DPPrice_Date, DPPrice_Price, DPPrice_DP, DPPrice_CreateUser)
    SELECT ISIN, convert(datetime, substring(PriceDate, 5, 4) + '-' + substring(PriceDate, 3, 2) + '-' + substring(PriceDate, 1, 2)), convert(decimal(18,4), Price), @DPPrice_DP, convert(int, @ModifyUser)
    FROM #price;
END
GO
CREATE PROCEDURE Process_ExcessMarginRefundStatementAuthorize @fordate datetime, @CompanyID varchar(10), @Segment varchar(10), @Finyear varchar(9),
  @Grptype varchar(30), @BranchHierchy varchar(1000), @Grpval varchar(1000), @ClientId varchar(4000), @LoginUser varchar(10) AS
BEGIN
  CREATE TABLE #refund (ReleaseId int, ClientId varchar(10), ClientName varchar(100), Branch varchar(50), Amount decimal(18,2), Status varchar(30));
  INSERT INTO #refund
    SELECT r.Refund_ID, r.Refund_CustomerID, ltrim(rtrim(c.cnt_firstName)) + ' ' + ltrim(rtrim(c.cnt_lastName)), b.branch_description, r.Refund_Amount, r.Refund_Status
    FROM Trans_ExcessMarginRefund r JOIN tbl_master_contact c ON c.cnt_internalId = r.Refund_CustomerID JOIN tbl_master_branch b ON b.branch_id = c.cnt_branchid
    WHERE r.Refund_CompanyID = @CompanyID AND r.Refund_SegmentID = @Segment AND convert(date, r.Refund_Date) = convert(date, @fordate)
      AND charindex(',' + convert(varchar, c.cnt_branchid) + ',', ',' + @BranchHierchy + ',') > 0
      AND (@Grptype = 'BRANCH' OR EXISTS (SELECT 1 FROM tbl_trans_group g JOIN tbl_master_groupmaster m ON m.gpm_id = g.grp_groupMaster
             WHERE g.grp_contactId = c.cnt_internalId AND m.gpm_Type = @Grptype AND (@Grpval = 'ALL' OR charindex(',' + convert(varchar, m.gpm_id) + ',', ',' + @Grpval + ',') > 0)))
      AND (@ClientId = 'ALL' OR charindex('''' + c.cnt_internalId + '''', @ClientId) > 0);
  SELECT ReleaseId, ClientId, ClientName, Branch, Amount, Status FROM #refund ORDER BY ClientId;
  SELECT ClientId AS [Client Code], ClientName AS [Client Name], Branch, Amount, Status FROM #refund ORDER BY ClientId;
END
GO
CREATE PROCEDURE Process_ExcessMarginRefundAuthorize @ExcessMarginRefundData varchar(8000), @Finyear varchar(9), @CompanyID varchar(10), @Segment varchar(10),
  @Fordate datetime, @CreateUser varchar(10) AS
BEGIN
  DECLARE @doc int;
  EXEC sp_xml_preparedocument @doc OUTPUT, @ExcessMarginRefundData;
  UPDATE Trans_ExcessMarginRefund SET Refund_Status = 'Authorized', Refund_AuthorizeUser = convert(int, @CreateUser)
    WHERE Refund_CompanyID = @CompanyID AND Refund_SegmentID = @Segment
      AND Refund_Status NOT IN ('Completed', 'Funds Transfered', 'Stocks Transfered', 'Funds & Stocks Transfered')
      AND Refund_ID IN (SELECT ReleaseId FROM OPENXML(@doc, '/NewDataSet/Table1', 2) WITH (ReleaseId int, CustomerID varchar(10), AuthorizeType varchar(30)));
  EXEC sp_xml_removedocument @doc;
END
GO
CREATE PROCEDURE Insert_CFSettingsMainInsert @CFSettings_contactid varchar(10), @CFSettings_CompanyID varchar(10), @CFSettings_Segment int,
  @CFSettings_Mode varchar(2), @CFSettings_PositionType varchar(2), @CFSettings_DateFrom datetime, @CFSettings_CreateUser varchar(10),
  @CFSettings_ClientType varchar(10), @CFSettings_Decimals varchar(5), @CFSettings_RoundPattern varchar(2), @CFSettings_PriceBasis varchar(2),
  @CFSettings_MTM varchar(2), @ScripMain_PostCharges varchar(2), @ResultId varchar(500) OUTPUT AS
BEGIN
  INSERT INTO Config_ScripMain (ScripMain_GroupID, ScripMain_CID, ScripMain_CompanyID, ScripMain_SegmentID, ScripMain_Mode, ScripMain_PositionType, ScripMain_DateFrom,
      ScripMain_Decimal, ScripMain_RoundPattern, ScripMain_PriceBasis, ScripMain_GenerateMTM, ScripMain_PostCharges, ScripMain_CreateUser, ScripMain_CreateDateTime)
    VALUES (CASE WHEN @CFSettings_ClientType = 'Group' THEN @CFSettings_contactid END, CASE WHEN @CFSettings_ClientType = 'Client' THEN @CFSettings_contactid END,
      @CFSettings_CompanyID, @CFSettings_Segment, @CFSettings_Mode, @CFSettings_PositionType, @CFSettings_DateFrom, convert(int, @CFSettings_Decimals),
      @CFSettings_RoundPattern, @CFSettings_PriceBasis, @CFSettings_MTM, @ScripMain_PostCharges, convert(int, @CFSettings_CreateUser), getdate());
  SET @ResultId = convert(varchar(500), scope_identity());
END
GO
CREATE PROCEDURE Delete_CFSettings @CFMain_ID varchar(10), @Mode varchar(10) AS
BEGIN
  IF @Mode = 'Detail'
  BEGIN
    DELETE FROM Config_ScripDetail WHERE ScripDetail_ID = convert(int, @CFMain_ID);
  END
END
GO
CREATE PROCEDURE Sp_Fetch_SlipsQBR_Data @sliptype varchar(10), @slipno varchar(20), @segment varchar(10), @Dpid varchar(20) AS
BEGIN
  SELECT ROW_NUMBER() OVER (ORDER BY s.Slip_ID) AS SrlNo, s.Slip_Number AS NsdlOffline_SlipNumber,
      ltrim(rtrim(c.cnt_firstName)) + ' ' + ltrim(rtrim(c.cnt_lastName)) + ' [' + s.Slip_ClientID + ']' AS ClientId,
      s.Slip_ISIN AS NsdlOffline_ISIN, i.ISIN_Name, s.Slip_Quantity AS NsdlOffline_Quantity, s.Slip_Amount AS amount, s.Slip_CounterID AS CounterID,
      s.Slip_FromSettlement AS FromSettlement, s.Slip_FromMarketType AS FromMarketType, s.Slip_ToSettlement AS ToSettlement, s.Slip_MarketType AS MarketType,
      convert(varchar(11), s.Slip_ExecutionDate, 106) AS ExecutionDate, s.Slip_TransactionType AS TransactionType, convert(varchar(11), s.Slip_TransactionDate, 106) AS TransactionDate
    FROM Trans_DPSlips s LEFT JOIN tbl_master_contact c ON c.cnt_internalId = s.Slip_ClientID LEFT JOIN Master_ISIN i ON i.ISIN_Number = s.Slip_ISIN
    WHERE s.Slip_Type = @sliptype AND s.Slip_Number = @slipno AND s.Slip_Segment = @segment AND s.Slip_DPID = @Dpid;
END
GO
CREATE PROCEDURE Export_Trades @CompanyID varchar(10), @SegmentID int, @ExchangeSegmentID varchar(5), @TradeDate datetime, @SettNo int, @SettType varchar(2),
  @GrpBy varchar(20), @GrpByID varchar(4000), @GrpType varchar(30), @IsSeparateFiles char(1), @TradeDateTo datetime AS
BEGIN
  CREATE TABLE #trades (CustomerID varchar(10), TradeDate varchar(10), TradeNo varchar(20), ClientCode varchar(20), Symbol varchar(30), BuySell char(1), Quantity int, Price decimal(18,2));
  INSERT INTO #trades
    SELECT t.Trade_CustomerID, convert(varchar(10), t.Trade_Date, 105), t.Trade_Number, c.cnt_UCC, t.Trade_Symbol, t.Trade_BuySell, t.Trade_Quantity, t.Trade_Price
    FROM Trans_ExchangeTrades t JOIN tbl_master_contact c ON c.cnt_internalId = t.Trade_CustomerID
    WHERE t.Trade_CompanyID = @CompanyID AND t.Trade_SegmentID = @SegmentID
      AND convert(date, t.Trade_Date) >= convert(date, @TradeDate) AND convert(date, t.Trade_Date) <= convert(date, @TradeDateTo)
      AND (@GrpByID = 'All'
        OR (@GrpBy = 'BRANCH' AND charindex(',' + convert(varchar, c.cnt_branchid) + ',', ',' + @GrpByID + ',') > 0)
        OR (@GrpBy = 'EXCEPTBRANCH' AND charindex(',' + convert(varchar, c.cnt_branchid) + ',', ',' + @GrpByID + ',') = 0)
        OR (@GrpBy = 'CLIENT' AND charindex(',' + c.cnt_internalId + ',', ',' + @GrpByID + ',') > 0)
        OR (@GrpBy = 'EXCEPTCLIENT' AND charindex(',' + c.cnt_internalId + ',', ',' + @GrpByID + ',') = 0)
        OR (@GrpBy IN ('GROUP', 'EXCEPTGROUP') AND (CASE WHEN EXISTS (SELECT 1 FROM tbl_trans_group g JOIN tbl_master_groupmaster m ON m.gpm_id = g.grp_groupMaster
             WHERE g.grp_contactId = c.cnt_internalId AND m.gpm_Type = @GrpType AND charindex(',' + convert(varchar, m.gpm_id) + ',', ',' + @GrpByID + ',') > 0)
             THEN 'GROUP' ELSE 'EXCEPTGROUP' END) = @GrpBy));
  IF NOT EXISTS (SELECT 1 FROM #trades)
  BEGIN
    RETURN;
  END
  SELECT 'Trades_' + convert(varchar(8), @TradeDate, 112) AS ZipName;
  IF @IsSeparateFiles = 'Y'
  BEGIN
    DECLARE @client varchar(10);
    SELECT @client = min(CustomerID) FROM #trades;
    WHILE @client IS NOT NULL
    BEGIN
      SELECT @client + '_' + convert(varchar(8), @TradeDate, 112) + '.csv' AS FileName;
      SELECT TradeDate, TradeNo, ClientCode, Symbol, BuySell, Quantity, Price FROM #trades WHERE CustomerID = @client ORDER BY TradeNo;
      SELECT @client = min(CustomerID) FROM #trades WHERE CustomerID > @client;
    END
  END
  ELSE
  BEGIN
    SELECT 'Trades_' + convert(varchar(8), @TradeDate, 112) + '.csv' AS FileName;
    SELECT TradeDate, TradeNo, ClientCode, Symbol, BuySell, Quantity, Price FROM #trades ORDER BY TradeNo;
  END
END
GO
CREATE PROCEDURE GeneratePayoutVoucher @CompanyId varchar(10), @FinYear varchar(9), @MainAc varchar(20), @SubLedgerType varchar(20), @ForDate varchar(10),
  @GrpType varchar(10), @GrpSubType varchar(30), @ClBrGrpIds varchar(4000), @PayableAmtGT varchar(20), @CurrentSegment varchar(10) AS
BEGIN
  SELECT l.AccountsLedger_MainAccountID AS MainAc, l.AccountsLedger_SubAccountID AS SubAc,
      ltrim(rtrim(c.cnt_firstName)) + ' ' + ltrim(rtrim(c.cnt_lastName)) AS Name, c.cnt_UCC AS UCC,
      sum(l.AccountsLedger_AmountCr) - sum(l.AccountsLedger_AmountDr) AS Payable
    FROM Trans_AccountsLedger l JOIN tbl_master_contact c ON c.cnt_internalId = l.AccountsLedger_SubAccountID
    WHERE l.AccountsLedger_CompanyID = @CompanyId AND l.AccountsLedger_MainAccountID = @MainAc AND l.AccountsLedger_SegmentID = convert(int, @CurrentSegment)
      AND convert(date, l.AccountsLedger_TransactionDate) <= convert(date, @ForDate)
      AND (@ClBrGrpIds = 'ALL'
        OR (@GrpType = 'BRANCH' AND charindex(',' + convert(varchar, c.cnt_branchid) + ',', ',' + @ClBrGrpIds + ',') > 0)
        OR (@GrpType IN ('CLIENT', 'SUBAC') AND charindex(',' + c.cnt_internalId + ',', ',' + replace(@ClBrGrpIds, '''', '') + ',') > 0)
        OR (@GrpType = 'GROUP' AND EXISTS (SELECT 1 FROM tbl_trans_group g WHERE g.grp_contactId = c.cnt_internalId
             AND charindex(',' + convert(varchar, g.grp_groupMaster) + ',', ',' + @ClBrGrpIds + ',') > 0)))
      AND (@GrpType <> 'GROUP' OR @ClBrGrpIds <> 'ALL' OR @GrpSubType = '' OR EXISTS (SELECT 1 FROM tbl_trans_group g JOIN tbl_master_groupmaster m ON m.gpm_id = g.grp_groupMaster
             WHERE g.grp_contactId = c.cnt_internalId AND m.gpm_Type = @GrpSubType))
    GROUP BY l.AccountsLedger_MainAccountID, l.AccountsLedger_SubAccountID, c.cnt_firstName, c.cnt_lastName, c.cnt_UCC
    HAVING sum(l.AccountsLedger_AmountCr) - sum(l.AccountsLedger_AmountDr) > convert(decimal(18,2), isnull(nullif(@PayableAmtGT, ''), '0'))
    ORDER BY l.AccountsLedger_SubAccountID;
END
GO
CREATE PROCEDURE xmlCashBankInsert @cashBankData varchar(8000), @createuser varchar(10), @finyear varchar(9), @compID varchar(10), @CashBankName varchar(100),
  @TDate datetime, @BRS varchar(2) AS
BEGIN
  DECLARE @doc int;
  DECLARE @row int;
  DECLARE @voucher int;
  EXEC sp_xml_preparedocument @doc OUTPUT, @cashBankData;
  CREATE TABLE #pay (CashReportID int, MainAccountID varchar(20), SubAccountID varchar(10), InstrumentType char(1), InstrumentNumber varchar(20),
    Amount decimal(18,2), LineNarration varchar(200), Narration varchar(200), BankAccount varchar(20), Segment varchar(10));
  INSERT INTO #pay
    SELECT CashReportID, CashBank_MainAccountID, SubAccountID, CashBank_InstrumentType, CashBank_InstrumentNumber, CashBank_AmountWithdrawl, LineNarration, Narration, CashBankAccount, Segement
    FROM OPENXML(@doc, '/NewDataSet/Table1', 2) WITH (CashReportID int, CashBank_MainAccountID varchar(20), SubAccountID varchar(10), CashBank_InstrumentType char(1),
      CashBank_InstrumentNumber varchar(20), CashBank_AmountWithdrawl decimal(18,2), LineNarration varchar(200), Narration varchar(200), CashBankAccount varchar(20), Segement varchar(10));
  EXEC sp_xml_removedocument @doc;
  SELECT @row = min(CashReportID) FROM #pay;
  WHILE @row IS NOT NULL
  BEGIN
    INSERT INTO Trans_CashBankVouchers (CashBank_CompanyID, CashBank_FinYear, CashBank_Date, CashBank_BankAccount, CashBank_BankName, CashBank_MainAccountID, CashBank_SubAccountID,
        CashBank_InstrumentType, CashBank_InstrumentNumber, CashBank_Amount, CashBank_Narration, CashBank_LineNarration, CashBank_CreateUser)
      SELECT @compID, @finyear, @TDate, BankAccount, @CashBankName, MainAccountID, SubAccountID, InstrumentType, InstrumentNumber, Amount, Narration, LineNarration, convert(int, @createuser)
      FROM #pay WHERE CashReportID = @row;
    SET @voucher = scope_identity();
    INSERT INTO Trans_AccountsLedger (AccountsLedger_CompanyID, AccountsLedger_FinYear, AccountsLedger_SegmentID, AccountsLedger_MainAccountID, AccountsLedger_SubAccountID,
        AccountsLedger_TransactionDate, AccountsLedger_AmountDr, AccountsLedger_AmountCr, AccountsLedger_Narration, AccountsLedger_VoucherID)
      SELECT @compID, @finyear, convert(int, Segment), MainAccountID, SubAccountID, @TDate, Amount, 0, LineNarration, @voucher FROM #pay WHERE CashReportID = @row
      UNION ALL
      SELECT @compID, @finyear, convert(int, Segment), BankAccount, NULL, @TDate, 0, Amount, Narration, @voucher FROM #pay WHERE CashReportID = @row;
    SELECT @row = min(CashReportID) FROM #pay WHERE CashReportID > @row;
  END
END
GO
-- Rows of the file after its heading line: yyyy-mm-dd,client code,CTT amount.
CREATE PROCEDURE Import_CTT_BSECOMM @Module varchar(20), @FilePath varchar(500), @ModifyUser int, @ExcSegmt int, @ExchangeTrades_CompanyID varchar(10) AS
BEGIN
  CREATE TABLE #ctt (TradeDate varchar(10), ClientCode varchar(20), Amount varchar(20));
  EXEC('BULK INSERT #ctt FROM ''' + @FilePath + ''' WITH (FIELDTERMINATOR = '','', ROWTERMINATOR = ''\n'', FIRSTROW = 2)');
  INSERT INTO Trans_CTT_BSECOMM (CTT_Date, CTT_ClientCode, CTT_Amount, CTT_CompanyID, CTT_SegmentID, CTT_CreateUser)
    SELECT convert(datetime, TradeDate), ClientCode, convert(decimal(18,2), Amount), @ExchangeTrades_CompanyID, @ExcSegmt, @ModifyUser FROM #ctt;
END
GO
-- Version 1 rows: benificiary account~ISIN~quantity~yyyy-mm-dd~type; version 2 adds ~settlement number.
CREATE PROCEDURE sp_Import_NsdlTransactions1 @file_path varchar(500), @userid varchar(10), @create_modify_datetime varchar(30), @version varchar(5) AS
BEGIN
  BEGIN TRY
    CREATE TABLE #nsdl (BenAccount varchar(16), ISIN varchar(12), Quantity varchar(20), TransDate varchar(10), TransType varchar(20), SettlementNo varchar(10));
    IF @version = '1'
    BEGIN
      CREATE TABLE #nsdl1 (BenAccount varchar(16), ISIN varchar(12), Quantity varchar(20), TransDate varchar(10), TransType varchar(20));
      EXEC('BULK INSERT #nsdl1 FROM ''' + @file_path + ''' WITH (FIELDTERMINATOR = ''~'', ROWTERMINATOR = ''\n'')');
      INSERT INTO #nsdl SELECT BenAccount, ISIN, Quantity, TransDate, TransType, NULL FROM #nsdl1;
    END
    ELSE
    BEGIN
      EXEC('BULK INSERT #nsdl FROM ''' + @file_path + ''' WITH (FIELDTERMINATOR = ''~'', ROWTERMINATOR = ''\n'')');
    END
    IF NOT EXISTS (SELECT 1 FROM #nsdl)
    BEGIN
      SELECT 'The file has no transactions.' AS Result;
      RETURN;
    END
    INSERT INTO Trans_NsdlTransactions (NsdlTrans_BenAccount, NsdlTrans_ISIN, NsdlTrans_Quantity, NsdlTrans_Date, NsdlTrans_Type, NsdlTrans_SettlementNo, NsdlTrans_Version, NsdlTrans_CreateUser, NsdlTrans_CreateDateTime)
      SELECT BenAccount, ISIN, convert(decimal(18,3), Quantity), convert(datetime, TransDate), TransType, SettlementNo, @version, convert(int, @userid), convert(datetime, @create_modify_datetime) FROM #nsdl;
    SELECT 'Successful' AS Result;
  END TRY
  BEGIN CATCH
    SELECT 'The file does not fit version ' + @version + '. ' + ERROR_MESSAGE() AS Result;
  END CATCH
END
