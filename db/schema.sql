-- Schema of the production-management back end, for PostgreSQL 15 with orafce standing in for
-- Oracle. DATE is orafce's oracle.date (date with time); NUMBER columns are NUMERIC.
SET search_path = public, oracle, pg_catalog;

-- Sequences the SQL takes IDs from (SEQ_X.NEXTVAL); SEQ_PM_KilnCarData_ID and SEQ_PM_SemiTestDefect_ID
-- stand in for the Oracle key triggers of the two tables whose inserts leave the key out.
CREATE SEQUENCE SEQ_MST_Thermometer_ID;
CREATE SEQUENCE SEQ_PC_ClassesSetting_ID;
CREATE SEQUENCE SEQ_PM_BarCodeMissing_MissID;
CREATE SEQUENCE SEQ_PM_Defect_DefectID;
CREATE SEQUENCE SEQ_PM_GroutingDaily_ID;
CREATE SEQUENCE SEQ_PM_GroutingDailyD_ID;
CREATE SEQUENCE SEQ_PM_InChecked_ID;
CREATE SEQUENCE SEQ_PM_KilnCarData_ID;
CREATE SEQUENCE SEQ_PM_Order_OrderID;
CREATE SEQUENCE SEQ_PM_ProductionData_ID;
CREATE SEQUENCE SEQ_PM_ProgressRAP_RAPID;
CREATE SEQUENCE SEQ_PM_ResponProcedure_ID;
CREATE SEQUENCE SEQ_PM_ScrapProduct_ID;
CREATE SEQUENCE SEQ_PM_ScrapResponsible_ID;
CREATE SEQUENCE SEQ_PM_SemiCheck_ID;
CREATE SEQUENCE SEQ_PM_SemiCheckDefect_ID;
CREATE SEQUENCE SEQ_PM_SemiTest_SemiTestID;
CREATE SEQUENCE SEQ_PM_SemiTestDefect_ID;
CREATE SEQUENCE SEQ_PM_SemiTestDetail_ID;

-- 员工档案（StaffStatus 1、2 为在职）
CREATE TABLE TP_HR_Staff (
    StaffID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    Jobs NUMERIC,
    OrganizationID NUMERIC,
    StaffCode VARCHAR(50),
    StaffName VARCHAR(100),
    StaffStatus NUMERIC,
    ValueFlag CHAR(1)
);

-- 帐套（工厂）；WorkCode 为外包装条码里的工厂代码
CREATE TABLE TP_MST_Account (
    AccountID NUMERIC PRIMARY KEY,
    WorkCode VARCHAR(50)
);

-- 数据字典（窑车位置、未注浆原因等）
CREATE TABLE TP_MST_DataDictionary (
    DictionaryID NUMERIC PRIMARY KEY,
    DictionaryValue VARCHAR(200)
);

-- 缺陷
CREATE TABLE TP_MST_Defect (
    DefectID NUMERIC PRIMARY KEY,
    DefectCode VARCHAR(50),
    DefectName VARCHAR(100),
    ValueFlag CHAR(1)
);

-- 缺陷扣罚
CREATE TABLE TP_MST_DefectFine (
    DefectFineID NUMERIC PRIMARY KEY,
    DefectFineCode VARCHAR(50)
);

-- 缺陷位置
CREATE TABLE TP_MST_DefectPosition (
    DefectPositionID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    DefectPositionCode VARCHAR(50),
    DefectPositionName VARCHAR(100),
    ValueFlag CHAR(1)
);

-- 成型线类型
CREATE TABLE TP_MST_GMouldType (
    GMouldTypeID NUMERIC PRIMARY KEY,
    GMouldTypeName VARCHAR(100)
);

-- 产品
CREATE TABLE TP_MST_Goods (
    GoodsID NUMERIC PRIMARY KEY,
    DeliverLimitCycle NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsModel VARCHAR(100),
    GoodsName VARCHAR(100),
    GoodsSpecification VARCHAR(200),
    GoodsTypeID NUMERIC,
    Goods_Line_Type NUMERIC,
    MaterialCode VARCHAR(50),
    PlateLimitNum NUMERIC,
    WaterLabelCode VARCHAR(50)
);

-- 产品可用的缺陷位置
CREATE TABLE TP_MST_GoodsDefectPosition (
    DefectPositionID NUMERIC,
    GoodsID NUMERIC
);

-- 产品等级（GoodsLevelTypeID 为系统等级类别）
CREATE TABLE TP_MST_GoodsLevel (
    GoodsLevelID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    GoodsLevelName VARCHAR(100),
    GoodsLevelTypeID NUMERIC,
    ValueFlag CHAR(1)
);

-- 产品、商标对应的水标编码
CREATE TABLE TP_MST_GoodsLogoSAP (
    GoodsID NUMERIC,
    LogoID NUMERIC,
    WaterLabelCode VARCHAR(50)
);

-- 产品类别（GoodsTypeCode 逐级编码）
CREATE TABLE TP_MST_GoodsType (
    GoodsTypeID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    GoodsTypeCode VARCHAR(50),
    GoodsTypeName VARCHAR(100)
);

-- 工种
CREATE TABLE TP_MST_Jobs (
    JobsID NUMERIC PRIMARY KEY,
    JobsCode VARCHAR(50),
    JobsName VARCHAR(100)
);

-- 窑炉
CREATE TABLE TP_MST_Kiln (
    KilnID NUMERIC PRIMARY KEY,
    KilnCode VARCHAR(50),
    KilnName VARCHAR(100)
);

-- 窑车
CREATE TABLE TP_MST_KilnCar (
    KilnCarID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    KilnCarCode VARCHAR(50),
    KilnCarName VARCHAR(100),
    KilnID NUMERIC,
    ValueFlag CHAR(1)
);

-- 商标
CREATE TABLE TP_MST_Logo (
    LogoID NUMERIC PRIMARY KEY,
    LogoCode VARCHAR(50),
    LogoName VARCHAR(100),
    TagCode VARCHAR(50)
);

-- 组织机构
CREATE TABLE TP_MST_Organization (
    OrganizationID NUMERIC PRIMARY KEY,
    OrganizationCode VARCHAR(50),
    OrganizationFullName VARCHAR(200),
    OrganizationName VARCHAR(100)
);

-- 系统参数（按帐套），如 S_PM_009、S_PM_015、S_PM_017~S_PM_020、S_CMN_001
CREATE TABLE TP_MST_SystemSetting (
    AccountID NUMERIC,
    SettingCode VARCHAR(50),
    SettingDefaultValues VARCHAR(500),
    SettingValue VARCHAR(500)
);

-- 温湿度计（过程 PRO_PM_GetCelsiusRecord/View 按编码、管理人查询）
CREATE TABLE TP_MST_Thermometer (
    ThermometerID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    ManagerName VARCHAR(100),
    ThermometerCode VARCHAR(50),
    ValueFlag CHAR(1)
);

-- 用户（生产工号）
CREATE TABLE TP_MST_User (
    UserID NUMERIC PRIMARY KEY,
    UserCode VARCHAR(50),
    UserName VARCHAR(50),
    AccountID NUMERIC,
    IsPublicBody CHAR(1),
    IsWorker CHAR(1),
    OrganizationID NUMERIC,
    ValueFlag CHAR(1)
);

-- 用户数据权限（PurviewType：6 成型线、10 工序…；PurviewID -1 表示全部）
CREATE TABLE TP_MST_UserPurview (
    UserID NUMERIC NOT NULL,
    PurviewType NUMERIC NOT NULL,
    PurviewID NUMERIC NOT NULL
);

-- 用户功能权限（FunctionCode 为 [ALL] 表示全部）
CREATE TABLE TP_MST_UserRight (
    FunctionCode VARCHAR(50),
    UserID NUMERIC
);

-- 生产工号对应的员工及工种
CREATE TABLE TP_MST_UserStaff (
    StaffID NUMERIC,
    UJobsID NUMERIC,
    UserID NUMERIC
);

-- 班次员工明细
CREATE TABLE TP_PC_ClassesDetail (
    AccountDate DATE,
    AccountID NUMERIC,
    ClassesSettingID NUMERIC,
    CreateUserID NUMERIC,
    SJobsID NUMERIC,
    SOrganizationID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UOrganizationID NUMERIC,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 生产工号班次（按帐务日期）
CREATE TABLE TP_PC_ClassesSetting (
    ClassesSettingID NUMERIC PRIMARY KEY,
    AccountDate DATE,
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    OrganizationID NUMERIC,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 缺陷对应的责任工序及工种
CREATE TABLE TP_PC_DefectProcedureJobs (
    DefectID NUMERIC,
    JobsID NUMERIC,
    ProcedureID NUMERIC
);

-- 模位模具使用履历
CREATE TABLE TP_PC_GMouldHistory (
    BeginUsedDate DATE,
    EndUsedDate DATE,
    GroutingCount NUMERIC,
    GroutingLineDetailID NUMERIC,
    MouldCode VARCHAR(50)
);

-- 成型线
CREATE TABLE TP_PC_GroutingLine (
    GroutingLineID NUMERIC PRIMARY KEY,
    GMouldTypeID NUMERIC
);

-- 成型线模位（当前模具及注浆次数）
CREATE TABLE TP_PC_GroutingLineDetail (
    GroutingLineDetailID NUMERIC PRIMARY KEY,
    GroutingCount NUMERIC,
    MouldCode VARCHAR(50)
);

-- 工序
CREATE TABLE TP_PC_Procedure (
    ProcedureID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    BarCodeFlag NUMERIC,
    CodeCheckFlag CHAR(1),
    CollectType NUMERIC,
    DeliverType NUMERIC,
    DisplayNo NUMERIC,
    IsSpecialRework CHAR(1),
    LogoID NUMERIC,
    MissPriority NUMERIC,
    ModelType NUMERIC,
    MustFlag CHAR(1),
    NodeType NUMERIC,
    OrganizationID NUMERIC,
    PieceType VARCHAR(50),
    ProcedureCode VARCHAR(50),
    ProcedureModel NUMERIC,
    ProcedureName VARCHAR(100),
    ProductionLineID NUMERIC,
    ValueFlag CHAR(1)
);

-- 工序可用的缺陷
CREATE TABLE TP_PC_ProcedureDefect (
    DefectID NUMERIC,
    ProcedureID NUMERIC
);

-- 工序流程（FlowFlag 2：ProcedureID 之后可到 ArriveProcedureID）
CREATE TABLE TP_PC_ProcedureFlow (
    ArriveProcedureID NUMERIC,
    FlowFlag NUMERIC,
    ProcedureID NUMERIC
);

-- 工序可经过的产品
CREATE TABLE TP_PC_ProcedureGoods (
    GoodsID NUMERIC,
    ProcedureID NUMERIC
);

-- 工序可用的生产工号
CREATE TABLE TP_PC_ProcedureUser (
    ProcedureID NUMERIC,
    UserID NUMERIC
);

-- 生产线
CREATE TABLE TP_PC_ProductionLine (
    ProductionLineID NUMERIC PRIMARY KEY,
    ProductionLineCode VARCHAR(50),
    ProductionLineName VARCHAR(100)
);

-- 漏扫工序记录
CREATE TABLE TP_PM_BarCodeMissing (
    MissID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CompleteProcedureCode VARCHAR(50),
    CompleteProcedureID NUMERIC,
    CompleteProcedureName VARCHAR(100),
    CreateUserID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsName VARCHAR(100),
    GoodsTypeID NUMERIC,
    MissProcedureCode VARCHAR(50),
    MissProcedureID NUMERIC,
    MissProcedureName VARCHAR(100),
    MissUserCode VARCHAR(50),
    MissUserID NUMERIC,
    OrganizationCode VARCHAR(50),
    OrganizationFullName VARCHAR(200),
    OrganizationID NUMERIC,
    OrganizationName VARCHAR(100),
    ProcedureCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureName VARCHAR(100),
    UpdateUserID NUMERIC
);

-- 条码替换记录
CREATE TABLE TP_PM_BarCodeRecord (
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateTime DATE,
    CreateUserID NUMERIC,
    NewBarCode VARCHAR(50)
);

-- 温湿度记录
CREATE TABLE TP_PM_CelsiusRecord (
    RecordID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    Celsius NUMERIC,
    CreateUserID NUMERIC,
    Humidity NUMERIC,
    RecordDate DATE,
    RecorderID NUMERIC,
    Remarks VARCHAR(2000),
    ThermometerID NUMERIC,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 产品缺陷
CREATE TABLE TP_PM_Defect (
    ProductionDefectID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CheckTime DATE,
    CreateUserID NUMERIC,
    DefectCode VARCHAR(50),
    DefectDeductionNum NUMERIC,
    DefectFine NUMERIC,
    DefectID NUMERIC,
    DefectJobs NUMERIC,
    DefectName VARCHAR(100),
    DefectPositionCode VARCHAR(50),
    DefectPositionID NUMERIC,
    DefectPositionName VARCHAR(100),
    DefectProcedureCode VARCHAR(50),
    DefectProcedureID NUMERIC,
    DefectProcedureName VARCHAR(100),
    DefectProductionDataID NUMERIC,
    DefectUserCode VARCHAR(50),
    DefectUserID NUMERIC,
    DefectUserName VARCHAR(100),
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsName VARCHAR(100),
    MissedUserCode VARCHAR(50),
    MissedUserID NUMERIC,
    MissedUserName VARCHAR(100),
    ProcedureCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureName VARCHAR(100),
    ProductionDataID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineName VARCHAR(100),
    Remarks VARCHAR(2000),
    ScrapResponFlag CHAR(1),
    SpecialDefect CHAR(1),
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    UserName VARCHAR(50),
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 缺陷图片
CREATE TABLE TP_PM_DefectImage (
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateUserID NUMERIC,
    ImagePath VARCHAR(1000),
    ProductionDefectID NUMERIC,
    ThumbnailPath VARCHAR(1000),
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 缺陷漏检责任员工
CREATE TABLE TP_PM_DefectMissedResponsible (
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    ProductionDefectID NUMERIC,
    SJobsID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 缺陷责任员工
CREATE TABLE TP_PM_DefectResponsible (
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    ProductionDefectID NUMERIC,
    SJobsID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 产成品撤销交接记录
CREATE TABLE TP_PM_FHUndo (
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    FHBatchNo VARCHAR(100),
    FHOrderID NUMERIC,
    FHTime DATE,
    FHUserCode VARCHAR(50),
    FHUserID NUMERIC,
    FinishedLoadBatchNo VARCHAR(100),
    GoodsLevelTypeID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    OnlyCode VARCHAR(50)
);

-- 产成品（含交接信息 FH*）
CREATE TABLE TP_PM_FinishedProduct (
    AccountDate DATE,
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    FHBatchNo VARCHAR(100),
    FHOrderID NUMERIC,
    FHTime DATE,
    FHUserCode VARCHAR(50),
    FHUserID NUMERIC,
    FinishedLoadBatchNo VARCHAR(100),
    GMouldTypeID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GoodsName VARCHAR(100),
    GroutingDailyDetailID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDate DATE,
    GroutingLineCode VARCHAR(50),
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineName VARCHAR(100),
    GroutingMouldCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingUserID NUMERIC,
    IsPublicBody CHAR(1),
    IsReFire CHAR(1),
    KilnCarBatchNo VARCHAR(100),
    KilnCarCode VARCHAR(50),
    KilnCarID NUMERIC,
    KilnCarName VARCHAR(100),
    KilnCarPosition NUMERIC,
    KilnCode VARCHAR(50),
    KilnID NUMERIC,
    KilnName VARCHAR(100),
    LogoID NUMERIC,
    MouldCode VARCHAR(50),
    OnlyCode VARCHAR(50),
    ProductionLineCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineName VARCHAR(100),
    SpecialRepairFlag CHAR(1),
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 注浆日报
CREATE TABLE TP_PM_GroutingDaily (
    GroutingDailyID NUMERIC PRIMARY KEY,
    GMouldTypeID NUMERIC,
    AccountID NUMERIC,
    CanManyTimes CHAR(1),
    CreateTime DATE,
    CreateUserID NUMERIC,
    GroutingDate DATE,
    GroutingLineCode VARCHAR(50),
    GroutingLineID NUMERIC,
    GroutingLineName VARCHAR(100),
    MouldQuantity NUMERIC,
    OPTimeStamp DATE,
    Remarks VARCHAR(2000),
    UpdateTime DATE,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1)
);

-- 注浆日报明细（一模一件；绑定条码后为产品的注浆档案）
CREATE TABLE TP_PM_GroutingDailyDetail (
    GroutingDailyDetailID NUMERIC PRIMARY KEY,
    GroutingDailyID NUMERIC NOT NULL,
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(100),
    GroutingDate DATE,
    UserCode VARCHAR(50),
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(100),
    GroutingMouldCode VARCHAR(50),
    GMouldStatus NUMERIC,
    GroutingFlag CHAR(1),
    NoGroutingRreason NUMERIC,
    GroutingCount NUMERIC,
    ScrapFlag CHAR(1) DEFAULT '0',
    Remarks VARCHAR(2000),
    AccountID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1',
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    BarCode VARCHAR(50),
    BeginningFlag CHAR(1),
    CanManyTimes CHAR(1),
    ClassesSettingID NUMERIC,
    DeliverFlag CHAR(1) DEFAULT '0',
    DeliverTime DATE,
    DeliverUserCode VARCHAR(50),
    DeliverUserID NUMERIC,
    GMouldTypeID NUMERIC,
    GoodsID NUMERIC,
    IsPublicBody CHAR(1),
    LogoID NUMERIC,
    MaterialCode VARCHAR(50),
    MouldCode VARCHAR(50),
    OnlyCode VARCHAR(50),
    OPTimeStamp TIMESTAMP,
    OutLabelCode VARCHAR(100),
    RecyclingFlag CHAR(1),
    SAPFHUndoFlag CHAR(1),
    SpecialRepairFlag CHAR(1) DEFAULT '0',
    UpdateTime DATE,
    UpdateUserID NUMERIC,
    UserID NUMERIC
);

-- 记录每次修改都换新的时间戳（到微秒），保存、审核时以读取时的 OPTimeStamp 拒绝读取后已被改过的记录。
CREATE FUNCTION TRG_PM_OPTimeStamp_Update() RETURNS TRIGGER
LANGUAGE plpgsql
AS $$
BEGIN
    NEW.OPTimeStamp := LOCALTIMESTAMP;
    RETURN NEW;
END;
$$;

-- 日报明细：保存（UpdateGroutingDaily）
CREATE TRIGGER TRG_PM_GroutingDailyDetail_Update BEFORE UPDATE ON TP_PM_GroutingDailyDetail
    FOR EACH ROW EXECUTE FUNCTION TRG_PM_OPTimeStamp_Update();

-- 注浆日报的生产员工
CREATE TABLE TP_PM_GroutingProducer (
    ClassesSettingID NUMERIC,
    GroutingDailyID NUMERIC,
    SJobsID NUMERIC,
    StaffCode VARCHAR(50),
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC
);

-- 注浆产品条码
CREATE TABLE TP_PM_GroutingProduct (
    GroutingDailyDetailID NUMERIC NOT NULL,
    BarCode VARCHAR(50),
    AccountID NUMERIC,
    CreateTime DATE,
    CreateUserID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsName VARCHAR(100),
    GroutingDailyID NUMERIC,
    GroutingDate DATE,
    GroutingLineCode VARCHAR(50),
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineName VARCHAR(100),
    GroutingMouldCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingUserID NUMERIC,
    MouldCode VARCHAR(50),
    OPTimeStamp DATE,
    Remarks VARCHAR(2000),
    UpdateTime DATE,
    UpdateUserID NUMERIC
);

-- 在产盘点单
CREATE TABLE TP_PM_InChecked (
    InCheckedID NUMERIC PRIMARY KEY,
    AccountDate DATE,
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    InCheckedNo VARCHAR(50),
    InCheckName VARCHAR(100),
    Remarks VARCHAR(2000),
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 在产盘点明细（InCheckedFlag：0 未盘、1 已盘、2 盘盈、3/9 清除）
CREATE TABLE TP_PM_InCheckedDetail (
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CanManyTimes CHAR(1),
    CheckedDate DATE,
    CheckedUserID NUMERIC,
    CreateUserID NUMERIC,
    DefectFlag CHAR(1),
    GMouldTypeID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GoodsName VARCHAR(100),
    GroutingDailyDetailID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDate DATE,
    GroutingLineCode VARCHAR(50),
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineName VARCHAR(100),
    GroutingMouldCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingUserID NUMERIC,
    InCheckedFlag CHAR(1) DEFAULT '0',
    InCheckedID NUMERIC,
    InCheckedNo VARCHAR(50),
    InScrapFlag CHAR(1) DEFAULT '0',
    IsPublicBody CHAR(1),
    IsReFire CHAR(1),
    IsReworkFlag CHAR(1) DEFAULT '0',
    KilnCarBatchNo VARCHAR(100),
    KilnCarCode VARCHAR(50),
    KilnCarID NUMERIC,
    KilnCarName VARCHAR(100),
    KilnCarPosition NUMERIC,
    KilnCode VARCHAR(50),
    KilnID NUMERIC,
    KilnName VARCHAR(100),
    LogoID NUMERIC,
    ModelType NUMERIC,
    MouldCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureModel NUMERIC,
    ProcedureTime DATE,
    ProductionLineCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineName VARCHAR(100),
    Remarks VARCHAR(2000),
    ReworkProcedureID NUMERIC,
    SpecialRepairFlag CHAR(1),
    UpdateUserID NUMERIC,
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 盘点单的盘点人
CREATE TABLE TP_PM_InCheckedUser (
    InCheckedID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC
);

-- 在产产品（每个在产条码一行）；无列名的 insert 依赖本表列顺序
CREATE TABLE TP_PM_InProduction (
    BarCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineName VARCHAR(100),
    ProcedureModel NUMERIC,
    ModelType NUMERIC,
    ReworkProcedureID NUMERIC,
    IsPublicBody CHAR(1),
    GoodsID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(100),
    UserID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    GroutingDate DATE,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(100),
    GMouldTypeID NUMERIC,
    CanManyTimes CHAR(1),
    GroutingLineDetailID NUMERIC,
    GroutingMouldCode VARCHAR(50),
    MouldCode VARCHAR(50),
    Remarks VARCHAR(2000),
    AccountID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1',
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    IsReFire CHAR(1) DEFAULT '0',
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    DefectFlag CHAR(1),
    GroutingUserID NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingNum NUMERIC,
    KilnID NUMERIC,
    KilnCode VARCHAR(50),
    KilnName VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarCode VARCHAR(50),
    KilnCarName VARCHAR(100),
    KilnCarBatchNo VARCHAR(100),
    KilnCarPosition NUMERIC,
    SpecialRepairFlag CHAR(1),
    FlowProcedureID NUMERIC,
    FlowProcedureTime DATE,
    ProcedureID NUMERIC,
    ProcedureTime DATE,
    ProductionDataID NUMERIC,
    InScrapFlag CHAR(1) DEFAULT '0',
    LogoID NUMERIC,
    IsReworkFlag CHAR(1) DEFAULT '0',
    SemiCheckID NUMERIC
);

-- 在产回收站（报损、半检不合格等离开流程的产品）；无列名的 insert 依赖本表列顺序
CREATE TABLE TP_PM_InProductionTrash (
    BarCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineName VARCHAR(100),
    ProcedureModel NUMERIC,
    ModelType NUMERIC,
    DefectFlag CHAR(1),
    ReworkProcedureID NUMERIC,
    IsPublicBody CHAR(1),
    IsReFire CHAR(1),
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GoodsID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(100),
    UserID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    GroutingDate DATE,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(100),
    GMouldTypeID NUMERIC,
    CanManyTimes CHAR(1),
    GroutingLineDetailID NUMERIC,
    GroutingMouldCode VARCHAR(50),
    MouldCode VARCHAR(50),
    GroutingUserID NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingNum NUMERIC,
    Remarks VARCHAR(2000),
    KilnID NUMERIC,
    KilnCode VARCHAR(50),
    KilnName VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarCode VARCHAR(50),
    KilnCarName VARCHAR(100),
    KilnCarBatchNo VARCHAR(100),
    KilnCarPosition NUMERIC,
    AccountID NUMERIC,
    ValueFlag CHAR(1),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    SpecialRepairFlag CHAR(1),
    FlowProcedureID NUMERIC,
    FlowProcedureTime DATE,
    ProcedureID NUMERIC,
    ProcedureTime DATE,
    ProductionDataID NUMERIC,
    LogoID NUMERIC,
    IsReworkFlag CHAR(1) DEFAULT '0',
    SemiCheckID NUMERIC
);

-- 在产清除暂存（TrashFlag 0 来自在产、1 来自回收站）
CREATE TABLE TP_PM_InProduction_Tmp (
    BarCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineName VARCHAR(100),
    ProcedureModel NUMERIC,
    ModelType NUMERIC,
    ReworkProcedureID NUMERIC,
    IsPublicBody CHAR(1),
    GoodsID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(100),
    UserID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    GroutingDate DATE,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(100),
    GMouldTypeID NUMERIC,
    CanManyTimes CHAR(1),
    GroutingLineDetailID NUMERIC,
    GroutingMouldCode VARCHAR(50),
    MouldCode VARCHAR(50),
    Remarks VARCHAR(2000),
    AccountID NUMERIC,
    ValueFlag CHAR(1),
    CreateTime DATE,
    CreateUserID NUMERIC,
    UpdateTime DATE,
    UpdateUserID NUMERIC,
    OPTimeStamp DATE,
    IsReFire CHAR(1),
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    DefectFlag CHAR(1),
    GroutingUserID NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingNum NUMERIC,
    KilnID NUMERIC,
    KilnCode VARCHAR(50),
    KilnName VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarCode VARCHAR(50),
    KilnCarName VARCHAR(100),
    KilnCarBatchNo VARCHAR(100),
    KilnCarPosition NUMERIC,
    SpecialRepairFlag CHAR(1),
    FlowProcedureID NUMERIC,
    FlowProcedureTime DATE,
    ProcedureID NUMERIC,
    ProcedureTime DATE,
    ProductionDataID NUMERIC,
    TrashFlag CHAR(1) DEFAULT '0',
    DeletedTime DATE DEFAULT sysdate(),
    LogoID NUMERIC,
    IsReworkFlag CHAR(1) DEFAULT '0',
    SemiCheckID NUMERIC,
    DeletedUserID NUMERIC,
    DeletedUserCode VARCHAR(50)
);

-- 窑车状态履历
CREATE TABLE TP_PM_KilnCarData (
    KilnCarDataID NUMERIC PRIMARY KEY DEFAULT nextval('SEQ_PM_KilnCarData_ID'),
    AccountDate DATE,
    AccountID NUMERIC,
    ClassesSettingID NUMERIC,
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    IntoKilnTime DATE,
    KilnCarBatchNo VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarStatus NUMERIC,
    KilnID NUMERIC,
    LoadingTime DATE,
    ModelType NUMERIC,
    OutKilnTime DATE,
    PieceType VARCHAR(50),
    ProcedureCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureModel NUMERIC,
    ProcedureName VARCHAR(100),
    ProductionLineID NUMERIC,
    Remarks VARCHAR(2000),
    UnloadingTime DATE,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    UserName VARCHAR(50),
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 窑车上的产品
CREATE TABLE TP_PM_KilnCarGoods (
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    GoodsID NUMERIC,
    KilnCarBatchNo VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarPosition NUMERIC,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    UserName VARCHAR(50),
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 窑车作业的生产员工
CREATE TABLE TP_PM_KilnCarProducer (
    ClassesSettingID NUMERIC,
    KilnCarDataID NUMERIC,
    SJobsID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC
);

-- 窑车当前状态
CREATE TABLE TP_PM_KilnCarStatus (
    KilnCarID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    IntoKilnTime DATE,
    KilnCarBatchNo VARCHAR(100),
    KilnCarStatus NUMERIC,
    KilnID NUMERIC,
    LoadingTime DATE,
    ModelType NUMERIC,
    OutKilnTime DATE,
    PieceType VARCHAR(50),
    ProcedureCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureModel NUMERIC,
    ProcedureName VARCHAR(100),
    ProductionLineID NUMERIC,
    UnloadingTime DATE,
    UpdateUserID NUMERIC
);

-- 条码商标变更记录
CREATE TABLE TP_PM_LogoChangedRecord (
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateTime DATE,
    CreateUserID NUMERIC,
    NewLogoID NUMERIC,
    OldLogoID NUMERIC,
    ProcedureID NUMERIC,
    Remarks VARCHAR(2000)
);

-- 生产订单
CREATE TABLE TP_PM_Order (
    OrderID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    CreateTime DATE,
    CreateUserID NUMERIC,
    OrderDate DATE,
    OrderNo VARCHAR(50),
    Remarks VARCHAR(2000),
    UpdateTime DATE,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1)
);

-- 生产数据的生产员工
CREATE TABLE TP_PM_Producer (
    ProductionDataID NUMERIC,
    SJobsID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC
);

-- 生产数据（全部历史）
CREATE TABLE TP_PM_ProductionData (
    ProductionDataID NUMERIC PRIMARY KEY DEFAULT nextval('SEQ_PM_ProductionData_ID'),
    BarCode VARCHAR(50),
    CentralizedBatchNo VARCHAR(100),
    ProductionLineID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineName VARCHAR(100),
    ProcedureID NUMERIC,
    ProcedureCode VARCHAR(50),
    ProcedureName VARCHAR(100),
    ProcedureModel NUMERIC,
    ModelType NUMERIC,
    PieceType VARCHAR(50),
    IsReworked CHAR(1),
    NodeType NUMERIC,
    IsPublicBody CHAR(1),
    IsReFire CHAR(1),
    OrganizationID NUMERIC,
    GoodsID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(100),
    UserID NUMERIC,
    UserCode VARCHAR(50),
    UserName VARCHAR(50),
    KilnID NUMERIC,
    KilnCode VARCHAR(50),
    KilnName VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarCode VARCHAR(50),
    KilnCarName VARCHAR(100),
    KilnCarBatchNo VARCHAR(100),
    KilnCarPosition NUMERIC,
    ReworkProcedureID NUMERIC,
    ReworkProcedureCode VARCHAR(50),
    ReworkProcedureName VARCHAR(100),
    Remarks VARCHAR(2000),
    AccountDate DATE,
    SettlementFlag CHAR(1) DEFAULT '0',
    AccountID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1',
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GroutingDate DATE,
    GroutingMouldCode VARCHAR(50),
    MouldCode VARCHAR(50),
    GroutingUserID NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(100),
    GMouldTypeID NUMERIC,
    CanManyTimes CHAR(1),
    GroutingLineDetailID NUMERIC,
    SpecialRepairFlag CHAR(1),
    ClassesSettingID NUMERIC,
    LogoID NUMERIC,
    BackOutTime DATE,
    BackOutUserID NUMERIC,
    BackOutUserCode VARCHAR(50),
    CheckTime DATE,
    DefectFlag CHAR(1),
    IsScrap CHAR(1),
    GoodsGrade NUMERIC
);

-- 在产生产数据（工序扫描记录）；无列名的 insert 依赖本表列顺序
CREATE TABLE TP_PM_ProductionDataIn (
    ProductionDataID NUMERIC PRIMARY KEY,
    BarCode VARCHAR(50),
    CentralizedBatchNo VARCHAR(100),
    ProductionLineID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineName VARCHAR(100),
    ProcedureID NUMERIC,
    ProcedureCode VARCHAR(50),
    ProcedureName VARCHAR(100),
    ProcedureModel NUMERIC,
    ModelType NUMERIC,
    PieceType VARCHAR(50),
    IsReworked CHAR(1),
    NodeType NUMERIC,
    IsPublicBody CHAR(1),
    IsReFire CHAR(1),
    OrganizationID NUMERIC,
    GoodsID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsName VARCHAR(100),
    UserID NUMERIC,
    UserCode VARCHAR(50),
    UserName VARCHAR(50),
    KilnID NUMERIC,
    KilnCode VARCHAR(50),
    KilnName VARCHAR(100),
    KilnCarID NUMERIC,
    KilnCarCode VARCHAR(50),
    KilnCarName VARCHAR(100),
    KilnCarBatchNo VARCHAR(100),
    KilnCarPosition NUMERIC,
    ReworkProcedureID NUMERIC,
    ReworkProcedureCode VARCHAR(50),
    ReworkProcedureName VARCHAR(100),
    Remarks VARCHAR(2000),
    AccountDate DATE,
    SettlementFlag CHAR(1) DEFAULT '0',
    AccountID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1',
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GroutingDate DATE,
    GroutingMouldCode VARCHAR(50),
    MouldCode VARCHAR(50),
    GroutingUserID NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineCode VARCHAR(50),
    GroutingLineName VARCHAR(100),
    GMouldTypeID NUMERIC,
    CanManyTimes CHAR(1),
    GroutingLineDetailID NUMERIC,
    SpecialRepairFlag CHAR(1),
    ClassesSettingID NUMERIC,
    TriggerFlag CHAR(1),
    LogoID NUMERIC,
    BackOutTime DATE,
    BackOutUserID NUMERIC,
    BackOutUserCode VARCHAR(50),
    CheckTime DATE
);

-- 挂起的产品
CREATE TABLE TP_PM_ProductSuspend (
    GroutingDailyDetailID NUMERIC
);

-- 员工计件奖罚
CREATE TABLE TP_PM_ProgressRAP (
    RAPID NUMERIC PRIMARY KEY,
    AccountDate DATE,
    AccountID NUMERIC,
    AuditlDate DATE,
    Auditor NUMERIC,
    AuditStatus NUMERIC,
    CreateUserID NUMERIC,
    OPTimeStamp TIMESTAMP DEFAULT sysdate(),
    RAPAmount NUMERIC,
    RAPDate DATE,
    RAPType NUMERIC,
    Reason VARCHAR(500),
    Remarks VARCHAR(2000),
    SettlementFlag CHAR(1) DEFAULT '0',
    StaffID NUMERIC,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 报损责任工序
CREATE TABLE TP_PM_ResponProcedure (
    ResponProcedureID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    ProcedureCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureName VARCHAR(100),
    ProductionDataID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineName VARCHAR(100),
    Remarks VARCHAR(2000),
    ScrapProductID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    UserName VARCHAR(50),
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 半成品检验缺陷责任员工
CREATE TABLE TP_PM_SCDefectResponsible (
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    SemiCheckDefectID NUMERIC,
    SemiCheckID NUMERIC,
    SJobsID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 报损/次品/半检不合格产品
CREATE TABLE TP_PM_ScrapProduct (
    ScrapProductID NUMERIC PRIMARY KEY,
    AccountDate DATE,
    AccountID NUMERIC,
    AuditDate DATE,
    AuditOpinion VARCHAR(500),
    Auditor NUMERIC,
    AuditStatus NUMERIC,
    BackOutTime DATE,
    BarCode VARCHAR(50),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    GMouldTypeID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GoodsName VARCHAR(100),
    GroutingDailyDetailID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDate DATE,
    GroutingLineCode VARCHAR(50),
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineName VARCHAR(100),
    GroutingMouldCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingUserID NUMERIC,
    IsPublicBody CHAR(1),
    IsReFire CHAR(1),
    KilnCarBatchNo VARCHAR(100),
    KilnCarCode VARCHAR(50),
    KilnCarID NUMERIC,
    KilnCarName VARCHAR(100),
    KilnCarPosition NUMERIC,
    KilnCode VARCHAR(50),
    KilnID NUMERIC,
    KilnName VARCHAR(100),
    LogoID NUMERIC,
    MouldCode VARCHAR(50),
    OPTimeStamp TIMESTAMP DEFAULT LOCALTIMESTAMP,
    ProcedureCode VARCHAR(50),
    ProcedureID NUMERIC,
    ProcedureName VARCHAR(100),
    ProductionDataID NUMERIC,
    ProductionLineCode VARCHAR(50),
    ProductionLineID NUMERIC,
    ProductionLineName VARCHAR(100),
    RecyclingFlag CHAR(1) DEFAULT '0',
    RecyclingTime DATE,
    RecyclingUserCode VARCHAR(50),
    RecyclingUserID NUMERIC,
    Remarks VARCHAR(2000),
    ResponProcedureProcedureID NUMERIC,
    ResponsibleUserCode VARCHAR(50),
    ResponsibleUserID NUMERIC,
    ResponType CHAR(1),
    Rreason VARCHAR(500),
    ScrapDate DATE,
    ScrapFine NUMERIC,
    ScrapType NUMERIC DEFAULT 0,
    SettlementFlag CHAR(1) DEFAULT '0',
    SpecialRepairFlag CHAR(1),
    SpecialRepairTime DATE,
    SpecialRepairUserCode VARCHAR(50),
    SpecialRepairUserID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 报损责任员工
CREATE TABLE TP_PM_ScrapResponsible (
    ResponsibleID NUMERIC PRIMARY KEY DEFAULT nextval('SEQ_PM_ScrapResponsible_ID'),
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    ResponProcedureID NUMERIC,
    ResponType CHAR(1),
    ScrapFine NUMERIC,
    ScrapProductID NUMERIC,
    SJobsID NUMERIC,
    StaffID NUMERIC,
    StaffStatus NUMERIC,
    UJobsID NUMERIC,
    UpdateTime DATE DEFAULT sysdate(),
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 半成品检验
CREATE TABLE TP_PM_SemiCheck (
    SemiCheckID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    BackOutFlag CHAR(1) DEFAULT '0',
    BackOutTime DATE,
    BackOutUserCode VARCHAR(50),
    BackOutUserID NUMERIC,
    BarCode VARCHAR(50),
    CanManyTimes CHAR(1),
    CreateTime DATE DEFAULT sysdate(),
    CreateUserID NUMERIC,
    GMouldTypeID NUMERIC,
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsLevelID NUMERIC,
    GoodsLevelTypeID NUMERIC,
    GroutingDailyDetailID NUMERIC,
    GroutingDailyID NUMERIC,
    GroutingDate DATE,
    GroutingLineCode VARCHAR(50),
    GroutingLineDetailID NUMERIC,
    GroutingLineID NUMERIC,
    GroutingLineName VARCHAR(100),
    GroutingMouldCode VARCHAR(50),
    GroutingNum NUMERIC,
    GroutingUserCode VARCHAR(50),
    GroutingUserID NUMERIC,
    IsPublicBody CHAR(1),
    LogoID NUMERIC,
    ModelType NUMERIC,
    MouldCode VARCHAR(50),
    OrganizationID NUMERIC,
    ProcedureID NUMERIC,
    ProcedureModel NUMERIC,
    ProcedureTime DATE,
    ProductionDataID NUMERIC,
    ProductionLineID NUMERIC,
    Remarks VARCHAR(2000),
    ReSemiCheckTime DATE,
    ReSemiCheckType NUMERIC DEFAULT 0,
    ReSemiCheckUserCode VARCHAR(50),
    ReSemiCheckUserID NUMERIC,
    ReworkProcedureCode VARCHAR(50),
    ReworkProcedureID NUMERIC,
    ReworkUserCode VARCHAR(50),
    ReworkUserID NUMERIC,
    SemiCheckTime DATE,
    SemiCheckType NUMERIC,
    SemiCheckUserCode VARCHAR(50),
    SemiCheckUserID NUMERIC,
    SpecialRepairFlag CHAR(1),
    UpdateUserID NUMERIC,
    UserCode VARCHAR(50),
    UserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 半成品检验缺陷
CREATE TABLE TP_PM_SemiCheckDefect (
    SemiCheckDefectID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    DefectCode VARCHAR(50),
    DefectID NUMERIC,
    DefectName VARCHAR(100),
    DefectPositionCode VARCHAR(50),
    DefectPositionID NUMERIC,
    DefectPositionName VARCHAR(100),
    DefectProcedureID NUMERIC,
    DefectProductionDataID NUMERIC,
    DefectUserCode VARCHAR(50),
    DefectUserID NUMERIC,
    Remarks VARCHAR(2000),
    ScrapResponFlag CHAR(1),
    SemiCheckID NUMERIC,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1) DEFAULT '1'
);

-- 半成品测试
CREATE TABLE TP_PM_SemiTest (
    SemiTestID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    AuditlDate DATE,
    Auditor NUMERIC,
    AuditStatus NUMERIC,
    CreateUserID NUMERIC,
    OPTimeStamp DATE DEFAULT sysdate(),
    Remarks VARCHAR(2000),
    SemiTestType NUMERIC,
    TestDate DATE,
    TestUserID NUMERIC,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1)
);

-- 半成品测试缺陷
CREATE TABLE TP_PM_SemiTestDefect (
    SemiTestDefectID NUMERIC PRIMARY KEY DEFAULT nextval('SEQ_PM_SemiTestDefect_ID'),
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    DefectID NUMERIC,
    DefectNum NUMERIC,
    DefectPositionID NUMERIC,
    SemiTestDate DATE,
    SemiTestDetailID NUMERIC,
    SemiTestID NUMERIC,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1)
);

-- 半成品测试明细
CREATE TABLE TP_PM_SemiTestDetail (
    SemiTestDetailID NUMERIC PRIMARY KEY,
    AccountID NUMERIC,
    CreateUserID NUMERIC,
    Feedback VARCHAR(500),
    GoodsCode VARCHAR(50),
    GoodsID NUMERIC,
    GoodsName VARCHAR(100),
    GroutingUserID NUMERIC,
    ScrapNum NUMERIC,
    ScrapReason VARCHAR(500),
    SemiTestDate DATE,
    SemiTestID NUMERIC,
    TestNum NUMERIC,
    UpdateUserID NUMERIC,
    ValueFlag CHAR(1)
);

-- 半成品测试明细的成型员工
CREATE TABLE TP_PM_SemiTestGStaff (
    SemiTestDetailID NUMERIC,
    StaffID NUMERIC
);

-- 半成品测试的测试员工
CREATE TABLE TP_PM_SemiTestStaff (
    SemiTestID NUMERIC,
    StaffID NUMERIC
);

-- 已用条码（BarCodeStatus：1 在产、2 被替换、3/4 报损、-1 无效）
CREATE TABLE TP_PM_UsedBarCode (
    AccountID NUMERIC,
    BarCode VARCHAR(50),
    BarCodeStatus NUMERIC DEFAULT 1,
    CreateUserID NUMERIC,
    GroutingDailyDetailID NUMERIC
);

-- 系统功能
CREATE TABLE TP_SYS_Function (
    ButtonName VARCHAR(100),
    FormName VARCHAR(100),
    FullName VARCHAR(200),
    FunctionButtonFlag CHAR(1),
    FunctionCode VARCHAR(50),
    FunctionFlag CHAR(1),
    FunctionLevel NUMERIC,
    FunctionName VARCHAR(100),
    ValueFlag CHAR(1)
);

-- 模具状态（系统）
CREATE TABLE TP_SYS_GMouldStatus (
    GMouldStatusID NUMERIC PRIMARY KEY,
    GMouldStatusName VARCHAR(100)
);

-- 产品等级类别（系统）
CREATE TABLE TP_SYS_GoodsLevelType (
    GoodsLevelTypeID NUMERIC PRIMARY KEY,
    GoodsLevelTypeName VARCHAR(100)
);

-- 工序模型类别（系统，对应 ModelType）
CREATE TABLE TP_SYS_ProcedureModelType (
    ProcedureModelTypeID NUMERIC PRIMARY KEY
);

-- 半检复检结果类别（系统）
CREATE TABLE TP_SYS_ReSemiCheckType (
    ReSemiCheckTypeID NUMERIC PRIMARY KEY,
    ReSemiCheckTypeName VARCHAR(100)
);

-- 半检结果类别（系统）
CREATE TABLE TP_SYS_SemiCheckType (
    SemiCheckTypeID NUMERIC PRIMARY KEY,
    SemiCheckTypeName VARCHAR(100)
);

-- 已传 SAP 的产成品
CREATE TABLE TSAP_LANDETRA_FinishedProduct (
    BarCode VARCHAR(50)
);

-- 帐务日期（生产日）：帐套的一天从系统参数 S_CMN_001（换日时刻，'HH24:MI[:SS]' 或整点小时数，
-- 未设时取 SettingDefaultValues，都没有时为 00:00）开始，到次日同一时刻结束；返回不带时间的日期。
-- 班次按 AccountDate 相等匹配，注浆日期早于它即为补录，所以结果只到日。
CREATE FUNCTION FUN_CMN_GetAccountDate(in_AccountID NUMERIC)
RETURNS DATE
LANGUAGE plpgsql STABLE
SET search_path = public, oracle, pg_catalog
AS $$
DECLARE
    v_Setting VARCHAR;
    v_Offset INTERVAL := INTERVAL '0';
BEGIN
    SELECT btrim(NVL(s.SettingValue, s.SettingDefaultValues))
      INTO v_Setting
      FROM TP_MST_SystemSetting s
     WHERE s.AccountID = in_AccountID
       AND s.SettingCode = 'S_CMN_001'
     LIMIT 1;
    IF v_Setting ~ '^[0-9]{1,2}$' THEN
        v_Offset := make_interval(hours => v_Setting::INTEGER);
    ELSIF v_Setting ~ '^[0-9]{1,2}:[0-9]{2}(:[0-9]{2})?$' THEN
        v_Offset := v_Setting::INTERVAL;
    END IF;
    RETURN date_trunc('day', sysdate()::TIMESTAMP - v_Offset)::DATE;
END;
$$;

-- 条码转换：去掉扫描值里的空白，确认它是本帐套有效（未取消）的注浆条码（注浆日报明细上的条码）后
-- 原样返回；不是时返回 NULL，调用方把 NULL（空串）当作无效条码。第二个参数（工序）调用方都传 NULL。
CREATE FUNCTION FUN_CMN_GetBarCode(in_BarCode VARCHAR, in_ProcedureID NUMERIC, in_AccountID NUMERIC)
RETURNS VARCHAR
LANGUAGE plpgsql STABLE
SET search_path = public, oracle, pg_catalog
AS $$
DECLARE
    v_BarCode VARCHAR;
BEGIN
    v_BarCode := regexp_replace(in_BarCode, '\s', '', 'g');
    IF v_BarCode IS NULL OR v_BarCode = '' THEN
        RETURN NULL;
    END IF;
    IF EXISTS (SELECT 1
                 FROM TP_PM_GroutingDailyDetail gdd
                WHERE gdd.BarCode = v_BarCode
                  AND gdd.AccountID = in_AccountID
                  AND gdd.ValueFlag = '1') THEN
        RETURN v_BarCode;
    END IF;
    RETURN NULL;
END;
$$;

-- 以下触发器代替 Oracle 库里的同名功能（C# 只写在产生产数据、注浆产品与已用条码，随后即读生产数据
-- 与明细上的条码）。

-- 在产生产数据写入时记入生产数据（TriggerFlag 为 1 的是从生产数据恢复来的，不再记入）
CREATE FUNCTION TRG_PM_ProductionDataIn_Insert() RETURNS TRIGGER
LANGUAGE plpgsql
AS $$
BEGIN
    INSERT INTO TP_PM_ProductionData (ProductionDataID, BarCode, CentralizedBatchNo, ProductionLineID, ProductionLineCode,
        ProductionLineName, ProcedureID, ProcedureCode, ProcedureName, ProcedureModel, ModelType, PieceType, IsReworked,
        NodeType, IsPublicBody, IsReFire, OrganizationID, GoodsID, GoodsCode, GoodsName, UserID, UserCode, UserName,
        KilnID, KilnCode, KilnName, KilnCarID, KilnCarCode, KilnCarName, KilnCarBatchNo, KilnCarPosition,
        ReworkProcedureID, ReworkProcedureCode, ReworkProcedureName, Remarks, AccountDate, SettlementFlag, AccountID,
        ValueFlag, CreateTime, CreateUserID, UpdateTime, UpdateUserID, OPTimeStamp, GoodsLevelID, GoodsLevelTypeID,
        GroutingDate, GroutingMouldCode, MouldCode, GroutingUserID, GroutingUserCode, GroutingNum, GroutingDailyID,
        GroutingDailyDetailID, GroutingLineID, GroutingLineCode, GroutingLineName, GMouldTypeID, CanManyTimes,
        GroutingLineDetailID, SpecialRepairFlag, ClassesSettingID, LogoID, BackOutTime, BackOutUserID, BackOutUserCode,
        CheckTime)
    VALUES (NEW.ProductionDataID, NEW.BarCode, NEW.CentralizedBatchNo, NEW.ProductionLineID, NEW.ProductionLineCode,
        NEW.ProductionLineName, NEW.ProcedureID, NEW.ProcedureCode, NEW.ProcedureName, NEW.ProcedureModel, NEW.ModelType,
        NEW.PieceType, NEW.IsReworked, NEW.NodeType, NEW.IsPublicBody, NEW.IsReFire, NEW.OrganizationID, NEW.GoodsID,
        NEW.GoodsCode, NEW.GoodsName, NEW.UserID, NEW.UserCode, NEW.UserName, NEW.KilnID, NEW.KilnCode, NEW.KilnName,
        NEW.KilnCarID, NEW.KilnCarCode, NEW.KilnCarName, NEW.KilnCarBatchNo, NEW.KilnCarPosition, NEW.ReworkProcedureID,
        NEW.ReworkProcedureCode, NEW.ReworkProcedureName, NEW.Remarks, NEW.AccountDate, NEW.SettlementFlag, NEW.AccountID,
        NEW.ValueFlag, NEW.CreateTime, NEW.CreateUserID, NEW.UpdateTime, NEW.UpdateUserID, NEW.OPTimeStamp,
        NEW.GoodsLevelID, NEW.GoodsLevelTypeID, NEW.GroutingDate, NEW.GroutingMouldCode, NEW.MouldCode,
        NEW.GroutingUserID, NEW.GroutingUserCode, NEW.GroutingNum, NEW.GroutingDailyID, NEW.GroutingDailyDetailID,
        NEW.GroutingLineID, NEW.GroutingLineCode, NEW.GroutingLineName, NEW.GMouldTypeID, NEW.CanManyTimes,
        NEW.GroutingLineDetailID, NEW.SpecialRepairFlag, NEW.ClassesSettingID, NEW.LogoID, NEW.BackOutTime,
        NEW.BackOutUserID, NEW.BackOutUserCode, NEW.CheckTime)
    ON CONFLICT (ProductionDataID) DO NOTHING;
    RETURN NULL;
END;
$$;

CREATE TRIGGER TRG_PM_ProductionDataIn_Insert AFTER INSERT ON TP_PM_ProductionDataIn
    FOR EACH ROW WHEN (NEW.TriggerFlag IS DISTINCT FROM '1')
    EXECUTE FUNCTION TRG_PM_ProductionDataIn_Insert();

-- 注浆产品生成条码时把条码记到注浆日报明细上
CREATE FUNCTION TRG_PM_GroutingProduct_Insert() RETURNS TRIGGER
LANGUAGE plpgsql
AS $$
BEGIN
    UPDATE TP_PM_GroutingDailyDetail
       SET BarCode = NEW.BarCode
     WHERE GroutingDailyDetailID = NEW.GroutingDailyDetailID;
    RETURN NULL;
END;
$$;

CREATE TRIGGER TRG_PM_GroutingProduct_Insert AFTER INSERT ON TP_PM_GroutingProduct
    FOR EACH ROW EXECUTE FUNCTION TRG_PM_GroutingProduct_Insert();

-- 已用条码记下它所属的注浆日报明细（同一事务里先写的注浆产品）
CREATE FUNCTION TRG_PM_UsedBarCode_Insert() RETURNS TRIGGER
LANGUAGE plpgsql
AS $$
BEGIN
    IF NEW.GroutingDailyDetailID IS NULL THEN
        SELECT max(gp.GroutingDailyDetailID)
          INTO NEW.GroutingDailyDetailID
          FROM TP_PM_GroutingProduct gp
         WHERE gp.BarCode = NEW.BarCode;
    END IF;
    RETURN NEW;
END;
$$;

CREATE TRIGGER TRG_PM_UsedBarCode_Insert BEFORE INSERT ON TP_PM_UsedBarCode
    FOR EACH ROW EXECUTE FUNCTION TRG_PM_UsedBarCode_Insert();

-- Job: temperature and humidity records
-- 温湿度记录（本人所记）：In_RecordID 取一条记录；In_InsertTime 取同一统一时间录入的整表记录；
-- In_PurviewType 给出时只取该权限类型下用户可见的温湿度计（PurviewID 为 -1 表示全部）。
CREATE OR REPLACE PROCEDURE PRO_PM_GetCelsiusRecord(
    In_RecordID NUMERIC, In_PurviewType NUMERIC, In_AccountID NUMERIC, In_ThermometerID NUMERIC,
    In_ThermometerCode VARCHAR, In_RecorderID NUMERIC, In_RecordDateS DATE, In_RecordDateE DATE,
    In_Remarks VARCHAR, In_ManagerName VARCHAR, In_InsertTime DATE, INOUT Out_Result REFCURSOR)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN Out_Result FOR
    SELECT cr.RecordID, cr.ThermometerID, t.ThermometerCode, t.ManagerName, cr.RecordDate,
           cr.Celsius, cr.Humidity, cr.Remarks, cr.RecorderID, u.UserName AS RecorderName
      FROM TP_PM_CelsiusRecord cr
     INNER JOIN TP_MST_Thermometer t ON t.ThermometerID = cr.ThermometerID
      LEFT JOIN TP_MST_User u ON u.UserID = cr.RecorderID
     WHERE cr.AccountID = In_AccountID
       AND cr.ValueFlag = '1'
       AND cr.RecorderID = In_RecorderID
       AND (In_RecordID IS NULL OR cr.RecordID = In_RecordID)
       AND (In_ThermometerID IS NULL OR cr.ThermometerID = In_ThermometerID)
       AND (In_ThermometerCode IS NULL OR t.ThermometerCode LIKE '%' || In_ThermometerCode || '%')
       AND (In_RecordDateS IS NULL OR cr.RecordDate >= In_RecordDateS)
       AND (In_RecordDateE IS NULL OR cr.RecordDate < trunc(In_RecordDateE) + 1)
       AND (In_Remarks IS NULL OR cr.Remarks LIKE '%' || In_Remarks || '%')
       AND (In_ManagerName IS NULL OR t.ManagerName LIKE '%' || In_ManagerName || '%')
       AND (In_InsertTime IS NULL OR cr.RecordDate = In_InsertTime)
       AND (In_PurviewType IS NULL OR EXISTS (SELECT 1 FROM TP_MST_UserPurview up
             WHERE up.UserID = In_RecorderID AND up.PurviewType = In_PurviewType
               AND (up.PurviewID = -1 OR up.PurviewID = cr.ThermometerID)))
     ORDER BY cr.RecordDate DESC, t.ThermometerCode;
END;
$$;

-- 温湿度记录查看（帐套内全部记录人）：只查最近 In_Days 天的记录（In_Days 为空则不限天数）。
CREATE OR REPLACE PROCEDURE PRO_PM_GetCelsiusRecordView(
    In_AccountID NUMERIC, In_LookerID NUMERIC, In_ThermometerCode VARCHAR, In_RecordDateS DATE,
    In_RecordDateE DATE, In_Remarks VARCHAR, In_Days VARCHAR, INOUT Out_Result REFCURSOR)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN Out_Result FOR
    SELECT cr.RecordID, t.ThermometerCode, t.ManagerName, cr.RecordDate, cr.Celsius, cr.Humidity,
           cr.Remarks, u.UserName AS RecorderName
      FROM TP_PM_CelsiusRecord cr
     INNER JOIN TP_MST_Thermometer t ON t.ThermometerID = cr.ThermometerID
      LEFT JOIN TP_MST_User u ON u.UserID = cr.RecorderID
     WHERE cr.AccountID = In_AccountID
       AND cr.ValueFlag = '1'
       AND (In_Days IS NULL OR cr.RecordDate >= trunc(sysdate()) - to_number(In_Days))
       AND (In_ThermometerCode IS NULL OR t.ThermometerCode LIKE '%' || In_ThermometerCode || '%')
       AND (In_RecordDateS IS NULL OR cr.RecordDate >= In_RecordDateS)
       AND (In_RecordDateE IS NULL OR cr.RecordDate < trunc(In_RecordDateE) + 1)
       AND (In_Remarks IS NULL OR cr.Remarks LIKE '%' || In_Remarks || '%')
     ORDER BY t.ThermometerCode, cr.RecordDate DESC;
END;
$$;

-- Job: piece-rate (RAP) records
-- 管理员查询个人工资报表（员工进度奖惩）：条件为空则不作筛选；in_sIDList 为逗号分隔的 RAPID 列表。
CREATE OR REPLACE PROCEDURE PRO_PM_StaffProgressRAP(
    in_accountID NUMERIC, in_staffID NUMERIC, in_rapType NUMERIC, in_startRAPDate DATE,
    in_endRAPDate DATE, in_startRAPAmount NUMERIC, in_endRAPAmount NUMERIC, in_auditStatus NUMERIC,
    in_settlementFlag CHAR, in_valueFlag CHAR, in_sIDList VARCHAR, INOUT out_result REFCURSOR)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN out_result FOR
    SELECT r.RAPID, r.StaffID, s.StaffCode, s.StaffName, r.RAPType, r.Reason, r.RAPDate, r.RAPAmount,
           r.Remarks, r.AuditStatus, r.Auditor, au.UserName AS AuditorName, r.AuditlDate, r.AccountDate,
           r.SettlementFlag, r.ValueFlag, r.OPTimeStamp
      FROM TP_PM_ProgressRAP r
      LEFT JOIN TP_HR_Staff s ON s.StaffID = r.StaffID
      LEFT JOIN TP_MST_User au ON au.UserID = r.Auditor
     WHERE r.AccountID = in_accountID
       AND (in_staffID IS NULL OR r.StaffID = in_staffID)
       AND (in_rapType IS NULL OR r.RAPType = in_rapType)
       AND (in_startRAPDate IS NULL OR r.RAPDate >= trunc(in_startRAPDate))
       AND (in_endRAPDate IS NULL OR r.RAPDate < trunc(in_endRAPDate) + 1)
       AND (in_startRAPAmount IS NULL OR r.RAPAmount >= in_startRAPAmount)
       AND (in_endRAPAmount IS NULL OR r.RAPAmount <= in_endRAPAmount)
       AND (in_auditStatus IS NULL OR r.AuditStatus = in_auditStatus)
       AND (in_settlementFlag IS NULL OR r.SettlementFlag = in_settlementFlag)
       AND (in_valueFlag IS NULL OR r.ValueFlag = in_valueFlag)
       AND (in_sIDList IS NULL OR r.RAPID = ANY (string_to_array(in_sIDList, ',')::NUMERIC[]))
     ORDER BY r.RAPDate, r.RAPID;
END;
$$;

-- 每次修改时更新时间戳，保存、审核时按读取时的 OPTimeStamp 识别他人已改过的记录
CREATE TRIGGER TRG_PM_ProgressRAP_Update BEFORE UPDATE ON TP_PM_ProgressRAP
    FOR EACH ROW EXECUTE FUNCTION TRG_PM_OPTimeStamp_Update();

-- Job: production scanning at a step, desktop and PDA
-- 工序信息（按工序ID，含生产线编码、名称），列名与 ProcedureEntity 属性一致
CREATE OR REPLACE PROCEDURE pro_pm_searchProcedurbyID(in_procedureID NUMERIC, INOUT out_result refcursor)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN out_result FOR
        SELECT p.ProcedureID, p.ProcedureCode, p.ProcedureName, p.ProcedureModel, p.ModelType, p.NodeType,
               p.CollectType, p.DeliverType, p.PieceType, p.IsSpecialRework, p.OrganizationID, p.ProductionLineID,
               l.ProductionLineCode AS ProductionlineCode, l.ProductionLineName AS ProductionlineName
          FROM TP_PC_Procedure p
          LEFT JOIN TP_PC_ProductionLine l ON l.ProductionLineID = p.ProductionLineID
         WHERE p.ProcedureID = in_procedureID;
END;
$$;

-- 用户是否为工序的生产工号：是则返回一行
CREATE OR REPLACE PROCEDURE pro_pm_DecideUserInProcedure(in_procedureID NUMERIC, in_userID NUMERIC,
    INOUT out_result refcursor)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN out_result FOR
        SELECT pu.ProcedureID, u.UserID, u.UserCode, u.UserName
          FROM TP_PC_ProcedureUser pu
         INNER JOIN TP_MST_User u ON u.UserID = pu.UserID
         WHERE pu.ProcedureID = in_procedureID AND pu.UserID = in_userID;
END;
$$;

-- 条码能否经过工序。out_errMsg 为空时可经过；out_errMsg_Status：空 = 由上一工序直接到达，
-- '1' = 跳过了中间工序到达（调用方记漏扫），'0' = 不可经过（out_errMsg 为原因，换行写作 \n\r）
CREATE OR REPLACE PROCEDURE PRO_PM_CheckBarcode(in_procedureid NUMERIC, in_barcode VARCHAR,
    INOUT out_errMsg VARCHAR, INOUT out_goodsID NUMERIC, INOUT out_goodsCode VARCHAR, INOUT out_goodsName VARCHAR,
    INOUT out_groutingUserCode VARCHAR, INOUT out_errMsg_Status VARCHAR)
LANGUAGE plpgsql
AS $$
DECLARE
    v_proc TP_PC_Procedure%ROWTYPE;
    v_in TP_PM_InProduction%ROWTYPE;
    v_flowCode VARCHAR;
    v_flowName VARCHAR;
BEGIN
    out_errMsg := NULL;
    out_errMsg_Status := NULL;
    SELECT * INTO v_proc FROM TP_PC_Procedure WHERE ProcedureID = in_procedureid AND ValueFlag = '1';
    IF NOT FOUND THEN
        out_errMsg := '工序不存在或已停用';
        out_errMsg_Status := '0';
        RETURN;
    END IF;

    SELECT * INTO v_in FROM TP_PM_InProduction WHERE BarCode = in_barcode;
    IF FOUND THEN
        out_goodsID := v_in.GoodsID;
        out_goodsCode := v_in.GoodsCode;
        out_goodsName := v_in.GoodsName;
        out_groutingUserCode := v_in.GroutingUserCode;
    ELSE
        -- 开始工序：注浆后尚未开始生产的条码取注浆日报明细；已完成生产或已报损的不可经过
        SELECT d.GoodsID, d.GoodsCode, d.GoodsName, d.UserCode
          INTO out_goodsID, out_goodsCode, out_goodsName, out_groutingUserCode
          FROM TP_PM_GroutingDailyDetail d
         WHERE d.BarCode = in_barcode AND d.ValueFlag = '1'
         LIMIT 1;
        IF NOT FOUND THEN
            out_errMsg := '条码[' || in_barcode || ']不存在';
            out_errMsg_Status := '0';
            RETURN;
        END IF;
        IF v_proc.NodeType <> 1 OR EXISTS (SELECT 1 FROM TP_PM_FinishedProduct WHERE BarCode = in_barcode)
           OR EXISTS (SELECT 1 FROM TP_PM_InProductionTrash WHERE BarCode = in_barcode) THEN
            IF EXISTS (SELECT 1 FROM TP_PM_FinishedProduct WHERE BarCode = in_barcode) THEN
                out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：产品已完成生产';
            ELSE
                out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：产品不在生产中';
            END IF;
            out_errMsg_Status := '0';
            RETURN;
        END IF;
    END IF;

    IF NOT EXISTS (SELECT 1 FROM TP_PC_ProcedureGoods WHERE GoodsID = out_goodsID AND ProcedureID = in_procedureid) THEN
        out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：条码对应的产品编码[' || out_goodsCode
            || ']没有在该工序中配置';
        out_errMsg_Status := '0';
        RETURN;
    END IF;

    IF v_in.BarCode IS NULL THEN
        RETURN;
    END IF;

    -- 返修品只能到返修工序
    IF v_in.ReworkProcedureID IS NOT NULL AND v_in.ReworkProcedureID <> 0 THEN
        IF v_in.ReworkProcedureID <> in_procedureid THEN
            SELECT ProcedureCode, ProcedureName INTO v_flowCode, v_flowName
              FROM TP_PC_Procedure WHERE ProcedureID = v_in.ReworkProcedureID;
            out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：产品需到返修工序[' || v_flowCode || ' '
                || v_flowName || ']';
            out_errMsg_Status := '0';
        END IF;
        RETURN;
    END IF;

    -- 上一工序之后直接可到：正常经过
    IF EXISTS (SELECT 1 FROM TP_PC_ProcedureFlow
                WHERE ProcedureID = v_in.FlowProcedureID AND ArriveProcedureID = in_procedureid AND FlowFlag = 2) THEN
        RETURN;
    END IF;

    -- 经过其它工序才可到：可经过，由调用方记漏扫
    IF EXISTS (WITH RECURSIVE reach(ProcedureID, path) AS (
                   SELECT f.ArriveProcedureID, ARRAY[v_in.FlowProcedureID, f.ArriveProcedureID]
                     FROM TP_PC_ProcedureFlow f
                    WHERE f.ProcedureID = v_in.FlowProcedureID AND f.FlowFlag = 2
                   UNION ALL
                   SELECT f.ArriveProcedureID, r.path || f.ArriveProcedureID
                     FROM reach r
                    INNER JOIN TP_PC_ProcedureFlow f ON f.ProcedureID = r.ProcedureID AND f.FlowFlag = 2
                    WHERE f.ArriveProcedureID <> ALL (r.path))
               SELECT 1 FROM reach WHERE ProcedureID = in_procedureid) THEN
        out_errMsg_Status := '1';
        RETURN;
    END IF;

    SELECT ProcedureCode, ProcedureName INTO v_flowCode, v_flowName
      FROM TP_PC_Procedure WHERE ProcedureID = v_in.FlowProcedureID;
    out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：产品当前所在工序[' || coalesce(v_flowCode, '') || ' '
        || coalesce(v_flowName, '') || ']之后不能到达该工序';
    out_errMsg_Status := '0';
END;
$$;

-- Job: grouting daily reports and barcodes

-- 注浆日报查询：帐套内有效的日报（表头），条件为空时不过滤；模具、产品、注浆、报损条件按明细匹配；
-- 给出权限类别时只取用户有该类权限（PurviewID 为成型线 ID，-1 为全部）的成型线。
CREATE OR REPLACE PROCEDURE PRO_PM_GetGroutingDaily(in_GroutingDailyID NUMERIC, in_AccountID NUMERIC,
    in_GroutingLineCode VARCHAR, in_GroutingLineName VARCHAR, in_GroutingDateStart DATE, in_GroutingDateEnd DATE,
    in_GroutingMouldCode VARCHAR, in_GoodsCode VARCHAR, in_GoodsName VARCHAR, in_GroutingFlag NUMERIC,
    in_ScrapFlag NUMERIC, in_GMouldTypeID NUMERIC, in_Remarks VARCHAR, in_UserID NUMERIC, in_PurviewType NUMERIC,
    INOUT rs_result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN rs_result FOR
    SELECT GD.GroutingDailyID, GD.GroutingLineID, GD.GroutingLineCode, GD.GroutingLineName, GD.GroutingDate,
           GD.UserID, GD.UserCode, GD.MouldQuantity, GD.GMouldTypeID, GMT.GMouldTypeName, GD.CanManyTimes,
           GD.Remarks, GD.CreateTime, GD.OPTimeStamp,
           (SELECT count(*) FROM TP_PM_GroutingDailyDetail D
             WHERE D.GroutingDailyID = GD.GroutingDailyID AND D.GroutingFlag = '1') AS GroutingQuantity
      FROM TP_PM_GroutingDaily GD
      LEFT JOIN TP_MST_GMouldType GMT ON GMT.GMouldTypeID = GD.GMouldTypeID
     WHERE GD.AccountID = in_AccountID
       AND GD.ValueFlag = '1'
       AND (in_GroutingDailyID IS NULL OR GD.GroutingDailyID = in_GroutingDailyID)
       AND (in_GroutingLineCode IS NULL OR INSTR(GD.GroutingLineCode, in_GroutingLineCode) > 0)
       AND (in_GroutingLineName IS NULL OR INSTR(GD.GroutingLineName, in_GroutingLineName) > 0)
       AND (in_GroutingDateStart IS NULL OR GD.GroutingDate >= in_GroutingDateStart)
       AND (in_GroutingDateEnd IS NULL OR GD.GroutingDate <= in_GroutingDateEnd)
       AND (in_GMouldTypeID IS NULL OR GD.GMouldTypeID = in_GMouldTypeID)
       AND (in_Remarks IS NULL OR INSTR(GD.Remarks, in_Remarks) > 0)
       AND (in_PurviewType IS NULL OR EXISTS (
               SELECT 1 FROM TP_MST_UserPurview UP
                WHERE UP.UserID = in_UserID AND UP.PurviewType = in_PurviewType
                  AND (UP.PurviewID = GD.GroutingLineID OR UP.PurviewID = -1)))
       AND (COALESCE(in_GroutingMouldCode, in_GoodsCode, in_GoodsName) IS NULL
            AND in_GroutingFlag IS NULL AND in_ScrapFlag IS NULL
            OR EXISTS (
               SELECT 1 FROM TP_PM_GroutingDailyDetail GDD
                WHERE GDD.GroutingDailyID = GD.GroutingDailyID
                  AND GDD.ValueFlag = '1'
                  AND (in_GroutingMouldCode IS NULL OR INSTR(GDD.GroutingMouldCode, in_GroutingMouldCode) > 0)
                  AND (in_GoodsCode IS NULL OR INSTR(GDD.GoodsCode, in_GoodsCode) > 0)
                  AND (in_GoodsName IS NULL OR INSTR(GDD.GoodsName, in_GoodsName) > 0)
                  AND (in_GroutingFlag IS NULL OR GDD.GroutingFlag = in_GroutingFlag)
                  AND (in_ScrapFlag IS NULL OR GDD.ScrapFlag = in_ScrapFlag)))
     ORDER BY GD.GroutingDate, GD.GroutingLineCode, GD.GroutingDailyID;
END;
$$;

-- 日报明细（按模位编码），带模具状态、未注浆原因名称；BarCode 为已绑定的条码，更新时回传 OPTimeStamp
CREATE OR REPLACE PROCEDURE PRO_PM_GetGDailyDetailByMainId(in_AccountID NUMERIC, in_GroutingDailyID NUMERIC,
    INOUT rs_result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN rs_result FOR
    SELECT GDD.GroutingDailyDetailID, GDD.GroutingDailyID, GDD.GroutingLineID, GDD.GroutingLineCode,
           GDD.GroutingLineName, GDD.GroutingLineDetailID, GDD.GroutingDate, GDD.UserID, GDD.UserCode,
           GDD.GroutingMouldCode, GDD.MouldCode, GDD.GoodsID, GDD.GoodsCode, GDD.GoodsName, GDD.GMouldStatus,
           GMS.GMouldStatusName, GDD.GroutingCount, GDD.GroutingFlag, GDD.NoGroutingRreason,
           DD.DictionaryValue AS NoGroutingRreasonName, GDD.ScrapFlag, GDD.BarCode, GDD.Remarks,
           GDD.CreateTime, GDD.OPTimeStamp
      FROM TP_PM_GroutingDailyDetail GDD
      LEFT JOIN TP_SYS_GMouldStatus GMS ON GMS.GMouldStatusID = GDD.GMouldStatus
      LEFT JOIN TP_MST_DataDictionary DD ON DD.DictionaryID = GDD.NoGroutingRreason
     WHERE GDD.AccountID = in_AccountID
       AND GDD.GroutingDailyID = in_GroutingDailyID
       AND GDD.ValueFlag = '1'
     ORDER BY GDD.GroutingMouldCode, GDD.GroutingDailyDetailID;
END;
$$;

-- 待绑条码的明细：所列成型线（逗号分隔的 ID）、注浆日期范围（日期文本，空为不限）内已注浆、
-- 还没有注浆产品（条码）的有效明细；ScrapFlag 为 1 的是已标为报损的
CREATE OR REPLACE PROCEDURE PRO_PM_GetGDailyDetailLBarCode(in_GroutingLineIDs VARCHAR, in_GroutingDateStart VARCHAR,
    in_GroutingDateEnd VARCHAR, in_AccountID NUMERIC, INOUT rs_result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN rs_result FOR
    SELECT GDD.GroutingDailyID, GDD.GroutingDailyDetailID, GDD.GroutingLineID, GDD.GroutingLineCode,
           GDD.GroutingLineName, GDD.GroutingLineDetailID, GDD.GroutingDate, GDD.GroutingMouldCode, GDD.MouldCode,
           GDD.UserID, GDD.UserCode, GDD.GroutingCount, GDD.GoodsID, GDD.GoodsCode, GDD.GoodsName, GDD.ScrapFlag,
           GDD.Remarks
      FROM TP_PM_GroutingDailyDetail GDD
     WHERE GDD.AccountID = in_AccountID
       AND GDD.ValueFlag = '1'
       AND GDD.GroutingFlag = '1'
       AND INSTR(',' || in_GroutingLineIDs || ',', ',' || GDD.GroutingLineID || ',') > 0
       AND (in_GroutingDateStart IS NULL OR GDD.GroutingDate >= to_date(in_GroutingDateStart, 'yyyy-MM-dd hh24:mi:ss'))
       AND (in_GroutingDateEnd IS NULL OR GDD.GroutingDate <= to_date(in_GroutingDateEnd, 'yyyy-MM-dd hh24:mi:ss'))
       AND NOT EXISTS (SELECT 1 FROM TP_PM_GroutingProduct GP
                        WHERE GP.GroutingDailyDetailID = GDD.GroutingDailyDetailID)
     ORDER BY GDD.GroutingLineCode, GDD.GroutingDate, GDD.GroutingMouldCode;
END;
$$;

-- 半成品登记用的条码：成型线、模位、成型工号（部分匹配）及注浆日期范围内未报损的注浆产品
CREATE OR REPLACE PROCEDURE PRO_PM_GetBarCode(in_GroutingLineCode VARCHAR, in_GroutingLineDetailCode VARCHAR,
    in_GroutingUserCode VARCHAR, in_GroutingDateS DATE, in_GroutingDateE DATE, in_AccountID NUMERIC,
    INOUT out_Result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_Result FOR
    SELECT GP.BarCode, GP.GroutingLineCode, GP.GroutingLineName, GP.GroutingMouldCode, GP.GroutingUserCode,
           GP.GroutingDate, GP.GroutingNum, GP.GoodsCode, GP.GoodsName, GP.GroutingDailyDetailID
      FROM TP_PM_GroutingProduct GP
     INNER JOIN TP_PM_GroutingDailyDetail GDD ON GDD.GroutingDailyDetailID = GP.GroutingDailyDetailID
     WHERE GP.AccountID = in_AccountID
       AND GDD.ValueFlag = '1'
       AND GDD.ScrapFlag = '0'
       AND (in_GroutingLineCode IS NULL OR INSTR(GP.GroutingLineCode, in_GroutingLineCode) > 0)
       AND (in_GroutingLineDetailCode IS NULL OR INSTR(GP.GroutingMouldCode, in_GroutingLineDetailCode) > 0)
       AND (in_GroutingUserCode IS NULL OR INSTR(GP.GroutingUserCode, in_GroutingUserCode) > 0)
       AND (in_GroutingDateS IS NULL OR GP.GroutingDate >= in_GroutingDateS)
       AND (in_GroutingDateE IS NULL OR GP.GroutingDate <= in_GroutingDateE)
     ORDER BY GP.GroutingLineCode, GP.GroutingDate, GP.GroutingMouldCode;
END;
$$;

-- 条码是否已用：返回已用条码里该条码的行数（0 为未用）
CREATE OR REPLACE PROCEDURE PRO_PM_BarCodeIsRepeat(in_BarCode VARCHAR, INOUT out_isRepeat NUMERIC)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    SELECT count(*) INTO out_isRepeat FROM TP_PM_UsedBarCode WHERE BarCode = in_BarCode;
END;
$$;

-- 更换条码：帐套内已绑定（注浆产品）的旧条码换成新条码，注浆产品、日报明细、在产与生产数据随之改，
-- 旧条码在已用条码里记为被替换（2），新条码记为在产（1）。返回改的注浆产品行数；
-- 旧条码不是本帐套的注浆产品时为 0，新条码已用时为 -1。
CREATE OR REPLACE PROCEDURE PRO_PM_UpdateBarCode(in_BarCode VARCHAR, in_BarCodeUpdate VARCHAR, in_AccountID NUMERIC,
    in_CreateUserID NUMERIC, INOUT out_isRepeat NUMERIC)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
DECLARE
    v_DetailID NUMERIC;
BEGIN
    IF EXISTS (SELECT 1 FROM TP_PM_UsedBarCode WHERE BarCode = in_BarCodeUpdate) THEN
        out_isRepeat := -1;
        RETURN;
    END IF;
    SELECT max(GroutingDailyDetailID) INTO v_DetailID
      FROM TP_PM_GroutingProduct WHERE BarCode = in_BarCode AND AccountID = in_AccountID;
    IF v_DetailID IS NULL THEN
        out_isRepeat := 0;
        RETURN;
    END IF;
    UPDATE TP_PM_GroutingProduct SET BarCode = in_BarCodeUpdate, UpdateTime = sysdate(), UpdateUserID = in_CreateUserID
     WHERE BarCode = in_BarCode AND AccountID = in_AccountID;
    GET DIAGNOSTICS out_isRepeat = ROW_COUNT;
    UPDATE TP_PM_GroutingDailyDetail SET BarCode = in_BarCodeUpdate, UpdateTime = sysdate(), UpdateUserID = in_CreateUserID
     WHERE BarCode = in_BarCode AND AccountID = in_AccountID;
    UPDATE TP_PM_InProduction SET BarCode = in_BarCodeUpdate WHERE BarCode = in_BarCode AND AccountID = in_AccountID;
    UPDATE TP_PM_ProductionData SET BarCode = in_BarCodeUpdate WHERE BarCode = in_BarCode AND AccountID = in_AccountID;
    UPDATE TP_PM_UsedBarCode SET BarCodeStatus = 2 WHERE BarCode = in_BarCode;
    INSERT INTO TP_PM_UsedBarCode (BarCode, AccountID, CreateUserID, BarCodeStatus, GroutingDailyDetailID)
    VALUES (in_BarCodeUpdate, in_AccountID, in_CreateUserID, 1, v_DetailID);
END;
$$;

-- 成型工号任务量：按工号、产品合计日报明细的模数、注浆数、未注浆数、报损数与已绑条码数。
-- 单个 ID 与 ID 列表（逗号分隔）给出时都要满足；产品类别按编码逐级（前缀）匹配，其余编码部分匹配。
CREATE OR REPLACE PROCEDURE PRO_RPT_GetGroutingCountByUser(in_AccountID NUMERIC, in_GroutingDateS DATE,
    in_GroutingDateE DATE, in_GroutingLineCode VARCHAR, in_UserID NUMERIC, in_UserIDs VARCHAR, in_UserCode VARCHAR,
    in_GoodsID NUMERIC, in_GoodsIDs VARCHAR, in_GoodsTypeCode VARCHAR, in_GoodsCode VARCHAR,
    INOUT out_Result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_Result FOR
    SELECT GDD.UserID, GDD.UserCode, U.UserName, GDD.GoodsID, GDD.GoodsCode, GDD.GoodsName,
           count(*) AS MouldQuantity,
           count(*) FILTER (WHERE GDD.GroutingFlag = '1') AS GroutingQuantity,
           count(*) FILTER (WHERE GDD.GroutingFlag = '0') AS NoGroutingQuantity,
           count(*) FILTER (WHERE GDD.GroutingFlag = '1' AND GDD.ScrapFlag = '1') AS ScrapQuantity,
           count(GDD.BarCode) AS BarCodeQuantity
      FROM TP_PM_GroutingDailyDetail GDD
      LEFT JOIN TP_MST_User U ON U.UserID = GDD.UserID
      LEFT JOIN TP_MST_Goods G ON G.GoodsID = GDD.GoodsID
      LEFT JOIN TP_MST_GoodsType GT ON GT.GoodsTypeID = G.GoodsTypeID
     WHERE GDD.AccountID = in_AccountID
       AND GDD.ValueFlag = '1'
       AND (in_GroutingDateS IS NULL OR GDD.GroutingDate >= in_GroutingDateS)
       AND (in_GroutingDateE IS NULL OR GDD.GroutingDate <= in_GroutingDateE)
       AND (in_GroutingLineCode IS NULL OR INSTR(GDD.GroutingLineCode, in_GroutingLineCode) > 0)
       AND (in_UserID IS NULL OR GDD.UserID = in_UserID)
       AND (in_UserIDs IS NULL OR INSTR(',' || in_UserIDs || ',', ',' || GDD.UserID || ',') > 0)
       AND (in_UserCode IS NULL OR INSTR(GDD.UserCode, in_UserCode) > 0)
       AND (in_GoodsID IS NULL OR GDD.GoodsID = in_GoodsID)
       AND (in_GoodsIDs IS NULL OR INSTR(',' || in_GoodsIDs || ',', ',' || GDD.GoodsID || ',') > 0)
       AND (in_GoodsTypeCode IS NULL OR GT.GoodsTypeCode LIKE in_GoodsTypeCode || '%')
       AND (in_GoodsCode IS NULL OR INSTR(GDD.GoodsCode, in_GoodsCode) > 0)
     GROUP BY GDD.UserID, GDD.UserCode, U.UserName, GDD.GoodsID, GDD.GoodsCode, GDD.GoodsName
     ORDER BY GDD.UserCode, GDD.GoodsCode;
END;
$$;

-- Job: scrap and substandard products

-- 报损记录每次修改都换新的时间戳，审核（AuditScrapProduct）以它发现读取后被他人改过的记录。
CREATE TRIGGER TRG_PM_ScrapProduct_Update BEFORE UPDATE ON TP_PM_ScrapProduct
    FOR EACH ROW EXECUTE FUNCTION TRG_PM_OPTimeStamp_Update();

-- 报损产品查询：本帐套有效的报损记录，文字条件为包含匹配（未给出的条件不限），报损日期含起止两天；
-- 附责任工序（编码、名称、工号）、责任工号（多人时以逗号分隔）、产品等级名称及审核人名称。
-- OPTimeStamp 原样返回，审核（AuditScrapProduct）以它校验记录未被他人修改。
CREATE OR REPLACE PROCEDURE PRO_PM_GetScrapProduct(in_ProductionLineCode VARCHAR, in_ProductionLineName VARCHAR,
    in_ResponProcedureCode VARCHAR, in_ResponProcedureName VARCHAR, in_ScrapProductID NUMERIC, in_BarCode VARCHAR,
    in_ResponUserCode VARCHAR, in_GoodsCode VARCHAR, in_GoodsName VARCHAR, in_Rreason VARCHAR, in_Remarks VARCHAR,
    in_ScrapDateStart DATE, in_ScrapDateEnd DATE, in_AccountID NUMERIC, in_AuditStatus NUMERIC,
    in_GroutingUserCode VARCHAR, INOUT out_result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT sp.*,
           rp.ResponProcedureID,
           rp.ProcedureCode AS ResponProcedureCode,
           rp.ProcedureName AS ResponProcedureName,
           rp.UserCode AS ResponProcedureUserCode,
           (SELECT string_agg(DISTINCT sr.UserCode, ',')
              FROM TP_PM_ScrapResponsible sr
             WHERE sr.ScrapProductID = sp.ScrapProductID) AS ResponUserCode,
           gl.GoodsLevelName,
           au.UserName AS AuditorName
      FROM TP_PM_ScrapProduct sp
      LEFT JOIN TP_PM_ResponProcedure rp
        ON rp.ScrapProductID = sp.ScrapProductID
       AND rp.ValueFlag = '1'
      LEFT JOIN TP_MST_GoodsLevel gl
        ON gl.GoodsLevelID = sp.GoodsLevelID
      LEFT JOIN TP_MST_User au
        ON au.UserID = sp.Auditor
     WHERE sp.AccountID = in_AccountID
       AND sp.ValueFlag = '1'
       AND (in_ScrapProductID IS NULL OR sp.ScrapProductID = in_ScrapProductID)
       AND (in_BarCode IS NULL OR INSTR(sp.BarCode, in_BarCode) > 0)
       AND (in_ProductionLineCode IS NULL OR INSTR(sp.ProductionLineCode, in_ProductionLineCode) > 0)
       AND (in_ProductionLineName IS NULL OR INSTR(sp.ProductionLineName, in_ProductionLineName) > 0)
       AND (in_ResponProcedureCode IS NULL OR INSTR(rp.ProcedureCode, in_ResponProcedureCode) > 0)
       AND (in_ResponProcedureName IS NULL OR INSTR(rp.ProcedureName, in_ResponProcedureName) > 0)
       AND (in_ResponUserCode IS NULL OR EXISTS (SELECT 1
                                                   FROM TP_PM_ScrapResponsible sr
                                                  WHERE sr.ScrapProductID = sp.ScrapProductID
                                                    AND INSTR(sr.UserCode, in_ResponUserCode) > 0))
       AND (in_GoodsCode IS NULL OR INSTR(sp.GoodsCode, in_GoodsCode) > 0)
       AND (in_GoodsName IS NULL OR INSTR(sp.GoodsName, in_GoodsName) > 0)
       AND (in_Rreason IS NULL OR INSTR(sp.Rreason, in_Rreason) > 0)
       AND (in_Remarks IS NULL OR INSTR(sp.Remarks, in_Remarks) > 0)
       AND (in_GroutingUserCode IS NULL OR INSTR(sp.GroutingUserCode, in_GroutingUserCode) > 0)
       AND (in_ScrapDateStart IS NULL OR sp.ScrapDate >= TRUNC(in_ScrapDateStart))
       AND (in_ScrapDateEnd IS NULL OR sp.ScrapDate < TRUNC(in_ScrapDateEnd) + 1)
       AND (in_AuditStatus IS NULL OR sp.AuditStatus = in_AuditStatus)
     ORDER BY sp.ScrapDate DESC, sp.ScrapProductID DESC;
END;
$$;

-- Job: finished products, orders, handover and logos

-- 成品查询：本帐套有效的产成品，按条码、生产线、产品、成型线、模具类型（ID 逗号分隔，整项匹配）、
-- 帐务日期与完成时间（都含两端；日期以文本传入）筛选，带出等级、商标、交接工号与订单号。
CREATE OR REPLACE PROCEDURE PRO_PM_GetFinishdProductData(in_barCode VARCHAR, in_productionLineId VARCHAR,
    in_goodsId VARCHAR, in_groutingLineId VARCHAR, in_gMouldTypeId VARCHAR, in_accountDateStart VARCHAR,
    in_accountDateEnd VARCHAR, in_createTimeStart VARCHAR, in_createTimeEnd VARCHAR, in_accountID NUMERIC,
    INOUT out_result REFCURSOR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT f.BarCode, f.ProductionLineID, f.ProductionLineCode, f.ProductionLineName, f.GoodsID, f.GoodsCode,
           f.GoodsName, f.GoodsLevelID, gl.GoodsLevelName, f.GoodsLevelTypeID, f.GroutingLineID, f.GroutingLineCode,
           f.GroutingLineName, f.GMouldTypeID, mt.GMouldTypeName, f.GroutingDate, f.GroutingMouldCode,
           f.GroutingUserCode, f.KilnCode, f.KilnName, f.KilnCarCode, f.KilnCarName, f.LogoID, l.LogoName,
           f.AccountDate, f.CreateTime, f.FHUserCode, f.FHTime, o.OrderNo
      FROM TP_PM_FinishedProduct f
      LEFT JOIN TP_MST_GoodsLevel gl ON gl.GoodsLevelID = f.GoodsLevelID
      LEFT JOIN TP_MST_GMouldType mt ON mt.GMouldTypeID = f.GMouldTypeID
      LEFT JOIN TP_MST_Logo l ON l.LogoID = f.LogoID
      LEFT JOIN TP_PM_Order o ON o.OrderID = f.FHOrderID
     WHERE f.AccountID = in_accountID
       AND f.ValueFlag = '1'
       AND (in_barCode IS NULL OR f.BarCode = in_barCode)
       AND (in_productionLineId IS NULL OR instr(',' || in_productionLineId || ',', ',' || f.ProductionLineID || ',') > 0)
       AND (in_goodsId IS NULL OR instr(',' || in_goodsId || ',', ',' || f.GoodsID || ',') > 0)
       AND (in_groutingLineId IS NULL OR instr(',' || in_groutingLineId || ',', ',' || f.GroutingLineID || ',') > 0)
       AND (in_gMouldTypeId IS NULL OR instr(',' || in_gMouldTypeId || ',', ',' || f.GMouldTypeID || ',') > 0)
       AND (in_accountDateStart IS NULL OR f.AccountDate >= CAST(in_accountDateStart AS TIMESTAMP))
       AND (in_accountDateEnd IS NULL OR f.AccountDate <= CAST(in_accountDateEnd AS TIMESTAMP))
       AND (in_createTimeStart IS NULL OR f.CreateTime >= CAST(in_createTimeStart AS TIMESTAMP))
       AND (in_createTimeEnd IS NULL OR f.CreateTime <= CAST(in_createTimeEnd AS TIMESTAMP))
     ORDER BY f.CreateTime, f.BarCode;
END;
$$;

-- Job: inspection intake

-- 盘点单一览：本帐套有效的盘点单中，当前用户建立的或列为盘点人的；按单号、名称、备注（包含）与
-- 帐务日期（含两端）筛选，带出建单人。
CREATE OR REPLACE PROCEDURE PRO_PM_GetInChecked(in_inCheckedNo VARCHAR, in_inCheckedName VARCHAR, in_remarks VARCHAR,
    in_begindate DATE, in_enddate DATE, INOUT out_result REFCURSOR, in_accountID NUMERIC, in_userID NUMERIC)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT ic.InCheckedID, ic.InCheckedNo, ic.InCheckName AS InCheckedName, ic.AccountDate, ic.Remarks,
           ic.CreateUserID, u.UserCode AS CreateUserCode, u.UserName AS CreateUserName
      FROM TP_PM_InChecked ic
      LEFT JOIN TP_MST_User u ON u.UserID = ic.CreateUserID
     WHERE ic.AccountID = in_accountID
       AND ic.ValueFlag = '1'
       AND (ic.CreateUserID = in_userID
            OR EXISTS (SELECT 1 FROM TP_PM_InCheckedUser icu
                        WHERE icu.InCheckedID = ic.InCheckedID AND icu.UserID = in_userID))
       AND (in_inCheckedNo IS NULL OR instr(ic.InCheckedNo, in_inCheckedNo) > 0)
       AND (in_inCheckedName IS NULL OR instr(ic.InCheckName, in_inCheckedName) > 0)
       AND (in_remarks IS NULL OR instr(ic.Remarks, in_remarks) > 0)
       AND (in_begindate IS NULL OR ic.AccountDate >= in_begindate)
       AND (in_enddate IS NULL OR ic.AccountDate <= in_enddate)
     ORDER BY ic.InCheckedID DESC;
END;
$$;

-- Job: semi-finished tests
-- 半检单的操作时间戳：每次修改（审核、作废）都更新，ValidateOPTimeStamp 据此拒绝过期的时间戳
CREATE FUNCTION TRG_PM_SemiTest_Update() RETURNS TRIGGER
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    NEW.OPTimeStamp := sysdate();
    RETURN NEW;
END;
$$;

CREATE TRIGGER TRG_PM_SemiTest_Update BEFORE UPDATE ON TP_PM_SemiTest
    FOR EACH ROW EXECUTE FUNCTION TRG_PM_SemiTest_Update();

-- 半检单列表：帐套内有效的半检单，按检验日期（含两端）、检验员（ID列表或单个ID，实体的ID未设时为0）、
-- 备注（包含）、半检类型筛选（为空的条件不筛选），带检验员、审核人和明细的检验数、不合格数合计
CREATE OR REPLACE PROCEDURE PRO_PM_SearchSemiTestList(in_begindate DATE, in_enddate DATE, in_accountID NUMERIC,
    in_testuserIDS VARCHAR, in_currentUserID NUMERIC, in_remarks VARCHAR, INOUT out_result refcursor,
    in_semitesttype NUMERIC, in_testuserid NUMERIC)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT st.SemiTestID, st.SemiTestType, st.TestDate, st.TestUserID, tu.UserCode AS TestUserCode,
           tu.UserName AS TestUserName, st.Remarks, st.AuditStatus, st.Auditor, au.UserName AS AuditorName,
           st.AuditlDate, st.OPTimeStamp,
           (SELECT SUM(d.TestNum) FROM TP_PM_SemiTestDetail d WHERE d.SemiTestID = st.SemiTestID AND d.ValueFlag = '1') AS TestNum,
           (SELECT SUM(d.ScrapNum) FROM TP_PM_SemiTestDetail d WHERE d.SemiTestID = st.SemiTestID AND d.ValueFlag = '1') AS ScrapNum
      FROM TP_PM_SemiTest st
      LEFT JOIN TP_MST_User tu ON tu.UserID = st.TestUserID
      LEFT JOIN TP_MST_User au ON au.UserID = st.Auditor
     WHERE st.AccountID = in_accountID
       AND st.ValueFlag = '1'
       AND (in_begindate IS NULL OR st.TestDate >= in_begindate)
       AND (in_enddate IS NULL OR st.TestDate <= in_enddate)
       AND (in_testuserIDS IS NULL OR instr(',' || in_testuserIDS || ',', ',' || st.TestUserID || ',') > 0)
       AND (NVL(in_testuserid, 0) = 0 OR st.TestUserID = in_testuserid)
       AND (in_remarks IS NULL OR instr(st.Remarks, in_remarks) > 0)
       AND (in_semitesttype IS NULL OR st.SemiTestType = in_semitesttype)
     ORDER BY st.TestDate DESC, st.SemiTestID DESC;
END;
$$;

-- 半检单的有效明细：成型工、产品、检验数、不合格数、原因、反馈
CREATE OR REPLACE PROCEDURE PRO_PM_SearchSemiTestInfo(in_semitestID NUMERIC, in_accountID NUMERIC, INOUT out_result refcursor)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT d.SemiTestDetailID, d.SemiTestID, d.SemiTestDate, d.GroutingUserID, gu.UserCode AS GroutingUserCode,
           gu.UserName AS GroutingUserName, d.GoodsID, d.GoodsCode, d.GoodsName, gt.GoodsTypeName,
           d.TestNum, d.ScrapNum, d.ScrapReason, d.Feedback
      FROM TP_PM_SemiTestDetail d
      LEFT JOIN TP_MST_User gu ON gu.UserID = d.GroutingUserID
      LEFT JOIN TP_MST_Goods g ON g.GoodsID = d.GoodsID
      LEFT JOIN TP_MST_GoodsType gt ON gt.GoodsTypeID = g.GoodsTypeID
     WHERE d.SemiTestID = in_semitestID
       AND d.AccountID = in_accountID
       AND d.ValueFlag = '1'
     ORDER BY d.SemiTestDetailID;
END;
$$;

-- 半检明细的有效缺陷：缺陷、缺陷位置、数量
CREATE OR REPLACE PROCEDURE PRO_PM_SearchSemiTestDetail(in_semitestDetailID NUMERIC, in_accountID NUMERIC, INOUT out_result refcursor)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT sd.SemiTestDefectID, sd.SemiTestDetailID, sd.SemiTestID, sd.DefectID, df.DefectCode, df.DefectName,
           sd.DefectPositionID, dp.DefectPositionCode, dp.DefectPositionName, sd.DefectNum
      FROM TP_PM_SemiTestDefect sd
      LEFT JOIN TP_MST_Defect df ON df.DefectID = sd.DefectID
      LEFT JOIN TP_MST_DefectPosition dp ON dp.DefectPositionID = sd.DefectPositionID
     WHERE sd.SemiTestDetailID = in_semitestDetailID
       AND sd.AccountID = in_accountID
       AND sd.ValueFlag = '1'
     ORDER BY sd.SemiTestDefectID;
END;
$$;

-- 素烧检验列表：帐套内有效半检单的有效明细，一行一个明细；产品、检验员、成型工、可查看的成型工
-- （in_userPurviews）都是逗号分隔的ID列表，日期为文字（含两端），为空的条件不筛选
CREATE OR REPLACE PROCEDURE PRO_PM_GetSemiTestList(in_goodsId VARCHAR, in_testUserID VARCHAR, in_groutingUserID VARCHAR,
    in_semitesttype NUMERIC, in_remarks VARCHAR, in_userPurviews VARCHAR, in_semiTestDateStart VARCHAR,
    in_semiTestDateEnd VARCHAR, in_accountID NUMERIC, INOUT out_result refcursor)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    OPEN out_result FOR
    SELECT st.SemiTestID, d.SemiTestDetailID, st.TestDate, st.SemiTestType, st.TestUserID, tu.UserCode AS TestUserCode,
           tu.UserName AS TestUserName, d.GroutingUserID, gu.UserCode AS GroutingUserCode, gu.UserName AS GroutingUserName,
           d.GoodsID, d.GoodsCode, d.GoodsName, gt.GoodsTypeName, d.TestNum, d.ScrapNum, d.ScrapReason, d.Feedback,
           st.Remarks, st.AuditStatus
      FROM TP_PM_SemiTest st
      JOIN TP_PM_SemiTestDetail d ON d.SemiTestID = st.SemiTestID AND d.ValueFlag = '1'
      LEFT JOIN TP_MST_User tu ON tu.UserID = st.TestUserID
      LEFT JOIN TP_MST_User gu ON gu.UserID = d.GroutingUserID
      LEFT JOIN TP_MST_Goods g ON g.GoodsID = d.GoodsID
      LEFT JOIN TP_MST_GoodsType gt ON gt.GoodsTypeID = g.GoodsTypeID
     WHERE st.AccountID = in_accountID
       AND st.ValueFlag = '1'
       AND (in_goodsId IS NULL OR instr(',' || in_goodsId || ',', ',' || d.GoodsID || ',') > 0)
       AND (in_testUserID IS NULL OR instr(',' || in_testUserID || ',', ',' || st.TestUserID || ',') > 0)
       AND (in_groutingUserID IS NULL OR instr(',' || in_groutingUserID || ',', ',' || d.GroutingUserID || ',') > 0)
       AND (in_userPurviews IS NULL OR instr(',' || in_userPurviews || ',', ',' || d.GroutingUserID || ',') > 0)
       AND (in_semitesttype IS NULL OR st.SemiTestType = in_semitesttype)
       AND (in_remarks IS NULL OR instr(st.Remarks, in_remarks) > 0)
       AND (in_semiTestDateStart IS NULL OR st.TestDate >= in_semiTestDateStart::TIMESTAMP)
       AND (in_semiTestDateEnd IS NULL OR st.TestDate <= in_semiTestDateEnd::TIMESTAMP)
     ORDER BY st.TestDate DESC, st.SemiTestID DESC, d.SemiTestDetailID;
END;
$$;

-- Job: in-production reports and clearing

-- 在线产品查询：帐套内有效的在产产品，条码按部分匹配，各 ID 列表（逗号分隔）按整个 ID 匹配，
-- 创建时间的起止（含）可选；空条件不限定
CREATE OR REPLACE PROCEDURE PRO_PM_GetInProductionData(
    in_barCode VARCHAR,
    in_productionLineId VARCHAR,
    in_completeProcedureId VARCHAR,
    in_goodsId VARCHAR,
    in_userId VARCHAR,
    in_groutingLineId VARCHAR,
    in_gMouldTypeId VARCHAR,
    in_accountID NUMERIC,
    in_createTimeStart VARCHAR,
    in_createTimeEnd VARCHAR,
    INOUT out_result refcursor)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN out_result FOR
    SELECT inp.BarCode, inp.GoodsID, inp.GoodsCode, inp.GoodsName, inp.UserID, u.UserCode, u.UserName,
           inp.ProductionLineID, inp.ProductionLineCode, inp.ProductionLineName,
           inp.ProcedureID AS CompleteProcedureID, p.ProcedureName AS CompleteProcedureName, inp.ProcedureTime,
           inp.ModelType, inp.IsPublicBody, inp.IsReFire, inp.IsReworkFlag, inp.InScrapFlag, inp.SpecialRepairFlag,
           inp.GroutingDailyID, inp.GroutingDailyDetailID, inp.GroutingDate, inp.GroutingLineID, inp.GroutingLineCode,
           inp.GroutingLineName, inp.GMouldTypeID, gmt.GMouldTypeName, inp.GroutingMouldCode, inp.GroutingUserCode,
           inp.GoodsLevelID, gl.GoodsLevelName, inp.KilnCode, inp.KilnCarCode, inp.Remarks,
           inp.CreateTime, inp.CreateUserID, cu.UserName AS CreateUserName
      FROM TP_PM_InProduction inp
      LEFT JOIN TP_MST_User u ON u.UserID = inp.UserID
      LEFT JOIN TP_MST_User cu ON cu.UserID = inp.CreateUserID
      LEFT JOIN TP_PC_Procedure p ON p.ProcedureID = inp.ProcedureID
      LEFT JOIN TP_MST_GMouldType gmt ON gmt.GMouldTypeID = inp.GMouldTypeID
      LEFT JOIN TP_MST_GoodsLevel gl ON gl.GoodsLevelID = inp.GoodsLevelID
     WHERE inp.AccountID = in_accountID
       AND inp.ValueFlag = '1'
       AND (in_barCode IS NULL OR instr(inp.BarCode, in_barCode) > 0)
       AND (in_productionLineId IS NULL OR instr(',' || in_productionLineId || ',', ',' || inp.ProductionLineID || ',') > 0)
       AND (in_completeProcedureId IS NULL OR instr(',' || in_completeProcedureId || ',', ',' || inp.ProcedureID || ',') > 0)
       AND (in_goodsId IS NULL OR instr(',' || in_goodsId || ',', ',' || inp.GoodsID || ',') > 0)
       AND (in_userId IS NULL OR instr(',' || in_userId || ',', ',' || inp.UserID || ',') > 0)
       AND (in_groutingLineId IS NULL OR instr(',' || in_groutingLineId || ',', ',' || inp.GroutingLineID || ',') > 0)
       AND (in_gMouldTypeId IS NULL OR instr(',' || in_gMouldTypeId || ',', ',' || inp.GMouldTypeID || ',') > 0)
       AND (in_createTimeStart IS NULL OR inp.CreateTime >= CAST(in_createTimeStart AS TIMESTAMP))
       AND (in_createTimeEnd IS NULL OR inp.CreateTime <= CAST(in_createTimeEnd AS TIMESTAMP))
     ORDER BY inp.ProcedureTime DESC, inp.BarCode;
END;
$$;

-- Job: production-data queries

-- 生产数据综合查询：帐套内有效的生产数据，文字条件按部分匹配（产品类别编码按前缀，含下级类别），
-- 工序、组织机构、是否返工、窑车位置按值，扫描时间的起止（含）可选；空条件不限定。
-- in_userID 与 in_currentUserID 都是当前用户，不作条件
CREATE OR REPLACE PROCEDURE PRO_PM_GetProductionData(
    in_procedureID NUMERIC,
    in_barCode VARCHAR,
    in_goodsCode VARCHAR,
    in_goodsName VARCHAR,
    in_userCode VARCHAR,
    in_organizationID NUMERIC,
    in_remarks VARCHAR,
    in_isReworked VARCHAR,
    in_begindate DATE,
    in_enddate DATE,
    in_accountID NUMERIC,
    in_userID NUMERIC,
    in_kilnCode VARCHAR,
    in_kilnCarCode VARCHAR,
    in_kilnCarPosition NUMERIC,
    in_currentUserID NUMERIC,
    INOUT out_result refcursor,
    in_goodsTypeCode VARCHAR)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN out_result FOR
    SELECT pd.ProductionDataID, pd.BarCode, pd.ProcedureID, pd.ProcedureCode, pd.ProcedureName,
           pd.ProductionLineID, pd.ProductionLineName, pd.GoodsID, pd.GoodsCode, pd.GoodsName, gt.GoodsTypeCode,
           gt.GoodsTypeName, pd.UserID, pd.UserCode, pd.UserName, pd.OrganizationID, o.OrganizationName,
           pd.IsReworked, pd.ReworkProcedureName, pd.IsPublicBody, pd.IsReFire, pd.GoodsLevelID, gl.GoodsLevelName,
           pd.KilnCode, pd.KilnName, pd.KilnCarCode, pd.KilnCarName, pd.KilnCarPosition,
           dd.DictionaryValue AS KilnCarPositionName, pd.Remarks, pd.AccountDate, pd.CreateTime
      FROM TP_PM_ProductionData pd
      LEFT JOIN TP_MST_Goods g ON g.GoodsID = pd.GoodsID
      LEFT JOIN TP_MST_GoodsType gt ON gt.GoodsTypeID = g.GoodsTypeID
      LEFT JOIN TP_MST_Organization o ON o.OrganizationID = pd.OrganizationID
      LEFT JOIN TP_MST_GoodsLevel gl ON gl.GoodsLevelID = pd.GoodsLevelID
      LEFT JOIN TP_MST_DataDictionary dd ON dd.DictionaryID = pd.KilnCarPosition
     WHERE pd.AccountID = in_accountID
       AND pd.ValueFlag = '1'
       AND (in_procedureID IS NULL OR pd.ProcedureID = in_procedureID)
       AND (in_barCode IS NULL OR instr(pd.BarCode, in_barCode) > 0)
       AND (in_goodsCode IS NULL OR instr(pd.GoodsCode, in_goodsCode) > 0)
       AND (in_goodsName IS NULL OR instr(pd.GoodsName, in_goodsName) > 0)
       AND (in_userCode IS NULL OR instr(pd.UserCode, in_userCode) > 0)
       AND (in_organizationID IS NULL OR pd.OrganizationID = in_organizationID)
       AND (in_remarks IS NULL OR instr(pd.Remarks, in_remarks) > 0)
       AND (in_isReworked IS NULL OR pd.IsReworked = CAST(in_isReworked AS CHAR(1)))
       AND (in_begindate IS NULL OR pd.CreateTime >= in_begindate)
       AND (in_enddate IS NULL OR pd.CreateTime <= in_enddate)
       AND (in_kilnCode IS NULL OR instr(pd.KilnCode, in_kilnCode) > 0)
       AND (in_kilnCarCode IS NULL OR instr(pd.KilnCarCode, in_kilnCarCode) > 0)
       AND (in_kilnCarPosition IS NULL OR pd.KilnCarPosition = in_kilnCarPosition)
       AND (in_goodsTypeCode IS NULL OR instr(gt.GoodsTypeCode, in_goodsTypeCode) = 1)
     ORDER BY pd.CreateTime DESC, pd.ProductionDataID DESC;
END;
$$;

-- 生产数据分页统计：有效的生产数据按工序、产品统计件数（其中返工件数），扫描时间的起止（含）、
-- 工序、工序模型、组织机构、是否返工可选；空条件不限定
CREATE OR REPLACE PROCEDURE PRO_PM_SearchProductionData(
    in_beginDate DATE,
    in_endDate DATE,
    in_procedureID NUMERIC,
    in_modeltype NUMERIC,
    in_organizationid NUMERIC,
    in_isreworked VARCHAR,
    INOUT out_result refcursor)
LANGUAGE plpgsql
AS $$
BEGIN
    OPEN out_result FOR
    SELECT pd.ProcedureID, pd.ProcedureCode, pd.ProcedureName, pd.GoodsID, pd.GoodsCode, pd.GoodsName,
           count(*) AS ProductionNum, count(CASE WHEN pd.IsReworked = '1' THEN 1 END) AS ReworkedNum
      FROM TP_PM_ProductionData pd
     WHERE pd.ValueFlag = '1'
       AND (in_beginDate IS NULL OR pd.CreateTime >= in_beginDate)
       AND (in_endDate IS NULL OR pd.CreateTime <= in_endDate)
       AND (in_procedureID IS NULL OR pd.ProcedureID = in_procedureID)
       AND (in_modeltype IS NULL OR pd.ModelType = in_modeltype)
       AND (in_organizationid IS NULL OR pd.OrganizationID = in_organizationid)
       AND (in_isreworked IS NULL OR pd.IsReworked = CAST(in_isreworked AS CHAR(1)))
     GROUP BY pd.ProcedureID, pd.ProcedureCode, pd.ProcedureName, pd.GoodsID, pd.GoodsCode, pd.GoodsName
     ORDER BY pd.ProcedureCode, pd.GoodsCode;
END;
$$;

-- Job: mud delivery, dry repair, recycling and public bodies

-- 干补条码检查：工序有效；条码是本工序可用的注浆条码（被替换的条码报新条码）；产品已报损（在产品垃圾桶中）
-- 且最后一条有效报损记录的等级类别可以干补（8、13、14，与干补时更新报损记录的条件相同）。
-- 出参：错误信息（无错为 NULL），产品ID、编码、名称，成型工号。
CREATE OR REPLACE PROCEDURE pro_pm_checkdryrepairbarcode(in_procedureid NUMERIC, in_barcode VARCHAR,
    INOUT out_errMsg VARCHAR, INOUT out_goodsID NUMERIC, INOUT out_goodsCode VARCHAR, INOUT out_goodsName VARCHAR,
    INOUT out_groutingUserCode VARCHAR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
DECLARE
    v_NewBarCode VARCHAR;
    v_LevelType NUMERIC;
BEGIN
    out_errMsg := NULL;
    IF NOT EXISTS (SELECT 1 FROM TP_PC_Procedure p WHERE p.ProcedureID = in_procedureid AND p.ValueFlag = '1') THEN
        out_errMsg := '当前工序在系统中不存在';
        RETURN;
    END IF;
    SELECT gdd.GoodsID, gdd.GoodsCode, gdd.GoodsName, gdd.UserCode
      INTO out_goodsID, out_goodsCode, out_goodsName, out_groutingUserCode
      FROM TP_PM_GroutingDailyDetail gdd
     WHERE gdd.BarCode = in_barcode AND gdd.ValueFlag = '1'
     ORDER BY gdd.GroutingDailyDetailID DESC
     LIMIT 1;
    IF NOT FOUND THEN
        SELECT max(r.NewBarCode) INTO v_NewBarCode FROM TP_PM_BarCodeRecord r WHERE r.BarCode = in_barcode;
        IF v_NewBarCode IS NULL THEN
            out_errMsg := '无效条码[' || in_barcode || ']';
        ELSE
            out_errMsg := '条码[' || in_barcode || ']已经被[' || v_NewBarCode || ']替换';
        END IF;
        RETURN;
    END IF;
    IF (SELECT count(pg.GoodsID) FROM TP_PC_ProcedureGoods pg
         WHERE pg.GoodsID = out_goodsID AND pg.ProcedureID = in_procedureid) <> 1 THEN
        out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：条码对应的产品编码[' || out_goodsCode || ']没有在该工序中配置';
        RETURN;
    END IF;
    IF EXISTS (SELECT 1 FROM TP_PM_InProduction ip WHERE ip.BarCode = in_barcode) THEN
        out_errMsg := '条码[' || in_barcode || ']在产，不能干补';
        RETURN;
    END IF;
    IF EXISTS (SELECT 1 FROM TP_PM_FinishedProduct fp WHERE fp.BarCode = in_barcode) THEN
        out_errMsg := '条码[' || in_barcode || ']已是成品，不能干补';
        RETURN;
    END IF;
    IF NOT EXISTS (SELECT 1 FROM TP_PM_InProductionTrash t WHERE t.BarCode = in_barcode) THEN
        out_errMsg := '条码[' || in_barcode || ']没有报损数据，不能干补';
        RETURN;
    END IF;
    SELECT sp.GoodsLevelTypeID INTO v_LevelType
      FROM TP_PM_ScrapProduct sp
     WHERE sp.BarCode = in_barcode AND sp.ValueFlag = '1'
     ORDER BY sp.CreateTime DESC, sp.ScrapProductID DESC
     LIMIT 1;
    IF v_LevelType IS NULL OR v_LevelType NOT IN (8, 13, 14) THEN
        out_errMsg := '条码[' || in_barcode || ']的报损等级不能干补';
    END IF;
END;
$$;

-- Job: kiln cars

-- 窑车检查（扫窑车号时与各窑车工序保存前）：窑车须是本帐套有效的窑车；按工序模型检查窑车状态
-- （窑车状态 KilnCarStatus：0 未入窑，1 已入窑；出窑只记出窑时间）：
--   1 装窑车：已入窑的车不能装；2 补窑车：车上须有产品且未入窑；
--   3 入窑：车上须有产品且未入窑；4 出窑：须已入窑且未出窑；6 卸窑车：车上须有产品且已出窑。
-- 出参：错误信息（无错为 NULL）；游标：窑车ID、编码、名称、状态（没有状态记录时状态为空，装车时据此新建状态）。
CREATE OR REPLACE PROCEDURE PRO_PM_CheckKilnCar(in_accountID NUMERIC, in_kilnCarCode VARCHAR, in_modelType NUMERIC,
    INOUT out_errMsg VARCHAR, INOUT out_result REFCURSOR, in_procedureid NUMERIC, in_UserID NUMERIC)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
DECLARE
    v_KilnCarID NUMERIC;
    v_Status NUMERIC;
    v_OutKilnTime DATE;
    v_Goods NUMERIC;
BEGIN
    out_errMsg := NULL;
    SELECT kc.KilnCarID INTO v_KilnCarID
      FROM TP_MST_KilnCar kc
     WHERE kc.KilnCarCode = in_kilnCarCode AND kc.AccountID = in_accountID AND kc.ValueFlag = '1';
    IF v_KilnCarID IS NULL THEN
        out_errMsg := '窑车[' || in_kilnCarCode || ']在系统中不存在';
    ELSE
        SELECT ks.KilnCarStatus, ks.OutKilnTime INTO v_Status, v_OutKilnTime
          FROM TP_PM_KilnCarStatus ks WHERE ks.KilnCarID = v_KilnCarID;
        SELECT count(*) INTO v_Goods
          FROM TP_PM_KilnCarGoods g WHERE g.KilnCarID = v_KilnCarID AND g.ValueFlag = '1';
        IF in_modelType = 1 AND v_Status = 1 THEN
            out_errMsg := '窑车[' || in_kilnCarCode || ']已入窑，不能装车';
        ELSIF in_modelType IN (2, 3, 6) AND v_Goods = 0 THEN
            out_errMsg := '窑车[' || in_kilnCarCode || ']上没有产品';
        ELSIF in_modelType IN (2, 3) AND v_Status = 1 THEN
            out_errMsg := '窑车[' || in_kilnCarCode || ']已入窑';
        ELSIF in_modelType = 4 AND NVL(v_Status, 0) <> 1 THEN
            out_errMsg := '窑车[' || in_kilnCarCode || ']未入窑，不能出窑';
        ELSIF in_modelType = 4 AND v_OutKilnTime IS NOT NULL THEN
            out_errMsg := '窑车[' || in_kilnCarCode || ']已出窑';
        ELSIF in_modelType = 6 AND (NVL(v_Status, 0) <> 1 OR v_OutKilnTime IS NULL) THEN
            out_errMsg := '窑车[' || in_kilnCarCode || ']未出窑，不能卸车';
        END IF;
    END IF;
    OPEN out_result FOR
        SELECT kc.KilnCarID, kc.KilnCarCode, kc.KilnCarName, ks.KilnCarStatus
          FROM TP_MST_KilnCar kc
          LEFT JOIN TP_PM_KilnCarStatus ks ON ks.KilnCarID = kc.KilnCarID
         WHERE kc.KilnCarID = v_KilnCarID;
END;
$$;

-- 撤销装车检查：条码须在产、未报损待审、在某窑车上，在产记录停在装窑车（模型 1，之后没有经过其他工序），
-- 所在窑车未入窑。出参：错误信息（无错为 NULL），产品编码、名称，窑车编码。
CREATE OR REPLACE PROCEDURE PRO_PM_CheckCancelLoadCar(in_barcode VARCHAR, in_procedureid NUMERIC, in_accountID NUMERIC,
    INOUT out_errMsg VARCHAR, INOUT out_goodscode VARCHAR, INOUT out_goodsname VARCHAR, INOUT out_kilncarcode VARCHAR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
DECLARE
    v_ModelType NUMERIC;
    v_InScrapFlag CHAR(1);
    v_KilnCarID NUMERIC;
    v_Status NUMERIC;
BEGIN
    out_errMsg := NULL;
    SELECT ip.GoodsCode, ip.GoodsName, ip.KilnCarCode, ip.ModelType, ip.InScrapFlag
      INTO out_goodscode, out_goodsname, out_kilncarcode, v_ModelType, v_InScrapFlag
      FROM TP_PM_InProduction ip
     WHERE ip.BarCode = in_barcode AND ip.AccountID = in_accountID AND ip.ValueFlag = '1';
    IF NOT FOUND THEN
        out_errMsg := '条码[' || in_barcode || ']不是在产产品';
        RETURN;
    END IF;
    IF v_InScrapFlag = '1' THEN
        out_errMsg := '条码[' || in_barcode || ']报损待审，不能撤销装车';
        RETURN;
    END IF;
    SELECT g.KilnCarID INTO v_KilnCarID
      FROM TP_PM_KilnCarGoods g
     WHERE g.BarCode = in_barcode AND g.ValueFlag = '1'
     LIMIT 1;
    IF v_KilnCarID IS NULL THEN
        out_errMsg := '条码[' || in_barcode || ']没有装车';
        RETURN;
    END IF;
    SELECT kc.KilnCarCode INTO out_kilncarcode FROM TP_MST_KilnCar kc WHERE kc.KilnCarID = v_KilnCarID;
    IF v_ModelType IS DISTINCT FROM 1 THEN
        out_errMsg := '条码[' || in_barcode || ']装车后已经过其他工序，不能撤销装车';
        RETURN;
    END IF;
    SELECT ks.KilnCarStatus INTO v_Status FROM TP_PM_KilnCarStatus ks WHERE ks.KilnCarID = v_KilnCarID;
    IF v_Status = 1 THEN
        out_errMsg := '窑车[' || out_kilncarcode || ']已入窑，不能撤销装车';
    END IF;
END;
$$;
