-- Sample data for the start command: one pharmacist logged in today, a pharmacy that sends claims to
-- the claims switch stand-in over the web, and one queued Rx.
insert into rx_user (UserID, LastName, FirstName, Rph_Initials, usertype, status, lastlogin) values ('JSMITH', 'Smith', 'John', 'JS', 2, 1, getdate())
GO
insert into rx_pharmacy (IsLockAdvrx, Name, NPI, Address, City, State, Zip, EzMarFacilityID, Phone, Fax, NCPDP, Status, IsWebTransmission, RelayHealthUrl)
select 0, 'Main Street Pharmacy', '1234567893', '12 Main Street', 'Albany', RecordID, '12207', 'F1', '5185550100', '5185550101', '3312345', 1, 1, 'http://127.0.0.1:18080/claims' from Rx_Master where Type = 'State' and Code = 'NY'
GO
insert into RX_Miscellaneous (AutoTransmit, RSIFilePath, RSISetting, ActiveTransmission, DaysForTransmit, AutoTransInactiveNDC) values (1, 'RSI', 'DATAPATH=CLAIMS', 'RelayHealth', 3, 1)
GO
insert into rx_patient (FirstName, LastName, DOB, Gender, Suspended) values ('Mary', 'Jones', '1956-04-12', 2, 0)
GO
insert into rx_prescriber (FirstName, LastName, NPI, Status, Active_Presciber) values ('Alan', 'Grant', '1588667638', 1, 1)
GO
insert into Rx_Drug (Drug_Name, NDC_ProductID, Drug_AWP, Acquisition_Cost, Active_Drug, Generic_Drug, Pkg_Size, GCN_SEQNO, AutoTransmit) values ('ATORVASTATIN 20MG TAB', '00093005001', 2.5, 1.9, 1, 1, 90, '029967', 1)
GO
insert into rx_insurance (Plan_Name, Plan_BIN, Plan_PCN, OverrideCopayToRetailPrice) values ('Sample Health Plan', '610014', 'PCS', 0)
GO
insert into rx_insuranceplan (Plan_ID, PatientID, CardholderID, GroupID, PersonCode, Relationship, Status, PrimaryPlan) values (1, 1, 'ZX1234567', 'GRP01', '01', '1', 1, 'Primary Plan')
GO
insert into rx_process (RxID, PatientID, DrugID, InsurancePlanID, PrescriberID, Qty, RefillNo, Refills, DAW, Written_Date, Dispensing_Fee, Price, Fill_Date, Due_Date, [Days], DiscardAfterDate, Status, RxStatus, IsTransferOut)
values (1, 1, 1, 1, 1, 30, 0, 5, '0', getdate(), 1.5, 90, getdate(), getdate(), 30, dateadd(day, 365, getdate()), 1, 1, 0)
GO
insert into Rx_AutoTransmitQueue (RxID, Status) values (1, 1)
GO
