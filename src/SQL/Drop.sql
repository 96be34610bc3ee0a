-- Receivables module: removes everything Init.sql creates (install runs it first, uninstall
-- runs it last). Views and functions go before the tables they read.

DROP FUNCTION IF EXISTS fnAR_AccountNetChange
GO
DROP FUNCTION IF EXISTS fnAR_LedgerBalance
GO
DROP FUNCTION IF EXISTS fnAR_LedgerAmount
GO
DROP VIEW IF EXISTS AR_AccountBalanceDue
GO
DROP VIEW IF EXISTS AR_AccountNetChange
GO
DROP VIEW IF EXISTS AR_CustomerBalance
GO
DROP VIEW IF EXISTS AR_AccountBalance
GO
DROP TABLE IF EXISTS AR_Transaction
GO
DROP TABLE IF EXISTS AR_Statement
GO
DROP TABLE IF EXISTS AR_ReasonCode
GO
DROP TABLE IF EXISTS AR_PaymentTerms
GO
DROP TABLE IF EXISTS AR_PaymentProfile
GO
DROP TABLE IF EXISTS AR_LedgerEntryDetail
GO
DROP TABLE IF EXISTS AR_LedgerEntry
GO
DROP TABLE IF EXISTS AR_FinanceCharge
GO
DROP TABLE IF EXISTS AR_AuditEntry
GO
DROP TABLE IF EXISTS AR_AccountManager
GO
DROP TABLE IF EXISTS AR_AccountLink
GO
DROP TABLE IF EXISTS AR_Account
GO
DROP TABLE IF EXISTS AR_Version
GO
