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
    OPTimeStamp DATE,
    OutLabelCode VARCHAR(100),
    RecyclingFlag CHAR(1),
    SAPFHUndoFlag CHAR(1),
    SpecialRepairFlag CHAR(1) DEFAULT '0',
    UpdateTime DATE,
    UpdateUserID NUMERIC,
    UserID NUMERIC
);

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
    OPTimeStamp DATE DEFAULT sysdate(),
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
    OPTimeStamp DATE DEFAULT sysdate(),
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

-- 条码检查的最简版本（只为交坯检查走到 CheckBarcode 的路径可以运行；生产扫描任务写完整的版本，合并时以它为准）：
-- 条码须在产，产品须配置在本工序。出参：错误信息、产品ID、编码、名称、成型工号、错误状态（都为 NULL 表示通过）。
CREATE OR REPLACE PROCEDURE PRO_PM_CheckBarcode(in_procedureid NUMERIC, in_barcode VARCHAR, INOUT out_errMsg VARCHAR,
    INOUT out_goodsID NUMERIC, INOUT out_goodsCode VARCHAR, INOUT out_goodsName VARCHAR, INOUT out_groutingUserCode VARCHAR,
    INOUT out_errMsg_Status VARCHAR)
LANGUAGE plpgsql
SET search_path = public, oracle, pg_catalog
AS $$
BEGIN
    out_errMsg := NULL;
    out_errMsg_Status := NULL;
    SELECT ip.GoodsID, ip.GoodsCode, ip.GoodsName, ip.GroutingUserCode
      INTO out_goodsID, out_goodsCode, out_goodsName, out_groutingUserCode
      FROM TP_PM_InProduction ip
     WHERE ip.BarCode = in_barcode AND ip.ValueFlag = '1';
    IF NOT FOUND THEN
        out_errMsg := '无效条码[' || in_barcode || ']';
        out_errMsg_Status := '0';
    ELSIF (SELECT count(pg.GoodsID) FROM TP_PC_ProcedureGoods pg
            WHERE pg.GoodsID = out_goodsID AND pg.ProcedureID = in_procedureid) <> 1 THEN
        out_errMsg := '条码[' || in_barcode || ']不可以经过该工序\n\r原因：条码对应的产品编码[' || out_goodsCode || ']没有在该工序中配置';
        out_errMsg_Status := '0';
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
