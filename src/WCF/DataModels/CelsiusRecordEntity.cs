using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 温湿度记录实体（录入及查询条件）
    /// </summary>
    public class CelsiusRecordEntity
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int? RecordID { get; set; }

        /// <summary>
        /// 权限类型
        /// </summary>
        public int? PurviewType { get; set; }

        /// <summary>
        /// 温湿度计ID
        /// </summary>
        public int? ThermometerID { get; set; }

        /// <summary>
        /// 温湿度计编码
        /// </summary>
        public string ThermometerCode { get; set; }

        /// <summary>
        /// 记录日期（查询时为开始日期）
        /// </summary>
        public DateTime? RecordDate { get; set; }

        /// <summary>
        /// 记录日期（查询结束日期）
        /// </summary>
        public DateTime? RecordDateEnd { get; set; }

        /// <summary>
        /// 温度
        /// </summary>
        public decimal? Celsius { get; set; }

        /// <summary>
        /// 湿度
        /// </summary>
        public decimal? Humidity { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        public string ManagerName { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        public DateTime? InsertTime { get; set; }

        /// <summary>
        /// 查看天数
        /// </summary>
        public int? Days { get; set; }
    }
}
