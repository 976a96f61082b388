-- Stand-in data for the SQL Server stand-in: the ERP databases a new data folder starts with.
-- Two central RALSAVEL Mag databases (integration structures 9001 and 9002) and two mobile
-- databases (structures 9002) with the ERP procedures the configurator calls. No licence value
-- is stored (CONFIGINFO stays NULL): the licence check keeps refusing.
CREATE TABLE WAPRODBREG (DBNazwa nvarchar(128) COLLATE Polish_CI_AS NOT NULL, PRGKOD int NOT NULL)
INSERT INTO WAPRODBREG (DBNazwa, PRGKOD) VALUES (N'MAG_CENTRALA', 3)
INSERT INTO WAPRODBREG (DBNazwa, PRGKOD) VALUES (N'MAG_ODDZIAL', 3)
INSERT INTO WAPRODBREG (DBNazwa, PRGKOD) VALUES (N'MOBILE_CENTRALA', 7)
INSERT INTO WAPRODBREG (DBNazwa, PRGKOD) VALUES (N'MOBILE_ODDZIAL', 7)
GO
CREATE DATABASE MAG_CENTRALA
GO
CREATE DATABASE MAG_ODDZIAL
GO
CREATE DATABASE MOBILE_CENTRALA
GO
CREATE DATABASE MOBILE_ODDZIAL
GO
-- Central databases
USE MAG_CENTRALA
CREATE TABLE WAPRODBSTATE (PRGKOD int NOT NULL, PRGWER varchar(20) NULL, DBWER varchar(20) NULL, CONFIGINFO varbinary(max) NULL)
INSERT INTO WAPRODBSTATE (PRGKOD, PRGWER, DBWER, CONFIGINFO) VALUES (3, '9.10.2', '9.10.2.1', NULL)
CREATE TABLE FIRMA (ID_FIRMY int NOT NULL PRIMARY KEY, NAZWA nvarchar(100) NULL)
INSERT INTO FIRMA (ID_FIRMY, NAZWA) VALUES (1, N'Centrala Sp. z o.o.')
CREATE TABLE MOB_IntDbStrucVer (IntDbStrucVer int NOT NULL)
INSERT INTO MOB_IntDbStrucVer (IntDbStrucVer) VALUES (9001)
GO
USE MAG_ODDZIAL
CREATE TABLE WAPRODBSTATE (PRGKOD int NOT NULL, PRGWER varchar(20) NULL, DBWER varchar(20) NULL, CONFIGINFO varbinary(max) NULL)
INSERT INTO WAPRODBSTATE (PRGKOD, PRGWER, DBWER, CONFIGINFO) VALUES (3, '9.10.2', '9.10.2.1', NULL)
CREATE TABLE FIRMA (ID_FIRMY int NOT NULL PRIMARY KEY, NAZWA nvarchar(100) NULL)
INSERT INTO FIRMA (ID_FIRMY, NAZWA) VALUES (1, N'Oddział Sp. z o.o.')
CREATE TABLE MOB_IntDbStrucVer (IntDbStrucVer int NOT NULL)
INSERT INTO MOB_IntDbStrucVer (IntDbStrucVer) VALUES (9002)
CREATE TABLE MOB_IntChangeLog (TableName nvarchar(128) NOT NULL, ChangeDate datetime NULL)
GO
-- Mobile databases: tables, then the ERP procedures (one batch each)
USE MOBILE_CENTRALA
CREATE TABLE WAPRODBSTATE (PRGKOD int NOT NULL, PRGWER varchar(20) NULL, DBWER varchar(20) NULL, CONFIGINFO varbinary(max) NULL)
INSERT INTO WAPRODBSTATE (PRGKOD, PRGWER, DBWER, CONFIGINFO) VALUES (7, '9.10.2', '9.10.2.1', NULL)
CREATE TABLE IntDbStrucVer (IntDbStrucVer int NOT NULL)
INSERT INTO IntDbStrucVer (IntDbStrucVer) VALUES (9002)
CREATE TABLE IntDbSettings (IntegrationProcessId int NOT NULL PRIMARY KEY, DatabaseName nvarchar(128) COLLATE Polish_CI_AS NOT NULL, Hash nvarchar(64) NULL, CreationDate datetime NULL, IsDeleted bit NOT NULL)
CREATE TABLE IntDbSettingsDetail (IntegrationProcessId int NOT NULL, ActionId int NOT NULL, ActionName nvarchar(255) NULL, Frequency int NULL, Format nvarchar(20) NULL, ActionCommand nvarchar(255) NULL, IsDeleted bit NOT NULL, IsWorking bit NOT NULL, PRIMARY KEY (IntegrationProcessId, ActionId))
CREATE TABLE IntDataTracking (DatabaseName nvarchar(128) COLLATE Polish_CI_AS NOT NULL PRIMARY KEY, StartDate datetime NULL)
CREATE TABLE IntActionLog (ActionName nvarchar(128) NOT NULL, RunDate datetime NULL)
GO
CREATE PROCEDURE IntSettingsSave @UniqueId int, @CentralBase nvarchar(128), @Hash nvarchar(64)
AS
IF EXISTS (SELECT 1 FROM IntDbSettings WHERE IntegrationProcessId = @UniqueId)
    UPDATE IntDbSettings SET DatabaseName = @CentralBase, Hash = @Hash, IsDeleted = 0 WHERE IntegrationProcessId = @UniqueId
ELSE
    INSERT INTO IntDbSettings (IntegrationProcessId, DatabaseName, Hash, CreationDate, IsDeleted) VALUES (@UniqueId, @CentralBase, @Hash, GETDATE(), 0)
GO
CREATE PROCEDURE IntSettingsActionSave @UniqueId int, @ActionId int, @Description nvarchar(255), @Frequency int, @Unit nvarchar(20), @ActionCommand nvarchar(255)
AS
DELETE FROM IntDbSettingsDetail WHERE IntegrationProcessId = @UniqueId AND ActionId = @ActionId
INSERT INTO IntDbSettingsDetail (IntegrationProcessId, ActionId, ActionName, Frequency, Format, ActionCommand, IsDeleted, IsWorking)
VALUES (@UniqueId, @ActionId, @Description, @Frequency, @Unit, @ActionCommand, 0, 0)
GO
-- Removes a connection's settings; with @StopTracking = 1 tracking of its central database ends
-- once no other connection uses that database.
CREATE PROCEDURE IntSettingsDelete @UniqueId int, @StopTracking int, @CentralBase nvarchar(128)
AS
DELETE FROM IntDbSettingsDetail WHERE IntegrationProcessId = @UniqueId
DELETE FROM IntDbSettings WHERE IntegrationProcessId = @UniqueId
IF @StopTracking = 1 AND NOT EXISTS (SELECT 1 FROM IntDbSettings WHERE DatabaseName = @CentralBase)
    DELETE FROM IntDataTracking WHERE DatabaseName = @CentralBase
GO
-- 1 while change tracking is active for the central database, else 0.
CREATE PROCEDURE IntManageCentral @CentralBase nvarchar(128)
AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM IntDataTracking WHERE DatabaseName = @CentralBase) THEN 1 ELSE 0 END
GO
-- NULL when the central database exists and has integration structures, else a message.
-- @RestartTracking: -1 only checks, 0 starts tracking when it is not active, 1 restarts it.
CREATE PROCEDURE IntValidateCentral @CentralBase nvarchar(128), @RestartTracking int
AS
IF NOT EXISTS (SELECT 1 FROM master.dbo.sysdatabases WHERE name = @CentralBase)
    SELECT N'Baza centralna ' + @CentralBase + N' nie istnieje na serwerze.'
ELSE IF OBJECT_ID(@CentralBase + N'.dbo.MOB_IntDbStrucVer', N'U') IS NULL
    SELECT N'Baza centralna ' + @CentralBase + N' nie ma struktur integracyjnych.'
ELSE
BEGIN
    IF @RestartTracking = 1
        DELETE FROM IntDataTracking WHERE DatabaseName = @CentralBase
    IF @RestartTracking >= 0 AND NOT EXISTS (SELECT 1 FROM IntDataTracking WHERE DatabaseName = @CentralBase)
        INSERT INTO IntDataTracking (DatabaseName, StartDate) VALUES (@CentralBase, GETDATE())
    SELECT NULL
END
GO
-- NULL when this mobile database has integration structures, else a message.
CREATE PROCEDURE IntValidate @CentralBase nvarchar(128)
AS
IF OBJECT_ID(N'dbo.IntDbSettings', N'U') IS NULL OR OBJECT_ID(N'dbo.IntDbStrucVer', N'U') IS NULL
    SELECT N'Baza RALSAVEL Mobile nie ma struktur integracyjnych.'
ELSE
    SELECT NULL
GO
CREATE PROCEDURE IntGetCentralInformation AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntGetCentralInformation', GETDATE())
GO
CREATE PROCEDURE IntImportToMobileDb AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntImportToMobileDb', GETDATE())
GO
CREATE PROCEDURE IntExportFromMobileDb AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntExportFromMobileDb', GETDATE())
GO
CREATE PROCEDURE IntUpdateCentralInformation AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntUpdateCentralInformation', GETDATE())
GO
CREATE PROCEDURE IntArchivizationTable AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntArchivizationTable', GETDATE())
GO
CREATE PROCEDURE IntGenerateReports AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntGenerateReports', GETDATE())
GO
CREATE PROCEDURE IntReplacement AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntReplacement', GETDATE())
GO
USE MOBILE_ODDZIAL
CREATE TABLE WAPRODBSTATE (PRGKOD int NOT NULL, PRGWER varchar(20) NULL, DBWER varchar(20) NULL, CONFIGINFO varbinary(max) NULL)
INSERT INTO WAPRODBSTATE (PRGKOD, PRGWER, DBWER, CONFIGINFO) VALUES (7, '9.10.2', '9.10.2.1', NULL)
CREATE TABLE IntDbStrucVer (IntDbStrucVer int NOT NULL)
INSERT INTO IntDbStrucVer (IntDbStrucVer) VALUES (9002)
CREATE TABLE IntDbSettings (IntegrationProcessId int NOT NULL PRIMARY KEY, DatabaseName nvarchar(128) COLLATE Polish_CI_AS NOT NULL, Hash nvarchar(64) NULL, CreationDate datetime NULL, IsDeleted bit NOT NULL)
CREATE TABLE IntDbSettingsDetail (IntegrationProcessId int NOT NULL, ActionId int NOT NULL, ActionName nvarchar(255) NULL, Frequency int NULL, Format nvarchar(20) NULL, ActionCommand nvarchar(255) NULL, IsDeleted bit NOT NULL, IsWorking bit NOT NULL, PRIMARY KEY (IntegrationProcessId, ActionId))
CREATE TABLE IntDataTracking (DatabaseName nvarchar(128) COLLATE Polish_CI_AS NOT NULL PRIMARY KEY, StartDate datetime NULL)
CREATE TABLE IntActionLog (ActionName nvarchar(128) NOT NULL, RunDate datetime NULL)
GO
CREATE PROCEDURE IntSettingsSave @UniqueId int, @CentralBase nvarchar(128), @Hash nvarchar(64)
AS
IF EXISTS (SELECT 1 FROM IntDbSettings WHERE IntegrationProcessId = @UniqueId)
    UPDATE IntDbSettings SET DatabaseName = @CentralBase, Hash = @Hash, IsDeleted = 0 WHERE IntegrationProcessId = @UniqueId
ELSE
    INSERT INTO IntDbSettings (IntegrationProcessId, DatabaseName, Hash, CreationDate, IsDeleted) VALUES (@UniqueId, @CentralBase, @Hash, GETDATE(), 0)
GO
CREATE PROCEDURE IntSettingsActionSave @UniqueId int, @ActionId int, @Description nvarchar(255), @Frequency int, @Unit nvarchar(20), @ActionCommand nvarchar(255)
AS
DELETE FROM IntDbSettingsDetail WHERE IntegrationProcessId = @UniqueId AND ActionId = @ActionId
INSERT INTO IntDbSettingsDetail (IntegrationProcessId, ActionId, ActionName, Frequency, Format, ActionCommand, IsDeleted, IsWorking)
VALUES (@UniqueId, @ActionId, @Description, @Frequency, @Unit, @ActionCommand, 0, 0)
GO
-- Removes a connection's settings; with @StopTracking = 1 tracking of its central database ends
-- once no other connection uses that database.
CREATE PROCEDURE IntSettingsDelete @UniqueId int, @StopTracking int, @CentralBase nvarchar(128)
AS
DELETE FROM IntDbSettingsDetail WHERE IntegrationProcessId = @UniqueId
DELETE FROM IntDbSettings WHERE IntegrationProcessId = @UniqueId
IF @StopTracking = 1 AND NOT EXISTS (SELECT 1 FROM IntDbSettings WHERE DatabaseName = @CentralBase)
    DELETE FROM IntDataTracking WHERE DatabaseName = @CentralBase
GO
-- 1 while change tracking is active for the central database, else 0.
CREATE PROCEDURE IntManageCentral @CentralBase nvarchar(128)
AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM IntDataTracking WHERE DatabaseName = @CentralBase) THEN 1 ELSE 0 END
GO
-- NULL when the central database exists and has integration structures, else a message.
-- @RestartTracking: -1 only checks, 0 starts tracking when it is not active, 1 restarts it.
CREATE PROCEDURE IntValidateCentral @CentralBase nvarchar(128), @RestartTracking int
AS
IF NOT EXISTS (SELECT 1 FROM master.dbo.sysdatabases WHERE name = @CentralBase)
    SELECT N'Baza centralna ' + @CentralBase + N' nie istnieje na serwerze.'
ELSE IF OBJECT_ID(@CentralBase + N'.dbo.MOB_IntDbStrucVer', N'U') IS NULL
    SELECT N'Baza centralna ' + @CentralBase + N' nie ma struktur integracyjnych.'
ELSE
BEGIN
    IF @RestartTracking = 1
        DELETE FROM IntDataTracking WHERE DatabaseName = @CentralBase
    IF @RestartTracking >= 0 AND NOT EXISTS (SELECT 1 FROM IntDataTracking WHERE DatabaseName = @CentralBase)
        INSERT INTO IntDataTracking (DatabaseName, StartDate) VALUES (@CentralBase, GETDATE())
    SELECT NULL
END
GO
-- NULL when this mobile database has integration structures, else a message.
CREATE PROCEDURE IntValidate @CentralBase nvarchar(128)
AS
IF OBJECT_ID(N'dbo.IntDbSettings', N'U') IS NULL OR OBJECT_ID(N'dbo.IntDbStrucVer', N'U') IS NULL
    SELECT N'Baza RALSAVEL Mobile nie ma struktur integracyjnych.'
ELSE
    SELECT NULL
GO
CREATE PROCEDURE IntGetCentralInformation AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntGetCentralInformation', GETDATE())
GO
CREATE PROCEDURE IntImportToMobileDb AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntImportToMobileDb', GETDATE())
GO
CREATE PROCEDURE IntExportFromMobileDb AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntExportFromMobileDb', GETDATE())
GO
CREATE PROCEDURE IntUpdateCentralInformation AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntUpdateCentralInformation', GETDATE())
GO
CREATE PROCEDURE IntArchivizationTable AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntArchivizationTable', GETDATE())
GO
CREATE PROCEDURE IntGenerateReports AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntGenerateReports', GETDATE())
GO
CREATE PROCEDURE IntReplacement AS INSERT INTO IntActionLog (ActionName, RunDate) VALUES (N'IntReplacement', GETDATE())
GO
