-- The database that the reports read, in Jet's types. Tables hold the columns that the reports'
-- queries and the views below name. Dates are stored as yyyy-MM-dd text, Bit as 1/0.

-- Common masters: customer groups, their members, sales channels and branches.
CREATE TABLE UCGrouMast (GrouID Long, GrouCode Text(255), GrouName Text(255), HeadMembID Long);
CREATE TABLE UCGrouDeta (MembID Long, GrouID Long, MembInde Long, ShorName Text(255), FullName Text(255),
  Salutation Text(255), LastName Text(255), Gender Text(255), BirtDate DateTime, OffiAddrID Long, ResiAddrID Long,
  Addr1 Text(255), Addr2 Text(255), Addr3 Text(255), Addr4 Text(255), City Text(255), PinCode Text(255), SubAreaID Long,
  PersEmai Text(255), BusiEmai Text(255), DefaLandLine Text(255), DefaMobi Text(255));
CREATE TABLE UCAddrTeleMapp (AddrID Long, TeleID Long);
CREATE TABLE UCTeleMast (TeleID Long, TeleNo Text(255), TeleType Text(255), Extension Text(255), IsDefault Bit);
CREATE TABLE UCBranMast (BranID Long, BranName Text(255));
CREATE TABLE UCSaleChanMast (SaleChanID Long, BranID Long, ChanShorName Text(255));

-- System lists: combo boxes (codes and their texts), product groups, cash-flow rules.
CREATE TABLE SXCombMast (CombID Long, CombDesc Text(255));
CREATE TABLE SXCombDeta (CombID Long, ListFielText Text(255), BounColuText Text(255), Sequence Long);
CREATE TABLE SXProdGrouMast (ProdGrouID Long, ProdGrouName Text(255));
CREATE TABLE SXProdCashFlowMast (CashFlowRuleId Long, CashFlowRuleName Text(255), ProdId Long);

-- Insurers, agents, products and their features, riders, funds and charges.
CREATE TABLE UXInsuMast (InsuID Long, InsuName Text(255), InsuShorName Text(255));
CREATE TABLE UXInsuBranMast (BranName Text(255), BranFullName Text(255), Address1 Text(255), Address2 Text(255),
  Address3 Text(255), Address4 Text(255), City Text(255), TeleNums Text(255), EmailID Text(255));
CREATE TABLE UXAgenMast (AgenID Long, AgenShorName Text(255));
CREATE TABLE UXProdMast (ProdID Long, InsuID Long, ProdName Text(255), ProdCode Text(255), ProdShorName Text(255),
  ProdGrouName Text(255), ProdTypeCode Text(255), JoinLifeAvai Bit, UnitLink Bit, TermPTSame Bit, InForce Bit,
  StarDate DateTime, EffeDate DateTime, PlanDesc Text(255), MiniSum Double, MaxiSum Double, MiniTerm Long, MaxiTerm Long,
  MiniAge Long, MaxiAge Long, PremCeasAge Long, MiniMatuAge Long, MaxiMatuAge Long, MiniPPT Long, MaxiPPT Long,
  ModeAllo Text(255), ALB Bit);
CREATE TABLE UXProdFeat (ProdID Long, Surrender Text(255), PartWith Text(255), Loan Text(255), MatuBene Text(255),
  BonusGA Text(255), DeatBene Text(255), TaxBene Text(255), LapsRule Text(255), GracPeri Text(255), Exclusion Text(255),
  Others Text(255), AnnuOpti Text(255), SurviBene Text(255), LoyaAddi Text(255), CoveContOpti Text(255),
  IncrDecrPrem Text(255), IncrDecrSum Text(255), FreeLookPeri Text(255), WaitPeri Text(255), SurvPeri Text(255),
  AnnuReneDisc Text(255), PreExisCove Text(255), VestAge Long, MediRequ Text(255));
CREATE TABLE UXProdFeatHealth (ProdID Long, Coverage Text(255), FamiCove Text(255), PlanType Text(255), CIC Text(255),
  HospCove Text(255), HospCoveCond Text(255), ICUBene Text(255), CoveCont Text(255), TPDCove Text(255),
  SurgBene Text(255), PrePostHospCove Text(255), CoPay Text(255), HealthCheckup Text(255), OtheBene Text(255),
  CompSpecFeat Text(255));
CREATE TABLE UXProdFeatULIP (ProdID Long, GuarChar Text(255), SurrChar Text(255), MiscChar Text(255),
  CommOfFund Text(255), OpenMarkOpti Text(255), AddiAlloOfUnit Text(255), TopUp Text(255), Swtiches Text(255));
CREATE TABLE UXProdBrocMast (ProdID Long, BrocName Text(255));
CREATE TABLE UXProdGrouNameMapp (ProdID Long, ProdGrouID Long);
CREATE TABLE UXProdPremLimi (ProdID Long, Mode Text(255), MiniPrem Double, MaxiPrem Double);
CREATE TABLE UXProdAddiInfo (AddiInfoID Long, ProdID Long, ColuName Text(255), DataType Text(255), MaxValu Text(255));
CREATE TABLE UXRideMast (RideID Long, RideShorName Text(255), RideName Text(255));
CREATE TABLE UXProdRideMapp (ProdID Long, RideID Long);
CREATE TABLE UXFundMast (FundID Long, InsuID Long, FundName Text(255), FundShorName Text(255), VMProFundId Long);
CREATE TABLE UXProdFundMapp (ProdID Long, FundID Long);
CREATE TABLE UXFundManaChar (FundID Long, ProdID Long, CharStarDate DateTime, CharEndDate DateTime, DebtMaxExpo Double,
  DebtMinExpo Double, EquiMaxExpo Double, EquiMinExpo Double, MoneMarkMaxExpo Double, MoneMarkMinExpo Double,
  Charges Double, Unit Text(255));
CREATE TABLE UXPremAllocChar (ProdID Long, CharStarDate DateTime, CharEndDate DateTime, PremFrom Double, PremTo Double,
  TermFrom Long, TermTo Long, PPTFrom Long, PPTTo Long, PoliYearFrom Long, PoliYearTo Long, Mode Text(255),
  PaymMode Text(255), AlloChar Double, Unit Text(255));
CREATE TABLE UXPoliAdmiChar (ProdID Long, CharStarDate DateTime, CharEndDate DateTime, Mode Text(255), PaymMode Text(255),
  TermFrom Long, TermTo Long, PPTFrom Long, PPTTo Long, SumFrom Double, SumTo Double, PremFrom Double, PremTo Double,
  InitCharFromMont Long, InitCharToMont Long, InitChar Double, InitCharUnit Text(255), IncrMode Text(255),
  IncrRate Double, IncrUnit Text(255), NotExceTo Double);
CREATE TABLE UXMortChar (ProdID Long, CharStarDate DateTime, CharEndDate DateTime, Age Long, PaymMode Text(255),
  MaleChar Double, FemaChar Double, SumAtRisk Double, Unit Text(255), Remark Text(255));
CREATE TABLE UXProdCashFlowMast (CashFlowRuleId Long, CashFlowKey Long, CashFlowDesc Text(255), CashFlowType Text(255),
  CashFlowFreq Long, FromTerm Long, ToTerm Long, AmouReceFromYear Long, AmouReceFromYearOf Long, Intervals Long,
  AmouReceUptoYear Long, AmouReceUptoYearOf Long, AmtExpePer Double, AmtExpePerof Long, IsComp Bit, ProdID Long,
  Source Text(255));
CREATE TABLE UXProdCashFlowUser (CashFlowRuleId Long, CashFlowKey Long, CashFlowDesc Text(255), CashFlowType Text(255),
  CashFlowFreq Long, FromTerm Long, ToTerm Long, AmouReceFromYear Long, AmouReceFromYearOf Long, Intervals Long,
  AmouReceUptoYear Long, AmouReceUptoYearOf Long, AmtExpePer Double, AmtExpePerof Long, IsComp Bit, ProdID Long,
  Source Text(255));

-- Policies of this application, their schedules, riders, cash flows, deposits and unit-linked funds.
CREATE TABLE UXPolicy (PoliKey Long, PoliNumb Text(255), MembID Long, InsuID Long, ProdID Long, AgenID Long,
  SaleChanID Long, BranShorName Text(255), CommDate DateTime, CompDate DateTime, MatuDate DateTime,
  PremEndDate DateTime, FUPDate DateTime, Term Long, PremTerm Long, PremMont Long, PaymMode Text(255), SumAssu Double,
  BasiPrem Double, ExtrPrem Double, TaxOnPrem Double, InstPrem Double, TotalPremPaid Double, VestBonu Double,
  SurrValu Double, RiskCove Double, LoanAvai Double, TaxBene Text(255), PoliStatCode Long, OwnAgen Bit,
  Nominee Text(255), NomiType Text(255), NomiRelaCode Long);
CREATE TABLE UXPoliPremSche (PoliKey Long, DueDate DateTime, PaymMode Text(255), InstPrem Double);
CREATE TABLE UXPoliRideInfo (PoliKey Long, RideID Long, RideCommDate DateTime, RideSum Double, RidePrem Double,
  RideTerm Long, RidePremTerm Long, RideExpiDate DateTime);
CREATE TABLE UXPoliCashFlow (PoliKey Long, CashFlowDate DateTime, CashFlowAmou Double, CashFlowType Text(255),
  CashFlowDesc Text(255));
CREATE TABLE UXPoliAddiInfo (PoliAddiInfoID Long, PoliKey Long, RowID Long, ColuName Text(255), ColuValu Text(255));
CREATE TABLE UXPoliAnnuInfo (PoliKey Long, PurcPric Double, AnnuStarDate DateTime, MiniAnnuEndDate DateTime,
  AnnuMode Text(255), AnnuAmou Double, CommAmou Double, RemiDate DateTime, Remarks Text(255));
CREATE TABLE UXPremDepo (PoliKey Long, DueFrom DateTime, DateOfPaym DateTime, NumbOfPrem Long, Premium Double,
  LateFees Double, TotaAmou Double, ModeofPaym Long, CheqNumb Text(255), TranNumb Text(255));
CREATE TABLE UXUlipTran (TranID Long, PoliKey Long, TranDate DateTime, TranTypeId Long, Remarks Text(255));
CREATE TABLE UXUlipTranDeta (TranID Long, FundID Long, Units Double, CBUnits Double, NAV Double, Remarks Text(255));
CREATE TABLE UXNAVHist (FundID Long, NavDate DateTime, NAV Double);

-- The companion application's data: its policies (insurer 0), agencies, unit-linked funds,
-- transactions, statements and NAVs.
CREATE TABLE Policies (PolicyNo Long, MembId Long, InsuID Long, FamilyCode Text(255), PlanNo Long, PlanName Text(255),
  Branch Text(255), ComDate DateTime, Term Long, PremTerm Long, SumAssu Double, Premium Double, Payment Text(255),
  PremMonths Long, PremEndDate DateTime, FUPDate DateTime, Status Text(255), AgencyCd Text(255), UnitLink Bit,
  TotPremPaid Double, TopUp Double, Withdrawal Double);
CREATE TABLE Agmast (AgencyCd Text(255));
CREATE TABLE SLULIPFundMast (FundID Long, FundDesc Text(255));
CREATE TABLE ULUlipTran (TranID Long, PolicyNo Long, FundId Long, TranDate DateTime, TranTypeId Text(255), NAV Double,
  NumbOfUnits Double);
CREATE TABLE ULUlipStat (PolicyNo Long, FundId Long, StatDate DateTime, UnitClosBala Double);
CREATE TABLE ULNAVHist (FundID Long, NavDate DateTime, NAV Double);

-- Saved queries.
CREATE VIEW vwSXCombData AS
SELECT C.CombDesc, D.BounColuText AS CombID, D.ListFielText AS Description
FROM SXCombMast AS C INNER JOIN SXCombDeta AS D ON C.CombID = D.CombID;

CREATE VIEW vwRelations AS
SELECT D.BounColuText AS RelaId, D.ListFielText AS Relation
FROM SXCombMast AS C INNER JOIN SXCombDeta AS D ON C.CombID = D.CombID
WHERE C.CombDesc = 'Relations';

CREATE VIEW spGetFilteredInsurer AS
SELECT I.InsuID, I.InsuName, I.InsuShorName FROM UXInsuMast AS I;

CREATE VIEW vwInsuProdPopUp AS
SELECT P.ProdID, P.ProdShorName, I.InsuID, I.InsuShorName
FROM UXProdMast AS P INNER JOIN UXInsuMast AS I ON P.InsuID = I.InsuID;

CREATE VIEW vwBaseGroupAddressTelephone AS
SELECT G.GrouID, G.GrouCode, G.GrouName, H.ShorName, H.Addr1, H.Addr2, H.Addr3, H.Addr4, H.City, H.PinCode,
  H.PersEmai, H.BusiEmai, H.DefaLandLine, H.DefaMobi
FROM UCGrouMast AS G INNER JOIN UCGrouDeta AS H ON G.HeadMembID = H.MembID;

CREATE VIEW vwPolicyDetails AS
SELECT P.PoliKey, P.PoliNumb, P.MembID, P.InsuID, P.ProdID, P.AgenID, P.SaleChanID, P.BranShorName, P.CommDate,
  P.CompDate, P.MatuDate, P.PremEndDate, P.FUPDate, P.Term, P.PremTerm, P.PremMont, P.PaymMode, P.SumAssu, P.BasiPrem,
  P.ExtrPrem, P.TaxOnPrem, P.InstPrem, P.TotalPremPaid, P.VestBonu, P.SurrValu, P.RiskCove, P.LoanAvai, P.TaxBene,
  P.PoliStatCode, P.OwnAgen, P.Nominee, P.NomiType, P.NomiRelaCode,
  M.GrouID, M.MembInde, M.ShorName AS MembName, M.FullName AS MembFullName, M.Salutation AS MembSalutation,
  M.BirtDate AS MembBirtDate, M.Addr1 AS MembAddr1, M.Addr2 AS MembAddr2, M.Addr3 AS MembAddr3, M.Addr4 AS MembAddr4,
  M.City AS MembCity, M.PinCode AS MembPinCode, M.BusiEmai AS MembBusiEmai, M.DefaLandLine AS MembDefaLandLine,
  M.DefaMobi AS MembDefaMobi, G.GrouCode, G.GrouName,
  H.ShorName AS HeadName, H.FullName AS HeadFullName, H.Salutation AS HeadSalutation, H.LastName AS HeadLastName,
  H.Gender AS HeadGender, H.Addr1 AS HeadAddr1, H.Addr2 AS HeadAddr2, H.Addr3 AS HeadAddr3, H.Addr4 AS HeadAddr4,
  H.City AS HeadCity, H.PinCode AS HeadPinCode, H.SubAreaID AS HeadSubAreaID, H.PersEmai AS HeadPersEmai,
  H.BusiEmai AS HeadBusiEmai, H.DefaLandLine AS HeadDefaLandLine, H.DefaMobi AS HeadDefaMobi,
  I.InsuShorName, R.ProdShorName, R.ProdTypeCode, R.UnitLink
FROM ((((UXPolicy AS P INNER JOIN UCGrouDeta AS M ON P.MembID = M.MembID)
  INNER JOIN UCGrouMast AS G ON M.GrouID = G.GrouID)
  INNER JOIN UCGrouDeta AS H ON G.HeadMembID = H.MembID)
  INNER JOIN UXInsuMast AS I ON P.InsuID = I.InsuID)
  INNER JOIN UXProdMast AS R ON P.ProdID = R.ProdID;

CREATE VIEW vwPolicyDetailsComprehensive AS
SELECT V.*, S.Description AS StatusDesc, A.PurcPric, A.AnnuStarDate, A.MiniAnnuEndDate, A.AnnuMode, A.AnnuAmou,
  A.Remarks AS AnnuRemarks, A.CommAmou, A.RemiDate
FROM (vwPolicyDetails AS V LEFT JOIN UXPoliAnnuInfo AS A ON V.PoliKey = A.PoliKey)
  LEFT JOIN vwSXCombData AS S ON (S.CombID = V.PoliStatCode AND S.CombDesc = 'Policy Status');

CREATE VIEW vwLicPolicyDetails AS
SELECT P.PolicyNo AS PoliKey, P.PolicyNo AS PoliNumb, P.MembId, P.InsuID, I.InsuShorName, P.PlanNo AS ProdID,
  P.PlanName AS ProdShorName, P.Branch AS BranShorName, P.ComDate AS CommDate, P.Term, P.PremTerm, P.SumAssu,
  P.Premium, P.Payment AS PaymMode, P.PremMonths AS PremMont, P.PremEndDate, P.FUPDate, P.Status, P.AgencyCd,
  P.UnitLink, P.TotPremPaid AS TotalPremPaid,
  M.GrouID, M.MembInde, M.ShorName AS MembName, M.FullName AS MembFullName, M.Salutation AS MembSalutation,
  G.GrouCode, G.GrouName,
  H.ShorName AS HeadName, H.FullName AS HeadFullName, H.Salutation AS HeadSalutation, H.LastName AS HeadLastName,
  H.Gender AS HeadGender, H.Addr1 AS HeadAddr1, H.Addr2 AS HeadAddr2, H.Addr3 AS HeadAddr3, H.Addr4 AS HeadAddr4,
  H.City AS HeadCity, H.PinCode AS HeadPinCode, H.SubAreaID AS HeadSubAreaID, H.PersEmai AS HeadPersEmai,
  H.BusiEmai AS HeadBusiEmai, H.DefaLandLine AS HeadDefaLandLine, H.DefaMobi AS HeadDefaMobi
FROM (((Policies AS P INNER JOIN UCGrouDeta AS M ON P.MembId = M.MembID)
  INNER JOIN UCGrouMast AS G ON M.GrouID = G.GrouID)
  INNER JOIN UCGrouDeta AS H ON G.HeadMembID = H.MembID)
  INNER JOIN UXInsuMast AS I ON P.InsuID = I.InsuID;

CREATE VIEW vwNAVLatest AS
SELECT H.FundID, H.NavDate, H.NAV
FROM UXNAVHist AS H INNER JOIN (SELECT FundID, Max(NavDate) AS MaxNavDate FROM UXNAVHist GROUP BY FundID) AS L
  ON (H.FundID = L.FundID AND H.NavDate = L.MaxNavDate);

CREATE VIEW vwUlipTranDetails AS
SELECT T.TranID, T.PoliKey, T.TranDate, T.TranTypeId, D.FundID, F.FundShorName, D.Units, D.CBUnits, D.NAV
FROM (UXUlipTran AS T INNER JOIN UXUlipTranDeta AS D ON T.TranID = D.TranID)
  INNER JOIN UXFundMast AS F ON D.FundID = F.FundID;

CREATE VIEW vwLicUlipFundWiseUnits AS
SELECT S.PolicyNo AS PoliKey, S.FundId, F.FundDesc AS FundShorName, S.UnitClosBala AS Units, S.StatDate AS TranDate, N.NAV
FROM (ULUlipStat AS S INNER JOIN SLULIPFundMast AS F ON S.FundId = F.FundID)
  LEFT JOIN ULNAVHist AS N ON (N.FundID = S.FundId AND N.NavDate = S.StatDate);

CREATE VIEW vwLicUlipInvestment AS
SELECT P.PolicyNo AS PoliKey, P.TopUp, P.Withdrawal FROM Policies AS P;
