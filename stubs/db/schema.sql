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

-- SBO: items, production orders and their component lines.
CREATE TABLE IF NOT EXISTS OITM (ItemCode VARCHAR(50) PRIMARY KEY, ItemName VARCHAR(100), InvntryUom VARCHAR(20),
    U_PMX_WOST VARCHAR(20));
CREATE TABLE IF NOT EXISTS OWOR (DocEntry INT PRIMARY KEY, DocNum INT, ItemCode VARCHAR(50), Status CHAR(1),
    Warehouse VARCHAR(8), DueDate DATETIME);
CREATE TABLE IF NOT EXISTS WOR1 (DocEntry INT, LineNum INT, ItemCode VARCHAR(50), PlannedQty DECIMAL(19,6),
    IssuedQty DECIMAL(19,6) NOT NULL DEFAULT 0, PRIMARY KEY (DocEntry, LineNum));

-- Logex: PMX warehouses with their SBO warehouse, priorities, weigh orders with their lines, and the
-- archive tables of the same layout.
CREATE TABLE IF NOT EXISTS PMX_OSWH (Code VARCHAR(50) PRIMARY KEY, Name VARCHAR(100), SboWhsCode VARCHAR(8));
CREATE TABLE IF NOT EXISTS PMX_PRIO (Code VARCHAR(20) PRIMARY KEY, Name VARCHAR(100), Sequence INT);
CREATE TABLE IF NOT EXISTS PMX_WOHE (DocEntry INT AUTO_INCREMENT PRIMARY KEY, BaseEntry INT, PmxWhsCode VARCHAR(50),
    WeighRoomCode VARCHAR(50), DueDate DATETIME, Priority INT NOT NULL DEFAULT 0, DocStatus CHAR(1) NOT NULL DEFAULT 'O');
CREATE TABLE IF NOT EXISTS PMX_WOLI (DocEntry INT, LineNum INT, BaseLine INT, ItemCode VARCHAR(50), Quantity DECIMAL(19,6),
    QuantityWeighed DECIMAL(19,6) NOT NULL DEFAULT 0, Uom VARCHAR(20), PRIMARY KEY (DocEntry, LineNum));
CREATE TABLE IF NOT EXISTS PMX_WOHE_ARCH LIKE PMX_WOHE;
CREATE TABLE IF NOT EXISTS PMX_WOLI_ARCH LIKE PMX_WOLI;
