-- Stand-in for DrariNix's SQL Server database: the tables and columns that the program's SQL names,
-- in SQLite, with a few sample rows. The SQL Server stand-in creates its file from this script.
CREATE TABLE VTbWorkers (ID INTEGER PRIMARY KEY, VPrCode TEXT, VPrName TEXT);
CREATE TABLE VTbProdProc (ID INTEGER PRIMARY KEY, Cislo TEXT, Nazev TEXT, VPrTechOrdID INTEGER, VPrUmisteni TEXT);
CREATE TABLE VTbTECHORD (ID INTEGER PRIMARY KEY);
CREATE TABLE VTbTECHORDpol (ID INTEGER PRIMARY KEY, RefAg INTEGER, VPrOpID INTEGER);
CREATE TABLE VTbOPERS (ID INTEGER PRIMARY KEY, VPrCode TEXT, VPrName TEXT);
CREATE TABLE VTbProdProcpol (
    ID INTEGER PRIMARY KEY,
    RefAg INTEGER,
    RefVPrWorker TEXT,
    VPrOperationId INTEGER,
    VPrOperationCode TEXT,
    VPrOperationName TEXT,
    VPrStartDate TEXT,
    VPrStartTime TEXT,
    VPrEndDate TEXT,
    VPrEndTime TEXT,
    RefVPrResult INTEGER,
    OrderFld INTEGER,
    VPrResultText TEXT,
    VPrUmisteni TEXT);

-- Loading writes the operation's id and name; loadUserWork reads its code.
CREATE TRIGGER VTbProdProcpol_OperationCode AFTER INSERT ON VTbProdProcpol
BEGIN
    UPDATE VTbProdProcpol SET VPrOperationCode = (SELECT VPrCode FROM VTbOPERS WHERE ID = NEW.VPrOperationId)
    WHERE ID = NEW.ID;
END;

INSERT INTO VTbWorkers VALUES (1, '1001', 'Jan Novák'), (2, '1002', 'Petr Svoboda'), (3, '1003', 'Eva Dvořáková');
INSERT INTO VTbOPERS VALUES (1, 'REZ', 'Řezání'), (2, 'SVA', 'Svařování'), (3, 'LAK', 'Lakování'), (4, 'MON', 'Montáž'), (5, 'KON', 'Kontrola');
INSERT INTO VTbTECHORD VALUES (1), (2);
INSERT INTO VTbTECHORDpol VALUES (1, 1, 1), (2, 1, 2), (3, 1, 3), (4, 2, 4), (5, 2, 5);
INSERT INTO VTbProdProc VALUES (1, 'PRO5001', 'Rám podvozku', 1, 'Hala A'), (2, 'PRO5002', 'Skříň rozvaděče', 2, 'Hala B');
INSERT INTO VTbProdProcpol (RefAg, RefVPrWorker, VPrOperationId, VPrOperationName, VPrStartDate, VPrStartTime, RefVPrResult, OrderFld, VPrResultText, VPrUmisteni)
VALUES (2, '1003', 4, 'Montáž', datetime('now','localtime'), time('now','localtime'), 1, 1, 'Probíhá', 'Hala B');
