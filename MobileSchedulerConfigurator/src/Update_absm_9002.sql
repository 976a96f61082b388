-- Integration structures of the central RALSAVEL Mag database, version 9002.
-- Run by SqlScriptUpdater as GO-separated batches in one transaction.
IF OBJECT_ID(N'dbo.MOB_IntChangeLog', N'U') IS NULL
    CREATE TABLE dbo.MOB_IntChangeLog (TableName nvarchar(128) NOT NULL, ChangeDate datetime NULL)
GO
UPDATE dbo.MOB_IntDbStrucVer SET IntDbStrucVer = 9002
GO
