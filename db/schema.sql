-- RxAutoTransmit database: the tables, views, functions and procedures that the program's SQL names,
-- with the Rx_Master and ss_master reference rows it looks up. Plain T-SQL, batches split by GO.
-- Dates are datetime; flags the program compares with '1' or '0' are int.

create table rx_user (RecordId int identity(1,1) primary key, UserID varchar(50), LastName varchar(50), FirstName varchar(50), Rph_Initials varchar(10), usertype int, status int, lastlogin datetime)
GO
create table Rx_RphSchedule (RecordID int identity(1,1) primary key, Days varchar(20), RphID int)
GO
create table Rx_DailyActivityLog (RecordID int identity(1,1) primary key, LogType varchar(100), Description varchar(1000))
GO
create table Rx_Master (RecordID int identity(1,1) primary key, Type varchar(100), Code varchar(50), TransmitCode varchar(50), Description varchar(500))
GO
create table rx_pharmacy (RecordID int identity(1,1) primary key, IsLockAdvrx int, Name varchar(100), NPI varchar(15), Address varchar(200), City varchar(50), State int, Zip varchar(10), EzMarFacilityID varchar(50), Phone varchar(20), Fax varchar(20), NCPDP varchar(10), Status int, IsWebTransmission int, RelayHealthUrl varchar(500))
GO
-- DaysForTransmit (T days) and AutoTransInactiveNDC are the auto-transmit settings that
-- rxp_GetAutoTransmissionData hands on with each queued Rx.
create table RX_Miscellaneous (RecordID int identity(1,1) primary key, IsAutoFaxRefReq int, IsAutoSureScriptRefReq int, AutoRefill int, AutoTransmit int, AutoRefillUserID int, RSIFilePath varchar(500), RSISetting varchar(1000), FaxSetting int, ActiveTransmission varchar(50), RelayHealthConfigURL varchar(500), RelayHealthConfigSetting varchar(1000), DaysForTransmit int, AutoTransInactiveNDC int)
GO
create table rx_patient (RecordID int identity(1,1) primary key, FirstName varchar(50), LastName varchar(50), DOB datetime, Gender int, Suspended int)
GO
create table rx_prescriber (RecordID int identity(1,1) primary key, FirstName varchar(50), LastName varchar(50), NPI varchar(15), Status int, Active_Presciber int)
GO
create table Rx_Drug (RecordID int identity(1,1) primary key, Drug_Name varchar(200), FormulaName varchar(200), NDC_ProductID varchar(11), Drug_AWP money, Acquisition_Cost money, Active_Drug int, Generic_Drug int, Pkg_Size decimal(10,2), Control_Class varchar(10), AWPUpdatedDate datetime, Qty_In_Hand decimal(10,2), GCN_SEQNO varchar(20), AutoTransmit int)
GO
create table rx_insurance (RecordID int identity(1,1) primary key, Plan_Name varchar(100), Plan_BIN varchar(6), Plan_PCN varchar(10), OverrideCopayToRetailPrice int)
GO
create table rx_insuranceplan (RecordID int identity(1,1) primary key, Plan_ID int, PatientID int, CardholderID varchar(20), GroupID varchar(15), PersonCode varchar(3), Relationship varchar(1), Status int, PrimaryPlan varchar(20))
GO
-- RxID is the Rx number sent on the claim; Price the usual and customary charge.
create table rx_process (RecordID int identity(1,1) primary key, RxID int, PatientID int, DrugID int, InsurancePlanID int, PrescriberID int, Qty decimal(10,3), RefillNo int, Refills int, DAW varchar(1), Written_Date datetime, Dispensing_Fee money, Price money, Fill_Date datetime, Due_Date datetime, [Days] int, DiscardAfterDate datetime, Status int, RxStatus int, IsTransferOut int, AIAction int, AIActionDate datetime, AlbenorUpload int, IsVerified int, IsAutomation int)
GO
create table rx_inventoryupdate (RecordID int identity(1,1) primary key, [Type] varchar(20), DrugID int, PurchaseDate datetime)
GO
create table ttransactions (RecordID int identity(1,1) primary key, TransID int, RefID varchar(50), [Desc] varchar(1000), CreatedDate datetime, CreatedBy varchar(50), RPHID varchar(50))
GO
create table Rx_AITransactionHistory (RecordID int identity(1,1) primary key, MsgID varchar(50), RxID varchar(50), ActionName varchar(100), Remark varchar(1000), AIRequest varchar(1000), AIResponse varchar(1000), CreatedDate datetime, CreatedBy varchar(50))
GO
-- The auto-transmit queue: Status 1 pending, 2 failed, 4 transmitted, 5 error.
create table Rx_AutoTransmitQueue (RecordID int identity(1,1) primary key, RxID int, Status int, Remarks varchar(1000))
GO
-- The transmission queue: Status 1 queued, 2 paid, 4 rejected.
create table Rx_Transmission (RecordID int identity(1,1) primary key, RxID int, PatientName varchar(100), DrugName varchar(200), Status int, ClaimTransID varchar(50), CreatedBy varchar(50))
GO
create table Rx_ClaimTransmission (RecordID int identity(1,1) primary key, TransactionCode varchar(2), PatientID int, InsurancePlanID int, RxID int, RxCount int, ReversedRxID int, ClaimRequest varchar(max), OriginalRequest varchar(max), ClaimResponse varchar(max), PatientName varchar(100), CreatedBy varchar(50), IsClaimAccepted int, IsPartialFill int, IsReversed int)
GO
create view Rx_acceptedClaimTransmission as select RecordID, RxID, IsReversed from Rx_ClaimTransmission where IsClaimAccepted = 1
GO
create table Rx_VerificationQueue (RecordID int identity(1,1) primary key, RxID int, IsVerified int)
GO
create table Rx_PrintQueue (RecordID int identity(1,1) primary key, RxID int, UserID varchar(50))
GO
-- DUR codes stored for an Rx (ReasonForServiceCode is an Rx_Master RecordID); sent on its next claim.
create table Rx_DUR (RecordID int identity(1,1) primary key, RxID int, ReasonForServiceCode int, ProfessionalServiceCode varchar(2), ResultOfServiceCode varchar(2))
GO
create table rx_cob (RecordID int identity(1,1) primary key, RxID int, InsurancePlanId int, ClaimTransmitID int, InternalControlNo varchar(30), IsReversed int, IsRejected int, OP_Coverage_Type int, OP_Id_Qualifier varchar(3), OP_Id varchar(20), Status int, IsClaimAcceptedUpdated int, IsCob int, CreatedBy varchar(50), AuthorizationNo varchar(20), Fees money, Cost money, Copay money, ApprovedByInsAmt money, ReimbBasis varchar(2))
GO
create table rx_cobdetail (RecordID int identity(1,1) primary key, CobID int, RxID int, AmtPaidQualifier varchar(10), OPAmountPaid money, OPResponsibilityAmtQuali varchar(10), OPResponsibilityAmt money, BenifitStageQualifier varchar(10), BenifitStageAmt money, OPRejectCode varchar(3), Status int)
GO
create table ss_master (RecordID int identity(1,1) primary key, Type varchar(50), Code varchar(10))
GO
create view rxv_process as select p.RecordID, p.RxID RxPrintID, p.PatientID, (pt.LastName + ', ' + pt.FirstName) PName, p.InsurancePlanID, p.DrugID, p.PrescriberID from rx_process p left join rx_patient pt on pt.RecordID = p.PatientID
GO
create view Rxv_Process_New as select p.RecordID RxID, p.DrugID, d.Drug_Name from rx_process p left join Rx_Drug d on d.RecordID = p.DrugID
GO
create function dbo.FormatPhoneNumber(@Phone varchar(20)) returns varchar(20) as begin return ('(' + substring(@Phone, 1, 3) + ') ' + substring(@Phone, 4, 3) + '-' + substring(@Phone, 7, 4)) end
GO
create function dbo.formatndc(@NDC varchar(20)) returns varchar(20) as begin return (substring(@NDC, 1, 5) + '-' + substring(@NDC, 6, 4) + '-' + substring(@NDC, 10, 2)) end
GO
create function dbo.fn_GetRetailPriceForKare(@RxID int) returns money as begin return (select top 1 isnull(Price, 0) from rx_process where RecordID = @RxID) end
GO
create procedure rxp_GetAutoTransmissionData @ID int as begin
select p.RecordID, q.RecordID AutoID, 'Rx_AutoTransmitQueue' tablename, p.DiscardAfterDate Refill_Exp_Date, isnull(d.AutoTransmit, 1) DrugAutoTransmit, d.NDC_ProductID Ndc_ProductID, isnull(p.Status, 1) Status, m.DaysForTransmit, isnull(m.AutoTransInactiveNDC, 0) AutoTransInactiveNDC, isnull(d.Active_Drug, 0) Active_Drug, p.RxStatus rxstatus
from Rx_AutoTransmitQueue q join rx_process p on p.RecordID = q.RxID left join Rx_Drug d on d.RecordID = p.DrugID left join RX_Miscellaneous m on 1 = 1
where q.Status = @ID order by q.RecordID
end
GO
create procedure Rx_RemoveFromTransmitQ @RxId int as begin
delete from Rx_Transmission where RxID = @RxId
end
GO
create procedure Rxp_SendRxToVerificationQ @RxID int as begin
delete from Rx_VerificationQueue where RxID = @RxID
insert into Rx_VerificationQueue (RxID, IsVerified) values (@RxID, 1)
end
GO
create procedure Rxp_NonCashRxToPQ @RxID int, @UserID varchar(50) as begin
insert into Rx_PrintQueue (RxID, UserID) values (@RxID, @UserID)
end
GO
create procedure RXP_InsertDurResponseAutoTrans @RxID int, @DurReasonForServiceCode int as begin
delete from Rx_DUR where RxID = @RxID and ReasonForServiceCode = @DurReasonForServiceCode
insert into Rx_DUR (RxID, ReasonForServiceCode, ProfessionalServiceCode, ResultOfServiceCode) values (@RxID, @DurReasonForServiceCode, 'M0', '1G')
end
GO
-- The claim's data for one Rx: patient, plan and insurance, prescriber, drug and prices.
create procedure rxp_GetClaimData @RxID int as begin
select p.RecordID, p.RxID, p.Qty, p.RefillNo, p.Refills, p.[Days], p.DAW, p.Written_Date, p.Dispensing_Fee, p.Price, d.NDC_ProductID, d.Drug_AWP,
pt.FirstName PatFirstName, pt.LastName PatLastName, pt.DOB, pt.Gender, pt.RecordID PatientID,
ip.CardholderID, ip.GroupID, ip.PersonCode, ip.Relationship, ip.Status PlanStatus, i.Plan_BIN, i.Plan_PCN, pr.NPI PrescriberNPI
from rx_process p left join Rx_Drug d on d.RecordID = p.DrugID left join rx_patient pt on pt.RecordID = p.PatientID
left join rx_insuranceplan ip on ip.RecordID = p.InsurancePlanID left join rx_insurance i on i.RecordID = ip.Plan_ID
left join rx_prescriber pr on pr.RecordID = p.PrescriberID where p.RecordID = @RxID
end
GO
create procedure rxp_GetClaimDur @RxID int as begin
select m.TransmitCode ReasonForServiceCode, u.ProfessionalServiceCode, u.ResultOfServiceCode from Rx_DUR u join Rx_Master m on m.RecordID = u.ReasonForServiceCode where u.RxID = @RxID order by u.RecordID
end
GO
insert into Rx_Master (Type, Code, TransmitCode, Description) values
('Amount_Format', '0', '{', ''), ('Amount_Format', '1', 'A', ''), ('Amount_Format', '2', 'B', ''), ('Amount_Format', '3', 'C', ''), ('Amount_Format', '4', 'D', ''),
('Amount_Format', '5', 'E', ''), ('Amount_Format', '6', 'F', ''), ('Amount_Format', '7', 'G', ''), ('Amount_Format', '8', 'H', ''), ('Amount_Format', '9', 'I', ''),
('Amount_Format_Negative', '0', '}', ''), ('Amount_Format_Negative', '1', 'J', ''), ('Amount_Format_Negative', '2', 'K', ''), ('Amount_Format_Negative', '3', 'L', ''), ('Amount_Format_Negative', '4', 'M', ''),
('Amount_Format_Negative', '5', 'N', ''), ('Amount_Format_Negative', '6', 'O', ''), ('Amount_Format_Negative', '7', 'P', ''), ('Amount_Format_Negative', '8', 'Q', ''), ('Amount_Format_Negative', '9', 'R', ''),
('OP_Coverage_Type', '01', '01', 'Primary'), ('OP_Coverage_Type', '02', '02', 'Secondary'), ('OP_Coverage_Type', '03', '03', 'Tertiary'), ('OP_Coverage_Type', '04', '04', 'Quaternary'), ('OP_Coverage_Type', '05', '05', 'Quinary'),
('OP_Coverage_Type', '06', '06', 'Senary'), ('OP_Coverage_Type', '07', '07', 'Septenary'), ('OP_Coverage_Type', '08', '08', 'Octonary'), ('OP_Coverage_Type', '09', '09', 'Nonary'),
('OP_Amt_Paid_Qualifier', '07', '07', 'Drug Benefit'),
('OP_Patient_Res_Amt_Qualifier', '01', '01', 'AMOUNTAPPLIEDTOPERIODICDEDUCTIBLE'), ('OP_Patient_Res_Amt_Qualifier', '02', '02', 'AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDDRUG'),
('OP_Patient_Res_Amt_Qualifier', '03', '03', 'AMOUNTATTRIBUTEDTOSALESTAX'), ('OP_Patient_Res_Amt_Qualifier', '04', '04', 'AMOUNTEXCEEDINGPERIODICBENEFITMAXIMUM'),
('OP_Patient_Res_Amt_Qualifier', '05', '05', 'AMOUNTOFCOPAY'), ('OP_Patient_Res_Amt_Qualifier', '06', '06', 'PATIENTPAYAMOUNT'), ('OP_Patient_Res_Amt_Qualifier', '07', '07', 'AMOUNTOFCOINSURANCE'),
('OP_Patient_Res_Amt_Qualifier', '08', '08', 'AMOUNTATTRIBUTEDTOPRODUCTSELECTIONNONPREFERREDFORMULARYSELECTION'), ('OP_Patient_Res_Amt_Qualifier', '09', '09', 'HEALTHPLANFUNDEDASSISTANCEAMOUNT'),
('OP_Patient_Res_Amt_Qualifier', '10', '10', 'AMOUNTATTRIBUTEDTOPROVIDERNETWORKSELECTION'), ('OP_Patient_Res_Amt_Qualifier', '11', '11', 'AMOUNTATTRIBUTEDTOPRODUCTSELECTIONBRANDNONPREFERREDFORMULARYSELECTION'),
('OP_Patient_Res_Amt_Qualifier', '12', '12', 'AMOUNTATTRIBUTEDTOCOVERAGEGAP'), ('OP_Patient_Res_Amt_Qualifier', '13', '13', 'AMOUNTATTRIBUTEDTOPROCESSORFEE'),
('Benifit_Stage_Qualifier', '01', '01', 'Deductible'), ('Benifit_Stage_Qualifier', '02', '02', 'Initial Benefit'), ('Benifit_Stage_Qualifier', '03', '03', 'Coverage Gap'), ('Benifit_Stage_Qualifier', '04', '04', 'Catastrophic Coverage'),
('Reason_For_Service_Code', 'DD', 'DD', 'Drug-Drug Interaction'), ('Reason_For_Service_Code', 'TD', 'TD', 'Therapeutic Duplication'), ('Reason_For_Service_Code', 'ER', 'ER', 'Overuse'),
('Reason_For_Service_Code', 'HD', 'HD', 'High Dose'), ('Reason_For_Service_Code', 'LD', 'LD', 'Low Dose'), ('Reason_For_Service_Code', 'DA', 'DA', 'Drug-Allergy'), ('Reason_For_Service_Code', 'ID', 'ID', 'Ingredient Duplication'),
('Reject_Code', '07', '07', 'M/I Cardholder ID'), ('Reject_Code', '21', '21', 'M/I Product/Service ID'), ('Reject_Code', '25', '25', 'M/I Prescriber ID'), ('Reject_Code', '65', '65', 'Patient Is Not Covered'), ('Reject_Code', '88', '88', 'DUR Reject Error'),
('State', 'NY', 'NY', 'New York'), ('State', 'NJ', 'NJ', 'New Jersey')
GO
insert into ss_master (Type, Code) values ('ServiceLevel', '1'), ('ServiceLevel', '2'), ('ServiceLevel', '4'), ('ServiceLevel', '8'), ('ServiceLevel', '16'), ('ServiceLevel', '32'), ('ServiceLevel', '64'), ('ServiceLevel', '128')
GO
