-- Stand-in script of the store's host tables: NOT part of the library.
-- On a real store the back office (and its optical add-on) already holds these tables and the
-- receivables module is installed into that database. Here nothing holds them, so this script
-- makes them, with only the tables and columns the library's SQL names, so the library can run
-- against the SQL Server stand-in. Run it before the library's install (DatabaseAdminRms, 2).
-- Plain T-SQL, one statement per batch (batches end at lines holding only GO).

-- Dropped first, so the script can be run again on the same database.
DROP TABLE IF EXISTS Customer
GO
DROP TABLE IF EXISTS GlobalCatalog
GO
DROP TABLE IF EXISTS Item
GO
DROP TABLE IF EXISTS Category
GO
DROP TABLE IF EXISTS Department
GO
DROP TABLE IF EXISTS Supplier
GO
DROP TABLE IF EXISTS ItemTax
GO
DROP TABLE IF EXISTS [Order]
GO
DROP TABLE IF EXISTS [Transaction]
GO
DROP TABLE IF EXISTS TransactionEntry
GO
DROP TABLE IF EXISTS OrderEntry
GO
DROP TABLE IF EXISTS Payment
GO
DROP TABLE IF EXISTS AccountReceivable
GO
DROP TABLE IF EXISTS AccountReceivableHistory
GO
DROP TABLE IF EXISTS CustomerAccountPayment
GO
DROP TABLE IF EXISTS RROPT_ContactDetail
GO
DROP TABLE IF EXISTS RROPT_ContactAddress
GO
DROP TABLE IF EXISTS RROPT_ContactEmail
GO
DROP TABLE IF EXISTS RROPT_Order
GO
DROP TABLE IF EXISTS RROPT_OrderJob
GO
DROP TABLE IF EXISTS RROPT_PatientInsurance
GO
DROP TABLE IF EXISTS RROPT_InsurancePlan
GO

-- Store customers. AutoID is the identity (read back with SCOPE_IDENTITY(), joined to
-- AR_AccountLink.LinkID on SQL Server); ID is a plain number the library writes (the account ID).
CREATE TABLE Customer (
    AutoID int IDENTITY(1,1) PRIMARY KEY,
    ID int NOT NULL DEFAULT 0,
    AccountNumber nvarchar(20) NULL,
    Title nvarchar(20) NULL,
    FirstName nvarchar(30) NULL,
    LastName nvarchar(50) NULL,
    Company nvarchar(50) NULL,
    Address nvarchar(50) NULL,
    Address2 nvarchar(50) NULL,
    City nvarchar(50) NULL,
    State nvarchar(20) NULL,
    Zip nvarchar(20) NULL,
    Country nvarchar(30) NULL,
    PhoneNumber nvarchar(30) NULL,
    EmailAddress nvarchar(255) NULL,
    StoreID int NOT NULL DEFAULT 0,
    SyncGuid uniqueidentifier NULL,
    GlobalCustomer bit NOT NULL DEFAULT 0,
    AccountOpened datetime NULL,
    CustomText1 nvarchar(30) NULL,
    CustomText2 nvarchar(30) NULL,
    CustomText3 nvarchar(30) NULL,
    CustomText4 nvarchar(30) NULL,
    CustomText5 nvarchar(30) NULL,
    LastUpdated datetime NULL,
    AccountBalance money NOT NULL DEFAULT 0,
    LastClosingBalance money NOT NULL DEFAULT 0,
    LastClosingDate datetime NULL
)
GO

-- Which store sees which synchronised record. No identity column: the library inserts here
-- between a Customer insert and its SCOPE_IDENTITY().
CREATE TABLE GlobalCatalog (
    TableName nvarchar(50) NOT NULL,
    StoreID int NOT NULL,
    SyncGuid uniqueidentifier NOT NULL,
    CreatedOn datetime NULL,
    IsActive bit NOT NULL DEFAULT 1
)
GO

CREATE TABLE Item (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    HQID int NOT NULL DEFAULT 0,
    ItemLookupCode nvarchar(25) NULL,
    Description nvarchar(30) NULL,
    ItemType int NOT NULL DEFAULT 0,
    Inactive bit NOT NULL DEFAULT 0,
    Quantity decimal(19,4) NOT NULL DEFAULT 0,
    Price money NOT NULL DEFAULT 0,
    BinLocation nvarchar(20) NULL,
    BuydownPrice money NULL,
    BuydownQuantity float NULL,
    CommissionAmount money NULL,
    CommissionMaximum money NULL,
    CommissionMode int NULL,
    CommissionPercentProfit float NULL,
    CommissionPercentSale float NULL,
    FoodStampable bit NULL,
    ItemNotDiscountable bit NULL,
    LastReceived datetime NULL,
    LastUpdated datetime NULL,
    Notes nvarchar(max) NULL,
    QuantityCommitted float NULL,
    SerialNumberCount int NULL,
    TareWeightPercent float NULL,
    DepartmentID int NULL,
    CategoryID int NULL,
    MessageID int NULL,
    PriceA money NULL,
    PriceB money NULL,
    PriceC money NULL,
    SalePrice money NULL,
    SaleStartDate datetime NULL,
    SaleEndDate datetime NULL,
    QuantityDiscountID int NULL,
    TaxID int NULL,
    Cost money NULL,
    ReorderPoint float NULL,
    RestockLevel float NULL,
    TareWeight float NULL,
    SupplierID int NULL,
    TagAlongItem int NULL,
    TagAlongQuantity float NULL,
    ParentItem int NULL,
    ParentQuantity float NULL,
    BarcodeFormat smallint NULL,
    PriceLowerBound money NULL,
    PriceUpperBound money NULL,
    PictureName nvarchar(50) NULL,
    LastSold datetime NULL,
    ExtendedDescription nvarchar(max) NULL,
    SubDescription1 nvarchar(30) NULL,
    SubDescription2 nvarchar(30) NULL,
    SubDescription3 nvarchar(30) NULL,
    UnitOfMeasure nvarchar(4) NULL,
    SubCategoryID int NULL,
    QuantityEntryNotAllowed bit NULL,
    PriceMustBeEntered bit NULL,
    BlockSalesReason nvarchar(30) NULL,
    BlockSalesAfterDate datetime NULL,
    Weight float NULL,
    Taxable bit NULL,
    BlockSalesBeforeDate datetime NULL,
    LastCost money NULL,
    ReplacementCost money NULL,
    WebItem bit NULL,
    BlockSalesType int NULL,
    BlockSalesScheduleID int NULL,
    SaleType int NULL,
    SaleScheduleID int NULL,
    Consignment bit NULL,
    LastCounted datetime NULL,
    DoNotOrder bit NULL,
    MSRP money NULL,
    DateCreated datetime NULL,
    Content nvarchar(max) NULL,
    UsuallyShip nvarchar(255) NULL,
    NumberFormat nvarchar(20) NULL,
    ItemCannotBeRet bit NULL,
    ItemCannotBeSold bit NULL,
    IsAutogenerated bit NULL,
    IsGlobalvoucher bit NULL,
    DeleteZeroBalanceEntry bit NULL,
    TenderID int NULL
)
GO

CREATE TABLE Category (
    ID int IDENTITY(1,1) PRIMARY KEY,
    HQID int NOT NULL DEFAULT 0,
    DepartmentID int NOT NULL DEFAULT 0,
    Name nvarchar(30) NULL,
    Code nvarchar(20) NULL
)
GO

CREATE TABLE Department (
    ID int IDENTITY(1,1) PRIMARY KEY,
    HQID int NOT NULL DEFAULT 0,
    Name nvarchar(30) NULL,
    Code nvarchar(20) NULL
)
GO

CREATE TABLE Supplier (
    ID int IDENTITY(1,1) PRIMARY KEY,
    HQID int NOT NULL DEFAULT 0,
    LastUpdated datetime NULL,
    Code nvarchar(20) NULL,
    SupplierName nvarchar(50) NULL,
    ContactName nvarchar(50) NULL,
    CurrencyID int NOT NULL DEFAULT 0,
    Address1 nvarchar(50) NULL,
    Address2 nvarchar(50) NULL,
    City nvarchar(50) NULL,
    State nvarchar(20) NULL,
    Zip nvarchar(20) NULL,
    Country nvarchar(30) NULL,
    PhoneNumber nvarchar(30) NULL,
    FaxNumber nvarchar(30) NULL,
    EmailAddress nvarchar(255) NULL
)
GO

CREATE TABLE ItemTax (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    Code nvarchar(20) NULL,
    Description nvarchar(50) NULL,
    HQID int NOT NULL DEFAULT 0
)
GO

CREATE TABLE [Order] (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ReceiptNumber nvarchar(50) NULL
)
GO

CREATE TABLE [Transaction] (
    ID int IDENTITY(1,1) PRIMARY KEY,
    ReceiptNumber nvarchar(50) NULL
)
GO

-- Sale lines. No ClosingDate or DueDate column here: the library's overdue statement query
-- names those unqualified and means the ledger entry's.
CREATE TABLE TransactionEntry (
    ID int IDENTITY(1,1) PRIMARY KEY,
    TransactionNumber int NOT NULL DEFAULT 0,
    TransactionID int NOT NULL DEFAULT 0,
    StoreID int NOT NULL DEFAULT 0,
    ItemID int NOT NULL DEFAULT 0,
    Quantity float NOT NULL DEFAULT 0,
    Price money NOT NULL DEFAULT 0,
    SalesTax money NOT NULL DEFAULT 0
)
GO

CREATE TABLE OrderEntry (
    ID int IDENTITY(1,1) PRIMARY KEY,
    OrderID int NOT NULL DEFAULT 0,
    StoreID int NOT NULL DEFAULT 0,
    ItemID int NOT NULL DEFAULT 0,
    QuantityOnOrder float NOT NULL DEFAULT 0,
    Price money NOT NULL DEFAULT 0
)
GO

CREATE TABLE Payment (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Comment nvarchar(255) NULL
)
GO

CREATE TABLE AccountReceivable (
    ID int IDENTITY(1,1) PRIMARY KEY
)
GO

CREATE TABLE AccountReceivableHistory (
    AccountReceivableID int NOT NULL
)
GO

CREATE TABLE CustomerAccountPayment (
    ID int IDENTITY(1,1) PRIMARY KEY,
    TransactionID int NOT NULL DEFAULT 0,
    Amount money NOT NULL DEFAULT 0
)
GO

-- Optical add-on: contacts (patients, ContactDetailType 0; insurers, 2), their addresses and
-- e-mails, orders and insurance.
CREATE TABLE RROPT_ContactDetail (
    ID int IDENTITY(1,1) PRIMARY KEY,
    AccountNumber nvarchar(20) NULL,
    ContactDetailType tinyint NOT NULL DEFAULT 0,
    DisplayAs nvarchar(100) NULL,
    Title nvarchar(20) NULL,
    FirstName nvarchar(30) NULL,
    Middle nvarchar(30) NULL,
    LastName nvarchar(50) NULL,
    Suffix nvarchar(20) NULL,
    Company nvarchar(50) NULL,
    JobTitle nvarchar(50) NULL,
    WebPageAddress nvarchar(255) NULL,
    IMAddress nvarchar(50) NULL,
    LastUpdated datetime NULL,
    ActiveAddress int NOT NULL DEFAULT 0,
    ActiveEmail int NOT NULL DEFAULT 0,
    Deleted bit NOT NULL DEFAULT 0,
    BirthDate datetime NULL
)
GO

CREATE TABLE RROPT_ContactAddress (
    ContactDetailID int NOT NULL,
    AddressType int NOT NULL DEFAULT 0,
    Street nvarchar(50) NULL,
    City nvarchar(50) NULL,
    State nvarchar(20) NULL,
    Zip nvarchar(20) NULL,
    Country nvarchar(30) NULL
)
GO

CREATE TABLE RROPT_ContactEmail (
    ContactDetailID int NOT NULL,
    ContactEmailType int NOT NULL DEFAULT 0,
    Email nvarchar(255) NULL
)
GO

CREATE TABLE RROPT_Order (
    ID int IDENTITY(1,1) PRIMARY KEY,
    RMSOrderID int NOT NULL DEFAULT 0
)
GO

CREATE TABLE RROPT_OrderJob (
    OrderID int NOT NULL,
    PatientID int NOT NULL
)
GO

CREATE TABLE RROPT_PatientInsurance (
    ID int IDENTITY(1,1) PRIMARY KEY,
    PatientID int NOT NULL,
    InsurancePlanID int NOT NULL,
    PolicyNo nvarchar(50) NULL
)
GO

CREATE TABLE RROPT_InsurancePlan (
    ID int IDENTITY(1,1) PRIMARY KEY,
    InsurerID int NOT NULL,
    PlanName nvarchar(50) NULL
)
GO
