-- Schema of the production-management back end, for PostgreSQL 15 with orafce standing in for
-- Oracle. DATE is orafce's oracle.date (date with time); NUMBER columns are NUMERIC.
SET search_path = public, oracle, pg_catalog;

CREATE TABLE TP_MST_User (
    UserID NUMERIC PRIMARY KEY,
    UserCode VARCHAR(50),
    UserName VARCHAR(50)
);

CREATE TABLE TP_MST_UserPurview (
    UserID NUMERIC NOT NULL,
    PurviewType CHAR(1) NOT NULL,
    PurviewID NUMERIC NOT NULL
);

CREATE TABLE TP_MST_GMouldType (
    GMouldTypeID NUMERIC PRIMARY KEY,
    GMouldTypeName VARCHAR(50)
);

CREATE TABLE TP_SYS_GMouldStatus (
    GMouldStatusID NUMERIC PRIMARY KEY,
    GMouldStatusName VARCHAR(50)
);

CREATE TABLE TP_MST_DataDictionary (
    DictionaryID NUMERIC PRIMARY KEY,
    DictionaryValue VARCHAR(200)
);

CREATE TABLE TP_PM_GroutingDaily (
    GroutingDailyID NUMERIC PRIMARY KEY,
    GMouldTypeID NUMERIC
);

CREATE TABLE TP_PM_GroutingDailyDetail (
    GroutingDailyDetailID NUMERIC PRIMARY KEY,
    GroutingDailyID NUMERIC NOT NULL,
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(50),
    GroutingDate DATE,
    UserCode VARCHAR(50),
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(50),
    GroutingMouldCode VARCHAR(50),
    GMouldStatus NUMERIC,
    GroutingFlag CHAR(1),
    NoGroutingRreason NUMERIC,
    GroutingCount NUMERIC,
    ScrapFlag CHAR(1),
    Remarks VARCHAR(500),
    AccountID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1',
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC
);

CREATE TABLE TP_PM_GroutingProduct (
    GroutingDailyDetailID NUMERIC NOT NULL,
    BarCode VARCHAR(50)
);
