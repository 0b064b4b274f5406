namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 窑车信息（列名与窑车检查结果游标一致）
    /// </summary>
    public class KilnCarInfo
    {
        /// <summary>
        /// 窑车ID
        /// </summary>
        public int KilnCarID { get; set; }

        /// <summary>
        /// 窑车编码
        /// </summary>
        public string KilnCarCode { get; set; }

        /// <summary>
        /// 窑车名称
        /// </summary>
        public string KilnCarName { get; set; }

        /// <summary>
        /// 窑车状态
        /// </summary>
        public int KilnCarStatus { get; set; }
    }
}
