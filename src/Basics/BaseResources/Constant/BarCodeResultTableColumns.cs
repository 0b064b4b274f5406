namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 条码检查结果表的列（列名取成员名）
        /// </summary>
        public enum BarCodeResultTableColumns
        {
            /// <summary>
            /// 条码
            /// </summary>
            BarCode,

            /// <summary>
            /// 产品编码
            /// </summary>
            GoodsCode,

            /// <summary>
            /// 产品名称
            /// </summary>
            GoodsName,

            /// <summary>
            /// 产品型号
            /// </summary>
            GoodsModel,

            /// <summary>
            /// 标识
            /// </summary>
            Flag,

            /// <summary>
            /// 错误信息
            /// </summary>
            ErrMsg,

            /// <summary>
            /// 托盘编码
            /// </summary>
            PallateCode,

            /// <summary>
            /// 产品ID
            /// </summary>
            GoodsID,

            /// <summary>
            /// 工序ID
            /// </summary>
            ProcedureID,

            /// <summary>
            /// 工序编码
            /// </summary>
            ProcedureCode,

            /// <summary>
            /// 工序名称
            /// </summary>
            ProcedureName,

            /// <summary>
            /// 发出库位
            /// </summary>
            IssueStock,

            /// <summary>
            /// 接收库位
            /// </summary>
            ReceiptStock,

            /// <summary>
            /// 工号ID
            /// </summary>
            UserID,

            /// <summary>
            /// 工号
            /// </summary>
            UserCode,

            /// <summary>
            /// 工号名称
            /// </summary>
            UserName,

            /// <summary>
            /// 班次ID
            /// </summary>
            ClassesSettingID,

            /// <summary>
            /// 员工ID
            /// </summary>
            StaffID,

            /// <summary>
            /// 员工编码
            /// </summary>
            StaffCode,

            /// <summary>
            /// 员工姓名
            /// </summary>
            StaffName,

            /// <summary>
            /// 缺陷ID
            /// </summary>
            DefectID,

            /// <summary>
            /// 缺陷编码
            /// </summary>
            DefectCode,

            /// <summary>
            /// 条码
            /// </summary>
            barcode,

            /// <summary>
            /// 产品ID
            /// </summary>
            goodsID,

            /// <summary>
            /// 产品编码
            /// </summary>
            goodsCode,

            /// <summary>
            /// 产品名称
            /// </summary>
            goodsName,

            /// <summary>
            /// 产品ID
            /// </summary>
            GOODSID,

            /// <summary>
            /// 产品编码
            /// </summary>
            GOODSCODE,

            /// <summary>
            /// 产品名称
            /// </summary>
            GOODSNAME,

            /// <summary>
            /// 工号ID
            /// </summary>
            userid,

            /// <summary>
            /// 工号
            /// </summary>
            userCode,

            /// <summary>
            /// 工号名称
            /// </summary>
            username,

            /// <summary>
            /// 条码扫描结果（空为通过）
            /// </summary>
            BarcodeScanResult,

            /// <summary>
            /// 是否PDA采集
            /// </summary>
            IsPDA,

            /// <summary>
            /// 在制品ID
            /// </summary>
            inProductionID,

            /// <summary>
            /// 是否公坯
            /// </summary>
            ispublicbody,

            /// <summary>
            /// 是否公坯
            /// </summary>
            IsPublicBody,

            /// <summary>
            /// 是否公坯（回收）
            /// </summary>
            ispublicbodyTrach,

            /// <summary>
            /// 是否重烧
            /// </summary>
            isrefire,

            /// <summary>
            /// 脱模时间
            /// </summary>
            demouldTime,

            /// <summary>
            /// 交坯湿坯标识
            /// </summary>
            sendbodywetflag,

            /// <summary>
            /// 交坯到期时间
            /// </summary>
            sendbodyexpiretime,

            /// <summary>
            /// 模具是否可重复注浆
            /// </summary>
            IsMouldRefire,

            /// <summary>
            /// 注浆次数
            /// </summary>
            gRoutingNo,

            /// <summary>
            /// 重量
            /// </summary>
            weight,

            /// <summary>
            /// 模具使用次数
            /// </summary>
            mouldUseCount,

            /// <summary>
            /// 模具允许使用次数
            /// </summary>
            mouldAllowRefireCount,

            /// <summary>
            /// 实际产品状态
            /// </summary>
            ActualGoodsStatus,

            /// <summary>
            /// 转换后条码
            /// </summary>
            ConvertBarCode,

            /// <summary>
            /// 错误信息
            /// </summary>
            ErrorMsg,

            /// <summary>
            /// 说明（检查结果）
            /// </summary>
            Description,

            /// <summary>
            /// 检查结果信息
            /// </summary>
            RESULTMSG,

            /// <summary>
            /// 注浆次数
            /// </summary>
            Num,

            /// <summary>
            /// 注浆日期
            /// </summary>
            groutdate,

            /// <summary>
            /// 注浆日期
            /// </summary>
            Groutingdate,

            /// <summary>
            /// 注浆次数
            /// </summary>
            GroutingNum,

            /// <summary>
            /// 成型工号
            /// </summary>
            GroutingUserCode,

            /// <summary>
            /// 注浆类型
            /// </summary>
            GroutingType,

            /// <summary>
            /// 模具编码
            /// </summary>
            MouldCode,

            /// <summary>
            /// 是否重做
            /// </summary>
            IsRedo,

            /// <summary>
            /// 特殊修补标识
            /// </summary>
            specialrepairflag,

            /// <summary>
            /// 特殊修补标识
            /// </summary>
            SpecialRepairFlag,

            /// <summary>
            /// 商标ID
            /// </summary>
            logoID,

            /// <summary>
            /// 商标ID
            /// </summary>
            LogoId,

            /// <summary>
            /// 商标编码
            /// </summary>
            logoCode,

            /// <summary>
            /// 商标编码
            /// </summary>
            LogoCode,

            /// <summary>
            /// 商标名称
            /// </summary>
            logoname,

            /// <summary>
            /// 商标名称
            /// </summary>
            logoName,

            /// <summary>
            /// 商标名称
            /// </summary>
            LogoName,

            /// <summary>
            /// 属性值1：成型工号
            /// </summary>
            PROPERTYVALUE1,

            /// <summary>
            /// 属性值3：注浆次数
            /// </summary>
            PROPERTYVALUE3,

            /// <summary>
            /// 属性值4：模具编码
            /// </summary>
            PROPERTYVALUE4,

            /// <summary>
            /// 属性值5：是否公坯
            /// </summary>
            PROPERTYVALUE5,

            /// <summary>
            /// 属性值6
            /// </summary>
            PROPERTYVALUE6,

            /// <summary>
            /// 属性值7：注浆日期
            /// </summary>
            PROPERTYVALUE7,

            /// <summary>
            /// 属性值8：特殊修补标识
            /// </summary>
            PROPERTYVALUE8,

            /// <summary>
            /// 属性值9
            /// </summary>
            PROPERTYVALUE9,

            /// <summary>
            /// 属性值11：商标ID
            /// </summary>
            PROPERTYVALUE11,

            /// <summary>
            /// 属性值12：商标编码
            /// </summary>
            PROPERTYVALUE12,

            /// <summary>
            /// 属性值13：商标名称
            /// </summary>
            PROPERTYVALUE13,

            /// <summary>
            /// 错误标识
            /// </summary>
            errorFlag,

            /// <summary>
            /// 错误信息
            /// </summary>
            errorInfo,

            /// <summary>
            /// 转换后条码
            /// </summary>
            convertedBarcode,

            /// <summary>
            /// 注浆日期
            /// </summary>
            groutingDate,

            /// <summary>
            /// 注浆次数
            /// </summary>
            groutingNum,

            /// <summary>
            /// 成型工号ID
            /// </summary>
            groutingUserID,

            /// <summary>
            /// 成型工号
            /// </summary>
            groutingUserCode,

            /// <summary>
            /// 成型工号名称
            /// </summary>
            groutingUserName,

            /// <summary>
            /// 成型工号ID
            /// </summary>
            GroutingUserID,

            /// <summary>
            /// 成型工号名称
            /// </summary>
            GroutingUserName,

            /// <summary>
            /// 注浆日报明细ID
            /// </summary>
            GroutingDailyDetailid,

            /// <summary>
            /// 模具编码
            /// </summary>
            mouldCode,

            /// <summary>
            /// 商标ID
            /// </summary>
            logoid,

            /// <summary>
            /// 商标编码
            /// </summary>
            logocode,

            /// <summary>
            /// 是否公坯
            /// </summary>
            isPublicModel,

            /// <summary>
            /// 托盘限制数
            /// </summary>
            plateLimitNum,

            /// <summary>
            /// 是否已完成在制品
            /// </summary>
            complatedInProduction,

            /// <summary>
            /// 交坯限制周期
            /// </summary>
            deliverlimitdays,

            /// <summary>
            /// 交坯限制周期
            /// </summary>
            DeliverLimitCycle,

            /// <summary>
            /// 提示信息
            /// </summary>
            PromptMessage,

            /// <summary>
            /// 是否可推进（0：正常进入，1：可推进）
            /// </summary>
            isPromotion,

            /// <summary>
            /// 公坯标识
            /// </summary>
            PublicBodyFlag,

            /// <summary>
            /// 其他工序标识
            /// </summary>
            OtherProcedureFlag,

            /// <summary>
            /// 水标编码
            /// </summary>
            WaterLabelCode,

            /// <summary>
            /// 条码检查标识
            /// </summary>
            CodeCheckFlag
        }
    }
}
