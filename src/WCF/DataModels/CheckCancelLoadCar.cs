namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 撤销装窑车检查结果
    /// </summary>
    public class CheckCancelLoadCar
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 窑车编码
        /// </summary>
        public string KilnCarCode { get; set; }
    }
}
