using System;
using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 半检实体（保存及查询条件）
    /// </summary>
    public class SemiCheckEntity
    {
        /// <summary>
        /// 半检ID
        /// </summary>
        public int SemiCheckID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 半检类型（0：合格，1：返修，2：不合格）
        /// </summary>
        public string SemiCheckType { get; set; }

        /// <summary>
        /// 编辑类型
        /// </summary>
        public int SemiCheckEditType { get; set; }

        /// <summary>
        /// 半检类别
        /// </summary>
        public int SemiCheckCategory { get; set; }

        /// <summary>
        /// 半检工号ID
        /// </summary>
        public int SemiCheckUserID { get; set; }

        /// <summary>
        /// 半检工号
        /// </summary>
        public string SemiCheckUserCode { get; set; }

        /// <summary>
        /// 复检类型
        /// </summary>
        public string ReSemiCheckType { get; set; }

        /// <summary>
        /// 返工工序ID
        /// </summary>
        public int? ReworkProcedureID { get; set; }

        /// <summary>
        /// 返工工序编码
        /// </summary>
        public string ReworkProcedureCode { get; set; }

        /// <summary>
        /// 返工工号ID
        /// </summary>
        public int? ReworkUserID { get; set; }

        /// <summary>
        /// 返工工号
        /// </summary>
        public string ReworkUserCode { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 半检缺陷
        /// </summary>
        public List<SemiCheckDefectEntity> SemiCheckDefects { get; set; }

        /// <summary>
        /// 完成工序ID（逗号分隔，查询条件）
        /// </summary>
        public string CProcedureIDS { get; set; }

        /// <summary>
        /// 完成时间（开始，查询条件）
        /// </summary>
        public DateTime? CDateTimeStart { get; set; }

        /// <summary>
        /// 完成时间（结束，查询条件）
        /// </summary>
        public DateTime? CDateTimeEnd { get; set; }

        /// <summary>
        /// 完成工号（查询条件）
        /// </summary>
        public string CUserCode { get; set; }

        /// <summary>
        /// 产品类别编码（查询条件）
        /// </summary>
        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// 产品编码（查询条件）
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 成型工号（查询条件）
        /// </summary>
        public string GroutingUserCode { get; set; }

        /// <summary>
        /// 注浆日期（开始，查询条件）
        /// </summary>
        public DateTime? GroutingDateTimeStart { get; set; }

        /// <summary>
        /// 注浆日期（结束，查询条件）
        /// </summary>
        public DateTime? GroutingDateTimeEnd { get; set; }

        /// <summary>
        /// 交坯时间（开始，查询条件）
        /// </summary>
        public DateTime? DeliveryDateTimeStart { get; set; }

        /// <summary>
        /// 交坯时间（结束，查询条件）
        /// </summary>
        public DateTime? DeliveryDateTimeEnd { get; set; }

        /// <summary>
        /// 半检时间（开始，查询条件）
        /// </summary>
        public DateTime? SemiCheckDateTimeStart { get; set; }

        /// <summary>
        /// 半检时间（结束，查询条件）
        /// </summary>
        public DateTime? SemiCheckDateTimeEnd { get; set; }

        /// <summary>
        /// 返工工序ID（逗号分隔，查询条件）
        /// </summary>
        public string RProcedureIDS { get; set; }

        /// <summary>
        /// 复检时间（开始，查询条件）
        /// </summary>
        public DateTime? ReSemiCheckDateTimeStart { get; set; }

        /// <summary>
        /// 复检时间（结束，查询条件）
        /// </summary>
        public DateTime? ReSemiCheckDateTimeEnd { get; set; }

        /// <summary>
        /// 复检工号（查询条件）
        /// </summary>
        public string ReSemiCheckUserCode { get; set; }

        /// <summary>
        /// 撤销标识（查询条件）
        /// </summary>
        public string BackOutFlag { get; set; }

        /// <summary>
        /// 撤销时间（开始，查询条件）
        /// </summary>
        public DateTime? BackOutTimeStart { get; set; }

        /// <summary>
        /// 撤销时间（结束，查询条件）
        /// </summary>
        public DateTime? BackOutTimeEnd { get; set; }

        /// <summary>
        /// 撤销工号（查询条件）
        /// </summary>
        public string BackOutUserCode { get; set; }
    }
}
