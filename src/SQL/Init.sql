-- Receivables module: tables, views and table functions the library reads and writes.
-- Runs after Drop.sql (install). One statement per batch; batches end at lines holding only GO.
-- Money columns are money; enums are tinyint; columns read back with GetInt16 are smallint.

-- Module version, written and read by the database admin (one row per module).
CREATE TABLE AR_Version (
    Module nvarchar(50) NOT NULL PRIMARY KEY,
    Version nvarchar(20) NOT NULL
)
GO

-- Accounts. LastUpdated is the concurrency stamp (compared as datetime by Delete and update).
CREATE TABLE AR_Account (
    ID int IDENTITY(1,1) PRIMARY KEY,
    LastUpdated datetime NOT NULL,
    Number nvarchar(20) NULL,
    Name nvarchar(50) NULL,
    ExtCode nvarchar(20) NULL,
    Title nvarchar(20) NULL,
    FirstName nvarchar(30) NULL,
    MiddleName nvarchar(30) NULL,
    LastName nvarchar(50) NULL,
    Suffix nvarchar(20) NULL,
    JobTitle nvarchar(50) NULL,
    Company nvarchar(50) NULL,
    Type tinyint NULL,
    Status tinyint NULL,
    GroupID int NULL,
    PayTermsID int NULL,
    FinChargeID int NULL,
    ManagerID int NULL,
    CurrencyID int NULL,
    CreditLimit money NULL,
    CreditLimitCheck tinyint NULL,
    BillingAccount int NULL,
    Address1 nvarchar(50) NULL,
    Address2 nvarchar(50) NULL,
    City nvarchar(50) NULL,
    State nvarchar(20) NULL,
    Zip nvarchar(20) NULL,
    Country nvarchar(30) NULL,
    PhoneNumber nvarchar(30) NULL,
    MobileNumber nvarchar(30) NULL,
    FaxNumber nvarchar(30) NULL,
    EMail nvarchar(255) NULL,
    HomePage nvarchar(255) NULL,
    IMAddress nvarchar(50) NULL,
    CountryID int NULL,
    RegionID int NULL,
    LocationID int NULL,
    StatementType int NULL,
    StatementDelivery tinyint NULL,
    StatementAddress nvarchar(255) NULL,
    ApplicationMethod tinyint NULL,
    -- written only by ClosePeriod; the insert leaves them out
    ClosingDate datetime NULL,
    ClosingBalance money NOT NULL DEFAULT 0,
    LastStatement int NOT NULL DEFAULT 0,
    Notes nvarchar(max) NULL,
    ExtData nvarchar(max) NULL,
    DateOpened datetime NULL,
    -- written only by MarkActivity
    LastActivity datetime NULL,
    CustomCode1 int NULL,
    CustomCode2 int NULL,
    CustomCode3 int NULL,
    CustomCode4 int NULL,
    CustomCode5 int NULL,
    CustomText1 nvarchar(30) NULL,
    CustomText2 nvarchar(30) NULL,
    CustomText3 nvarchar(30) NULL,
    CustomText4 nvarchar(30) NULL,
    CustomText5 nvarchar(30) NULL,
    CustomNumber1 float NULL,
    CustomNumber2 float NULL,
    CustomNumber3 float NULL,
    CustomNumber4 float NULL,
    CustomNumber5 float NULL,
    CustomDate1 datetime NULL,
    CustomDate2 datetime NULL,
    CustomDate3 datetime NULL,
    CustomDate4 datetime NULL,
    CustomDate5 datetime NULL,
    StoreID int NULL
)
GO

-- Links between an account and a store customer (LinkType 1) or another linked record.
-- One account per linked record and type.
CREATE TABLE AR_AccountLink (
    LinkID int NOT NULL,
    LinkType tinyint NOT NULL,
    AccountID int NOT NULL,
    PRIMARY KEY (LinkID, LinkType)
)
GO

CREATE TABLE AR_AccountManager (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    Code nvarchar(20) NULL,
    Name nvarchar(50) NULL,
    ExtCode nvarchar(20) NULL,
    Inactive bit NULL,
    Title nvarchar(20) NULL,
    FirstName nvarchar(30) NULL,
    MiddleName nvarchar(30) NULL,
    LastName nvarchar(50) NULL,
    Suffix nvarchar(20) NULL,
    PhoneNumber nvarchar(30) NULL,
    MobileNumber nvarchar(30) NULL,
    EMail nvarchar(255) NULL,
    LoginID int NULL
)
GO

-- TimeStamp is the server time of the entry (GETDATE()), not a rowversion.
CREATE TABLE AR_AuditEntry (
    ID int IDENTITY(1,1) PRIMARY KEY,
    TimeStamp datetime NOT NULL DEFAULT GETDATE(),
    UserID int NULL,
    StoreID int NULL,
    StoreUserID int NULL
)
GO

CREATE TABLE AR_FinanceCharge (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    Code nvarchar(20) NULL,
    Name nvarchar(50) NULL,
    ExtCode nvarchar(20) NULL,
    Inactive bit NULL,
    MinimumCharge decimal(19,4) NULL,
    AnnualInterestRate float NULL,
    ApplyToFinCharge bit NULL,
    MLText nvarchar(max) NULL
)
GO

-- Ledger entries. LastUpdated is the concurrency stamp (compared as datetime).
CREATE TABLE AR_LedgerEntry (
    ID int IDENTITY(1,1) PRIMARY KEY,
    LastUpdated datetime NOT NULL,
    AccountID int NULL,
    CustomerID int NULL,
    StoreID int NULL,
    LinkType tinyint NULL,
    LinkID int NULL,
    DocumentType tinyint NULL,
    DocumentID int NULL,
    PostingDate datetime NULL,
    DueDate datetime NULL,
    LedgerType tinyint NULL,
    Reference nvarchar(20) NULL,
    Description nvarchar(50) NULL,
    CurrencyID int NULL,
    CurrencyFactor float NULL,
    Positive bit NULL,
    ClosingDate datetime NULL,
    ReasonID int NULL,
    HoldReasonID int NULL,
    UndoReasonID int NULL,
    Comment nvarchar(255) NULL,
    AuditEntryID int NULL,
    PayMethodID int NULL,
    TransactionID int NULL,
    ExtReference nvarchar(50) NULL
)
GO

-- Detail lines of a ledger entry. AccountID, LedgerType and DueDate are copied from the entry.
-- DetailType 0 is the entry's own amount and types above 9 are further amounts of the entry;
-- type 5 is an application (with the other lines between 1 and 9, they move open balance
-- between entries and net to zero within an account).
CREATE TABLE AR_LedgerEntryDetail (
    ID int IDENTITY(1,1) PRIMARY KEY,
    LedgerEntryID int NOT NULL,
    AccountID int NULL,
    LedgerType tinyint NULL,
    DueDate datetime NULL,
    PostingDate datetime NULL,
    DetailType tinyint NOT NULL DEFAULT 0,
    Reference nvarchar(20) NULL,
    Amount money NOT NULL DEFAULT 0,
    AmountLCY money NOT NULL DEFAULT 0,
    AmountACY money NOT NULL DEFAULT 0,
    AuditEntryID int NULL,
    AppliedEntryID int NOT NULL DEFAULT 0,
    AppliedAmount money NOT NULL DEFAULT 0,
    UnapplyEntryID int NOT NULL DEFAULT 0,
    UnapplyReasonID int NOT NULL DEFAULT 0
)
GO

CREATE TABLE AR_PaymentProfile (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    Code nvarchar(20) NULL,
    Name nvarchar(50) NULL,
    ExtCode nvarchar(20) NULL,
    Inactive bit NULL,
    MLText nvarchar(max) NULL,
    MasterAccount int NULL,
    MasterPayRate float NULL,
    PeriodType tinyint NULL,
    PaymentPeriod tinyint NULL,
    NoOfPayments tinyint NULL,
    PaymentDelay tinyint NULL,
    InitialPayment float NULL,
    InterestMethod tinyint NULL,
    InterestDelay tinyint NULL,
    InterestRate float NULL
)
GO

-- DateDueType is read with GetInt16 by Get, hence smallint; GracePeriod is written and read as int.
CREATE TABLE AR_PaymentTerms (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    Code nvarchar(20) NULL,
    Name nvarchar(50) NULL,
    ExtCode nvarchar(20) NULL,
    Inactive bit NULL,
    MLText nvarchar(max) NULL,
    DateDueType smallint NULL,
    GracePeriod int NULL,
    MinimumPayment decimal(19,4) NULL
)
GO

-- Type is read with GetInt16 by Get, hence smallint.
CREATE TABLE AR_ReasonCode (
    ID int IDENTITY(1,1) PRIMARY KEY,
    DBTimeStamp rowversion,
    Code nvarchar(20) NULL,
    Name nvarchar(50) NULL,
    ExtCode nvarchar(20) NULL,
    Inactive bit NULL,
    MLText nvarchar(max) NULL,
    Type smallint NULL
)
GO

CREATE TABLE AR_Statement (
    ID int IDENTITY(1,1) PRIMARY KEY,
    AccountID int NOT NULL,
    Number int NULL,
    ClosingDate datetime NULL,
    ClosingBalance money NULL,
    PreviousDate datetime NULL,
    Voided bit NOT NULL DEFAULT 0,
    FinChargeID int NULL,
    AuditEntryID int NULL,
    PrintCount int NOT NULL DEFAULT 0,
    UserID int NULL,
    LastUpdated datetime NULL
)
GO

CREATE TABLE AR_Transaction (
    ID int IDENTITY(1,1) PRIMARY KEY,
    UserID int NULL,
    PostingDate datetime NULL,
    CustomerID int NULL,
    OrderID int NULL,
    DocumentType tinyint NULL,
    DocumentID int NULL,
    Amount money NULL,
    Balance money NULL,
    BatchNumber int NULL,
    CashierID int NULL,
    TenderID int NULL,
    ReceivableID int NULL,
    Reference nvarchar(50) NULL,
    Status tinyint NULL,
    PostedDate datetime NULL
)
GO

-- Balance of each account: the amounts of its ledger lines that count as net change
-- (DetailType 0 or above 9). One row per account that has such lines.
CREATE VIEW AR_AccountBalance AS
SELECT D.AccountID AS ID, SUM(D.Amount) AS Amount
FROM AR_LedgerEntryDetail AS D
WHERE (D.DetailType = 0 OR D.DetailType > 9)
GROUP BY D.AccountID
GO

-- Balance of the entries in which the account is the customer (AR_LedgerEntry.CustomerID),
-- whatever account they are billed to. One row per customer that has such lines.
CREATE VIEW AR_CustomerBalance AS
SELECT E.CustomerID AS ID, SUM(D.Amount) AS Amount
FROM AR_LedgerEntryDetail AS D
INNER JOIN AR_LedgerEntry AS E ON D.LedgerEntryID = E.ID
WHERE (D.DetailType = 0 OR D.DetailType > 9)
GROUP BY E.CustomerID
GO

-- Ledger lines that make up an account's net change, one row each; callers sum Amount over
-- a range of PostingDate.
CREATE VIEW AR_AccountNetChange AS
SELECT D.AccountID AS ID, D.PostingDate, D.Amount
FROM AR_LedgerEntryDetail AS D
WHERE (D.DetailType = 0 OR D.DetailType > 9)
GO

-- All ledger lines of an account with the due date of their entry; callers sum Amount over
-- the lines due in a period and posted by a day, which gives what is still open of the entries
-- due in that period (applications posted by that day included).
CREATE VIEW AR_AccountBalanceDue AS
SELECT D.AccountID AS ID, D.DueDate, D.PostingDate, D.Amount
FROM AR_LedgerEntryDetail AS D
GO

-- Amount of one ledger entry: its lines of DetailType 0 or above 9 posted on or before the day
-- of @AsOf (all of them when @AsOf is NULL). Always one row.
CREATE FUNCTION fnAR_LedgerAmount (@LedgerEntryID int, @AsOf datetime)
RETURNS TABLE
AS
RETURN (
    SELECT ISNULL(SUM(D.Amount), 0) AS Amount,
           ISNULL(SUM(D.AmountLCY), 0) AS AmountLCY,
           ISNULL(SUM(D.AmountACY), 0) AS AmountACY
    FROM AR_LedgerEntryDetail AS D
    WHERE (D.LedgerEntryID = @LedgerEntryID)
      AND (D.DetailType = 0 OR D.DetailType > 9)
      AND (@AsOf IS NULL OR CONVERT(date, D.PostingDate) <= CONVERT(date, @AsOf))
)
GO

-- Open balance of one ledger entry: all its lines (applications included) posted on or before
-- the day of @AsOf (all of them when @AsOf is NULL). Always one row.
CREATE FUNCTION fnAR_LedgerBalance (@LedgerEntryID int, @AsOf datetime)
RETURNS TABLE
AS
RETURN (
    SELECT ISNULL(SUM(D.Amount), 0) AS Amount,
           ISNULL(SUM(D.AmountLCY), 0) AS AmountLCY,
           ISNULL(SUM(D.AmountACY), 0) AS AmountACY
    FROM AR_LedgerEntryDetail AS D
    WHERE (D.LedgerEntryID = @LedgerEntryID)
      AND (@AsOf IS NULL OR CONVERT(date, D.PostingDate) <= CONVERT(date, @AsOf))
)
GO

-- Net change of an account between the days of @From and @To, by PostingDate; a NULL bound is
-- open. Always one row; Amount is NULL when no line falls in the range.
CREATE FUNCTION fnAR_AccountNetChange (@AccountID int, @From datetime, @To datetime)
RETURNS TABLE
AS
RETURN (
    SELECT SUM(D.Amount) AS Amount
    FROM AR_LedgerEntryDetail AS D
    WHERE (D.AccountID = @AccountID)
      AND (D.DetailType = 0 OR D.DetailType > 9)
      AND (@From IS NULL OR CONVERT(date, D.PostingDate) >= CONVERT(date, @From))
      AND (@To IS NULL OR CONVERT(date, D.PostingDate) <= CONVERT(date, @To))
)
GO
