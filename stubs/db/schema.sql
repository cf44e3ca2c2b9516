-- Stand-in for the company database (MSSQL/HANA in the field): the host's tables that the jobs
-- read and write. Schema only, no rows. Loaded by setup.sh and by the tests; safe to load again.

-- T-SQL's GETDATE(), so the project's SQL runs unchanged.
CREATE FUNCTION IF NOT EXISTS GETDATE() RETURNS DATETIME RETURN NOW();

-- Metadata kept by the stand-in's DI API: user tables, their user fields, user-defined objects
-- and the fields of those objects.
CREATE TABLE IF NOT EXISTS OUTB (TableName VARCHAR(50) PRIMARY KEY, Descr VARCHAR(100), ObjectType VARCHAR(20));
CREATE TABLE IF NOT EXISTS CUFD (TableID VARCHAR(50), AliasID VARCHAR(50), Descr VARCHAR(100), TypeID VARCHAR(20),
    EditType VARCHAR(20), EditSize INT, PRIMARY KEY (TableID, AliasID));
CREATE TABLE IF NOT EXISTS OUDO (Code VARCHAR(50) PRIMARY KEY, Name VARCHAR(100), TableName VARCHAR(50),
    CanDefForm CHAR(1), CanFind CHAR(1), EnhancedForm CHAR(1));
CREATE TABLE IF NOT EXISTS UDO1 (Code VARCHAR(50), ColAlias VARCHAR(50), FindCol CHAR(1), FormCol CHAR(1),
    PRIMARY KEY (Code, ColAlias));

-- Logex: storage locations of a PMX warehouse, and the weighing rooms among them (same Code).
CREATE TABLE IF NOT EXISTS PMX_OSEL (Code VARCHAR(50) PRIMARY KEY, Name VARCHAR(100), PmxWhsCode VARCHAR(50),
    IsActive CHAR(1) NOT NULL DEFAULT 'Y');
CREATE TABLE IF NOT EXISTS PMX_OSWR (Code VARCHAR(50) PRIMARY KEY, Name VARCHAR(100), WeighStrategy VARCHAR(20));

-- Logex: extensions, workflow scripts (PMX_WFLO lists the workflows of every kind) and report types.
CREATE TABLE IF NOT EXISTS PMX_EXTE (Code VARCHAR(50) PRIMARY KEY, Name VARCHAR(100), ExtensionTypeCode VARCHAR(50),
    Type VARCHAR(254));
CREATE TABLE IF NOT EXISTS PMX_WFSC (InternalKey INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100),
    ExecutionType VARCHAR(50), Source TEXT);
CREATE OR REPLACE VIEW PMX_WFLO AS SELECT InternalKey, Name, 'PMX_WFSC' AS ObjType FROM PMX_WFSC;
CREATE TABLE IF NOT EXISTS PMX_RETY (Code VARCHAR(50) PRIMARY KEY, Name VARCHAR(100), Locked BOOLEAN NOT NULL DEFAULT 0);
