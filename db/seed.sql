-- A small company with its segments, branches, groups, clients, accounts and trades.
INSERT INTO tbl_master_company VALUES ('COM001', 'Sunrise Securities Ltd');
INSERT INTO tbl_master_exchange VALUES (1, 'NSE'), (2, 'BSE'), (3, 'MCX');
INSERT INTO tbl_master_companyExchange VALUES (1, 'COM001', 1, 'CM', 'NSE', 'NSECM01'), (2, 'COM001', 1, 'FO', 'NSE', 'NSEFO01'),
  (3, 'COM001', NULL, NULL, 'CDSL', '12034500'), (4, 'COM001', 2, 'COMM', 'BSE', 'BSECOM1'),
  (5, 'COM001', 2, 'CM', 'BSE', 'BSECM01'), (6, 'COM001', 3, 'COMM', 'MCX', 'MCXCOM1');
INSERT INTO tbl_master_segment VALUES (1, 'NSE-CM'), (2, 'NSE-FO'), (3, 'BSE-CM'), (4, 'MCX-COMM'), (5, 'BSE-COMM'), (9, 'CDSL');
INSERT INTO tbl_master_user VALUES (1, 'admin', '1,2,3'), (2, 'guest', '1');
INSERT INTO tbl_trans_Lastsegment VALUES (1, 'COM001', 2, '2026-2027', '2026240F'), (2, 'COM001', 2, '2026-2027', '2026240F');
INSERT INTO tbl_trans_UserPageRights VALUES (1, 'ClearingFee.aspx'), (1, 'cdslIssur.aspx'), (1, 'cdslDPPrice.aspx'), (1, 'AuthorizeExcessMarginRefund.aspx'),
  (1, 'CfSettingsMain.aspx'), (1, 'DPSlipsQBRExortToExcelFrame.aspx'), (1, 'Export_Trades.aspx'), (1, 'GeneratePayout.aspx'),
  (1, 'ImportCTT_BSECOMM.aspx'), (1, 'frmImportNsdlTransactions.aspx');
INSERT INTO tbl_master_branch VALUES (1, 'HO', 'Head Office'), (2, 'KOL', 'Kolkata'), (3, 'MUM', 'Mumbai');
INSERT INTO tbl_master_groupmaster VALUES (1, 'G01', 'Sharma Family', 'Family'), (2, 'G02', 'Roy Dealers', 'Dealer');
INSERT INTO tbl_trans_group VALUES ('CL0001', 1), ('CL0003', 1), ('CL0002', 2);
INSERT INTO tbl_master_contact VALUES ('CL0001', 'Amit', 'Kumar', 'Sharma', 1, 'A001'), ('CL0002', 'Bina', '', 'Roy', 2, 'B002'),
  ('CL0003', 'Chetan', '', 'Mehta', 3, 'C003'), ('CL0004', 'Deepa', '', 'Nair', 2, 'D004');
INSERT INTO tbl_master_contactexchange VALUES ('CL0001', 'COM001', 'A001'), ('CL0002', 'COM001', 'B002'), ('CL0003', 'COM001', 'C003'), ('CL0004', 'COM001', 'D004');
INSERT INTO Master_Products VALUES (1, 'Nifty Futures', 'NIFTY'), (2, 'Bank Nifty Futures', 'BANKNIFTY');
INSERT INTO Master_Exchange VALUES (1, 'National Stock Exchange');
INSERT INTO Master_Currency VALUES (1, 'INR');
INSERT INTO Master_ChargeGroup VALUES ('CG1', 'Standard Fees', '2');
INSERT INTO Config_ClearingFee (ClearingFee_CompanyID, ClearingFee_SegmentID, ClearingFee_ProductID, ClearingFee_ExchangeID, ClearingFee_ChargeCurrency, ClearingFee_Rate, ClearingFee_DateFrom, ClearingFee_DateTo, ClearingFee_STApplicable, ClearingFee_GroupCode)
  VALUES ('COM001', 2, 1, 1, 1, 0.5, '2026-04-01', NULL, 'Y', 'CG1'), ('COM001', 2, NULL, 1, 1, 0.25, '2025-04-01', '2026-03-31', 'N', 'CG1'),
  ('COM001', 1, 2, 1, 1, 0.75, '2026-04-01', NULL, 'N', 'CG1');
INSERT INTO Master_MainAccount VALUES ('SYSTM00001', 'Clients Account', NULL, NULL, NULL, NULL, 'CUSTOMERS'),
  ('BANK0001', 'HDFC Bank', '50100012345', 'Bank', 'Client', 'COM001', 'None'), ('BANK0002', 'ICICI Bank', '00040500123', 'Bank', 'Own', 'COM001', 'None');
INSERT INTO Trans_AccountsLedger (AccountsLedger_CompanyID, AccountsLedger_FinYear, AccountsLedger_SegmentID, AccountsLedger_MainAccountID, AccountsLedger_SubAccountID, AccountsLedger_TransactionDate, AccountsLedger_AmountDr, AccountsLedger_AmountCr, AccountsLedger_Narration)
  VALUES ('COM001', '2026-2027', 2, 'SYSTM00001', 'CL0001', '2026-11-02', 0, 50000, 'Funds received'), ('COM001', '2026-2027', 2, 'SYSTM00001', 'CL0001', '2026-11-20', 10000, 0, 'Bill'),
  ('COM001', '2026-2027', 2, 'SYSTM00001', 'CL0002', '2026-11-05', 0, 25000, 'Funds received'), ('COM001', '2026-2027', 2, 'SYSTM00001', 'CL0003', '2026-11-06', 0, 8000, 'Funds received'),
  ('COM001', '2026-2027', 2, 'SYSTM00001', 'CL0003', '2026-11-21', 3000, 0, 'Bill'), ('COM001', '2026-2027', 2, 'SYSTM00001', 'CL0004', '2026-11-07', 12000, 0, 'Bill');
INSERT INTO Master_CDSLIssuer (Issuer_Code, Issuer_Name, Issuer_City) VALUES ('IS001', 'Reliance Industries Ltd', 'Mumbai'), ('IS002', 'Infosys Ltd', 'Bengaluru'), ('IS003', 'ITC Ltd', 'Kolkata');
INSERT INTO Trans_CdslBilling VALUES ('12034500', '2026-11-30');
INSERT INTO Trans_ExcessMarginRefund (Refund_CustomerID, Refund_CompanyID, Refund_SegmentID, Refund_Date, Refund_Amount, Refund_Status)
  VALUES ('CL0001', 'COM001', 2, '2026-12-10', 15000, 'Pending'), ('CL0002', 'COM001', 2, '2026-12-10', 8000, 'Pending'),
  ('CL0003', 'COM001', 2, '2026-12-10', 5000, 'Completed'), ('CL0004', 'COM001', 2, '2026-12-10', 3000, 'Pending');
INSERT INTO Master_ISIN VALUES ('INE002A01018', 'RELIANCE INDUSTRIES LTD'), ('INE009A01021', 'INFOSYS LTD');
INSERT INTO Trans_DPSlips (Slip_DPID, Slip_Type, Slip_Number, Slip_Segment, Slip_ClientID, Slip_ISIN, Slip_Quantity, Slip_Amount, Slip_CounterID, Slip_FromSettlement, Slip_FromMarketType, Slip_ToSettlement, Slip_MarketType, Slip_ExecutionDate, Slip_TransactionType, Slip_TransactionDate)
  VALUES ('12034500', 'Offline', 'S1001', '3', 'CL0001', 'INE002A01018', 100, 250000, '1203450000000012', '2026240', 'N', '2026241', 'N', '2026-12-10', 'Delivery Out', '2026-12-09'),
  ('12034500', 'Offline', 'S1001', '3', 'CL0001', 'INE009A01021', 40, 60000, '1203450000000012', '2026240', 'N', '2026241', 'N', '2026-12-10', 'Delivery Out', '2026-12-09'),
  ('12034500', 'Offline', 'S1002', '3', 'CL0002', 'INE009A01021', 15, 22500, '1203450000000034', '2026240', 'N', '2026241', 'N', '2026-12-11', 'Delivery Out', '2026-12-10');
INSERT INTO Trans_ExchangeTrades (Trade_CompanyID, Trade_SegmentID, Trade_CustomerID, Trade_Date, Trade_Number, Trade_Symbol, Trade_BuySell, Trade_Quantity, Trade_Price)
  VALUES ('COM001', 2, 'CL0001', '2026-12-10', 'T1001', 'NIFTY26DECFUT', 'B', 75, 24500), ('COM001', 2, 'CL0001', '2026-12-10', 'T1002', 'NIFTY26DECFUT', 'S', 75, 24620),
  ('COM001', 2, 'CL0002', '2026-12-10', 'T1003', 'BANKNIFTY26DECFUT', 'B', 30, 52100), ('COM001', 2, 'CL0003', '2026-12-11', 'T1004', 'NIFTY26DECFUT', 'B', 150, 24710),
  ('COM001', 4, 'CL0002', '2026-12-10', 'T2001', 'GOLDM', 'B', 10, 61200), ('COM001', 6, 'CL0003', '2026-12-10', 'T3001', 'CRUDEOIL', 'S', 2, 6150);
INSERT INTO Config_ScripMain (ScripMain_GroupID, ScripMain_CID, ScripMain_CompanyID, ScripMain_SegmentID, ScripMain_Mode, ScripMain_PositionType, ScripMain_DateFrom, ScripMain_Decimal, ScripMain_RoundPattern, ScripMain_PriceBasis, ScripMain_GenerateMTM, ScripMain_PostCharges, ScripMain_CreateUser, ScripMain_CreateDateTime)
  VALUES (NULL, 'CL0001', 'COM001', 2, '2', '2', '2026-04-01', 2, '2', '2', '2', '1', 1, '2026-04-01');
INSERT INTO Config_ScripDetail (ScripDetail_MainID, ScripDetail_AssetID, ScripDetail_SlabCode, ScripDetail_Rate) VALUES (1, 0, '0', 0.05), (1, 1, 'SL01', 0.03);
