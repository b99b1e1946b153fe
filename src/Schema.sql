-- SQLite schema and seed rows; Database.Open runs this when the database file does not exist.
CREATE TABLE VipGrade (
    VipGradeGroup TEXT,
    VipGrade TEXT NOT NULL PRIMARY KEY,
    VipGradeName TEXT,
    ParentVipGrade TEXT,
    IsDefault BOOLEAN DEFAULT 0,
    IsAddValue BOOLEAN DEFAULT 0,
    ValidDays INTEGER,
    NotIntegral BOOLEAN DEFAULT 0,
    NotAllowExchange BOOLEAN DEFAULT 0,
    AddValueRestoreDpPrice BOOLEAN DEFAULT 0,
    SMS_MEMBERLEVELRIVERIFICATIONCODE BOOLEAN DEFAULT 0,
    TaobaoVipGradeSN INTEGER,
    IsSpecified BOOLEAN DEFAULT 0
);
CREATE TABLE VipGradeUpPolicy (
    VipGrade TEXT NOT NULL REFERENCES VipGrade(VipGrade) ON UPDATE CASCADE ON DELETE CASCADE,
    UpType INTEGER NOT NULL,
    UpgradeCycle INTEGER,
    IntegralStep NUMERIC,
    AmountStep NUMERIC,
    PRIMARY KEY (VipGrade, UpType)
);
CREATE TABLE DictVipUpType (ID INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE CustomerVip (CustomerCode TEXT NOT NULL PRIMARY KEY, VipGrade TEXT);
CREATE TABLE Options (Name TEXT NOT NULL PRIMARY KEY, Value TEXT);
CREATE TABLE UserRight (UserCode TEXT NOT NULL, Module TEXT NOT NULL, RightName TEXT NOT NULL, PRIMARY KEY (UserCode, Module, RightName));
CREATE TABLE OperateLog (LogType INTEGER, FileName TEXT, ModuleName TEXT, Operation TEXT, BillNo TEXT, Memo TEXT,
    UserCode TEXT, LogTime TEXT DEFAULT (datetime('now', 'localtime')));
INSERT INTO DictVipUpType VALUES (1, '单次积分'), (2, '累计积分'), (3, '单次消费'), (4, '累计消费'), (5, '累计增提'), (6, '单次增提');
INSERT INTO Options VALUES ('UseAliIntegral', '0');
INSERT INTO UserRight VALUES ('admin', 'VipGrade', 'Modify');
