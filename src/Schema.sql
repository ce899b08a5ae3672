-- The program's database: seven weekday tables of process records (1 is Monday, 7 is Sunday),
-- the view over them, the hourly output rows and the output counters.
CREATE TABLE IF NOT EXISTS ProcessDataEntity1 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE TABLE IF NOT EXISTS ProcessDataEntity2 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE TABLE IF NOT EXISTS ProcessDataEntity3 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE TABLE IF NOT EXISTS ProcessDataEntity4 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE TABLE IF NOT EXISTS ProcessDataEntity5 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE TABLE IF NOT EXISTS ProcessDataEntity6 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE TABLE IF NOT EXISTS ProcessDataEntity7 (Id INTEGER PRIMARY KEY, CreationTime TEXT, ProcessId TEXT, UnitId TEXT, ProcessStartTime TEXT, ProcessEndTime TEXT, ProcessResult INTEGER);
CREATE VIEW IF NOT EXISTS ProcessDataEntity AS
    SELECT * FROM ProcessDataEntity1 UNION ALL SELECT * FROM ProcessDataEntity2 UNION ALL
    SELECT * FROM ProcessDataEntity3 UNION ALL SELECT * FROM ProcessDataEntity4 UNION ALL
    SELECT * FROM ProcessDataEntity5 UNION ALL SELECT * FROM ProcessDataEntity6 UNION ALL
    SELECT * FROM ProcessDataEntity7;
CREATE TABLE IF NOT EXISTS ProcessUPHEntity (Id INTEGER PRIMARY KEY, CreationTime TEXT, UPHGroup INTEGER, OKQuantity INTEGER, NGQuantity INTEGER);
CREATE TABLE IF NOT EXISTS DispNumEntity (Id INTEGER PRIMARY KEY, CreationTime TEXT, ItemName TEXT, ItemName_en TEXT, ItemDecimal TEXT, ItemFormat TEXT, RefreshTime TEXT);
