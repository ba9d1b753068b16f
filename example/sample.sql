-- Sample data of the example: two customer groups, three members, policies of this application
-- and of the companion one (insurer 0), products with features, riders, funds and charges, and
-- unit-linked transactions with their NAVs.
-- The tests start from these rows too (tests/ReportDatabase.cs).
INSERT INTO UCGrouMast VALUES (1, 'G001', 'Sharma Family', 11), (2, 'G002', 'Mehta Family', 21);
INSERT INTO UCGrouDeta (MembID, GrouID, MembInde, ShorName, FullName, Salutation, LastName, Gender, BirtDate,
  OffiAddrID, ResiAddrID, Addr1, City, PinCode, SubAreaID, PersEmai, BusiEmai, DefaLandLine, DefaMobi) VALUES
  (11, 1, 1, 'Ravi', 'Ravi Sharma', 'Mr', 'Sharma', 'M', '1970-05-10', 101, 102, '1 Hill Road', 'Pune', '411001', 7, 'ravi@home.in', 'ravi@work.in', '020-1111', '90000 11111'),
  (12, 1, 2, 'Asha', 'Asha Sharma', 'Mrs', 'Sharma', 'F', '1975-08-20', 103, 104, '1 Hill Road', 'Pune', '411001', 7, 'asha@home.in', 'asha@work.in', '020-1111', '90000 22222'),
  (21, 2, 1, 'Kiran', 'Kiran Mehta', 'Mr', 'Mehta', 'M', '1965-01-15', 201, 202, '9 Sea View', 'Mumbai', '400001', 3, 'kiran@home.in', 'kiran@work.in', '022-3333', '90000 33333');
INSERT INTO UCAddrTeleMapp VALUES (101, 1), (102, 2), (201, 3), (202, 4);
INSERT INTO UCTeleMast VALUES (1, '020-5550001', 'Office', '12', 1), (2, '020-1111', 'Home', '', 1),
  (3, '022-5550003', 'Office', '', 1), (4, '022-3333', 'Home', '', 1);
INSERT INTO UCBranMast VALUES (1, 'Pune Branch'), (2, 'Mumbai Branch');
INSERT INTO UCSaleChanMast VALUES (1, 1, 'Direct'), (2, 2, 'Broker');

INSERT INTO SXCombMast VALUES (1, 'Policy Status'), (2, 'Payment Modes'), (3, 'Premium Modes'), (4, 'Relations'),
  (5, 'Cashflow Periods'), (6, 'Cashflow Amount'), (7, 'Nominee Types');
INSERT INTO SXCombDeta VALUES (1, 'In Force', '1', 1), (1, 'Lapsed', '4', 2), (2, 'Cheque', '1', 1), (2, 'Cash', '2', 2),
  (3, 'Yearly', 'Y', 1), (3, 'Monthly', 'M', 2), (4, 'Wife', '1', 1), (4, 'Son', '2', 2),
  (5, 'from commencement', '1', 1), (5, 'On maturity', '2', 2), (6, '% of sum assured', '1', 1), (7, 'Spouse', 'S', 1);
INSERT INTO SXProdGrouMast VALUES (12, 'ULIP'), (3, 'Endowment');

INSERT INTO UXInsuMast VALUES (0, 'Life Insurance Corporation', 'LIC'), (1, 'Sun Life Insurance', 'SUN'), (2, 'Star Health', 'STAR');
INSERT INTO UXInsuBranMast VALUES ('Pune Main', 'Sun Life Pune Main Branch', '5 FC Road', 'Shivajinagar', '', '', 'Pune', '020-5551000', 'pune@sunlife.in');
INSERT INTO UXAgenMast VALUES (1, 'Agent Joshi'), (2, 'Agent Rao');
INSERT INTO Agmast VALUES ('AG7'), ('AG8');

INSERT INTO UXProdMast (ProdID, InsuID, ProdName, ProdCode, ProdShorName, ProdGrouName, ProdTypeCode, JoinLifeAvai,
  UnitLink, TermPTSame, InForce, StarDate, EffeDate, PlanDesc, MiniSum, MaxiSum, MiniTerm, MaxiTerm, MiniAge, MaxiAge,
  PremCeasAge, MiniMatuAge, MaxiMatuAge, MiniPPT, MaxiPPT, ModeAllo, ALB) VALUES
  (1, 1, 'Sun Growth Plan', 'SG01', 'GROWTH', 'ULIP', 'U', 0, 1, 1, 1, '2010-01-01', '2010-01-01', 'Unit linked growth plan', 100000, 5000000, 10, 30, 18, 60, 70, 28, 80, 5, 30, 'YHQM', 1),
  (2, 1, 'Sun Endowment', 'SE01', 'ENDOW', 'Endowment', 'E', 1, 0, 0, 1, '2005-01-01', '2005-01-01', 'With profits endowment', 50000, 2000000, 10, 25, 12, 55, 70, 30, 75, 10, 25, 'YH', 1);
INSERT INTO UXProdFeat (ProdID, Surrender, PartWith, Loan, MatuBene, BonusGA, DeatBene, TaxBene, LapsRule, GracPeri,
  AnnuOpti, SurviBene, FreeLookPeri, WaitPeri, VestAge, MediRequ) VALUES
  (1, 'After 5 years', 'From year 6', 'No', 'Fund value', 'None', 'Higher of SA and fund value', '80C', '2 years revival', '30 days', 'None', 'None', '15 days', 'None', 60, 'Above 1 crore'),
  (2, 'After 3 years', 'No', 'Yes', 'SA plus bonus', 'Reversionary', 'SA plus bonus', '80C', '5 years revival', '30 days', 'None', 'None', '15 days', 'None', 0, 'Above 50 lakh');
INSERT INTO UXProdFeatULIP VALUES (1, 'None', '2% in year 1', 'Switch fee 100', 'None', 'Yes', 'Loyalty units', 'Allowed', '4 free a year');
INSERT INTO UXProdBrocMast VALUES (1, 'growth.pdf');
INSERT INTO UXProdGrouNameMapp VALUES (1, 12), (2, 3);
INSERT INTO UXProdPremLimi VALUES (1, 'Y', 12000, 500000), (1, 'M', 1000, 40000), (2, 'Y', 5000, 100000);
INSERT INTO UXProdAddiInfo VALUES (1, 1, 'Fund options', 'Text', '4'), (2, 2, 'Bonus rate', 'Number', '45');
INSERT INTO UXRideMast VALUES (1, 'ADB', 'Accidental Death Benefit'), (2, 'CI', 'Critical Illness');
INSERT INTO UXProdRideMapp VALUES (1, 1), (2, 1), (2, 2);
INSERT INTO UXFundMast VALUES (1, 1, 'Sun Equity Fund', 'EQUITY', 0), (2, 1, 'Sun Debt Fund', 'DEBT', 0),
  (3, 9, 'LIC Growth Fund', 'LIC GROWTH', 501);
INSERT INTO UXProdFundMapp VALUES (1, 1), (1, 2);
INSERT INTO UXFundManaChar (FundID, ProdID, CharStarDate, CharEndDate, DebtMaxExpo, DebtMinExpo, EquiMaxExpo,
  EquiMinExpo, Charges, Unit) VALUES
  (1, 1, '2010-01-01', '2099-12-31', 20, 0, 100, 80, 1.35, '%'), (2, 1, '2010-01-01', '2099-12-31', 100, 80, 0, 0, 1.0, '%');
INSERT INTO UXPremAllocChar VALUES (1, '2010-01-01', '2099-12-31', 0, 100000, 10, 30, 5, 30, 1, 1, 'Y', 'Y', 5, '%'),
  (1, '2010-01-01', '2099-12-31', 0, 100000, 10, 30, 5, 30, 2, 30, 'Y', 'Y', 2, '%'),
  (2, '2005-01-01', '2099-12-31', 0, 100000, 10, 25, 10, 25, 1, 25, 'Y', 'Y', 0, '%');
INSERT INTO UXPoliAdmiChar (ProdID, CharStarDate, CharEndDate, Mode, PaymMode, TermFrom, TermTo, SumFrom, SumTo,
  InitChar, InitCharUnit) VALUES (1, '2010-01-01', '2099-12-31', 'M', 'Y', 10, 30, 0, 5000000, 60, 'Rs');
INSERT INTO UXMortChar VALUES (1, '2010-01-01', '2099-12-31', 30, 'Y', 1.2, 1.0, 1000, 'per 1000', 'A'),
  (1, '2010-01-01', '2099-12-31', 40, 'Y', 2.4, 2.0, 1000, 'per 1000', 'A');
INSERT INTO SXProdCashFlowMast VALUES (1, 'Survival benefit', 2), (2, 'Maturity benefit', 2), (3, 'Loyalty benefit', 2);
INSERT INTO UXProdCashFlowMast VALUES (1, 1, 'Survival payout', 'G', 1, 10, 25, 5, 1, 5, 20, 2, 10, 1, 0, 2, 'Default'),
  (2, 2, 'Maturity payout', 'N', 0, 10, 25, 0, 2, 1, 0, 2, 100, 1, 1, 2, 'Default'),
  (3, 4, 'Loyalty payout', 'N', 1, 10, 25, 10, 1, 5, 0, 2, 5, 1, 0, 2, 'Default');
INSERT INTO UXProdCashFlowUser VALUES (1, 3, 'Survival payout (revised)', 'G', 1, 10, 25, 4, 1, 4, 20, 2, 12, 1, 0, 2, 'User');

INSERT INTO UXPolicy VALUES
  (1, 'SUN-100', 11, 1, 1, 1, 1, 'Pune Main', '2020-06-15', '2020-06-20', '2035-06-15', '2035-06-15', '2026-06-15', 15, 15, 6, 'Y', 500000, 49000, 1000, 0, 50000, 300000, 0, 310000, 600000, 0, '80C', 1, 1, 'Asha Sharma', 'S', 1),
  (2, 'SUN-200', 12, 1, 2, 2, 2, 'Pune Main', '2018-01-10', '2018-01-15', '2038-01-10', '2038-01-10', '2027-01-10', 20, 20, 1, 'Y', 300000, 20000, 0, 0, 20000, 180000, 45000, 90000, 300000, 50000, '80C', 1, 0, 'Ravi Sharma', 'S', 1),
  (3, 'SUN-300', 21, 1, 2, 1, 1, 'Pune Main', '2016-03-01', '2016-03-05', '2036-03-01', '2036-03-01', '2024-03-01', 20, 20, 3, 'Y', 200000, 12000, 0, 0, 12000, 96000, 20000, 0, 200000, 0, '80C', 4, 0, '', '', 0);
INSERT INTO UXPoliPremSche VALUES (1, '2025-06-15', 'Y', 50000), (1, '2026-06-15', 'Y', 50000),
  (2, '2026-01-10', 'Y', 20000), (2, '2027-01-10', 'Y', 20000), (3, '2025-03-01', 'Y', 12000), (3, '2026-03-01', 'Y', 12000);
INSERT INTO UXPoliRideInfo VALUES (1, 1, '2020-06-15', 500000, 500, 15, 15, '2035-06-15'),
  (2, 2, '2018-01-10', 200000, 1500, 20, 20, '2038-01-10');
INSERT INTO UXPoliCashFlow VALUES (2, '2028-01-10', 30000, 'G', 'Survival benefit'), (2, '2038-01-10', 400000, 'N', 'Maturity with bonus'),
  (1, '2035-06-15', 900000, 'N', 'Projected fund value');
INSERT INTO UXPoliAddiInfo VALUES (1, 1, 1, 'Fund options', 'Equity and Debt');
INSERT INTO UXPoliAnnuInfo VALUES (2, 0, '2038-01-10', '2048-01-10', 'Y', 24000, 0, '2038-01-10', 'Deferred annuity option');
INSERT INTO UXPremDepo VALUES (1, '2025-06-15', '2025-06-10', 1, 50000, 0, 50000, 1, '004512', ''),
  (2, '2026-01-10', '2026-01-12', 1, 20000, 100, 20100, 2, '', 'R-88');
INSERT INTO UXUlipTran VALUES (1, 1, '2024-06-15', 1, 'Premium 2024'), (2, 1, '2025-06-15', 1, 'Premium 2025');
INSERT INTO UXUlipTranDeta VALUES (1, 1, 1000, 1000, 20, 'Equity'), (1, 2, 500, 500, 40, 'Debt'),
  (2, 1, 800, 1800, 25, 'Equity'), (2, 2, 250, 750, 42, 'Debt');
INSERT INTO UXNAVHist VALUES (1, '2024-06-15', 20), (1, '2025-06-15', 25), (1, '2026-01-02', 30),
  (2, '2024-06-15', 40), (2, '2026-01-02', 44), (3, '2025-07-01', 16), (3, '2026-01-02', 18);

INSERT INTO Policies VALUES
  (900100, 21, 0, 'F-21', 814, 'Jeevan Anand', 'Mumbai', '2012-04-01', 20, 20, 300000, 15000, 'Y', 4, '2032-04-01', '2026-04-01', 'I', 'AG7', 0, 210000, 0, 0),
  (900200, 11, 0, 'F-11', 852, 'Market Plus', 'Pune', '2019-07-01', 10, 10, 200000, 20000, 'Y', 7, '2029-07-01', '2025-07-01', 'I', 'AG8', 1, 140000, 5000, 1000);
INSERT INTO SLULIPFundMast VALUES (501, 'LIC Growth Fund');
INSERT INTO ULUlipTran VALUES (7001, 900200, 501, '2024-07-01', '6', 15, 1000), (7002, 900200, 501, '2025-07-01', '3', 16, 900);
INSERT INTO ULUlipStat VALUES (900200, 501, '2025-07-01', 1900);
INSERT INTO ULNAVHist VALUES (501, '2025-07-01', 16), (501, '2026-01-02', 18);
