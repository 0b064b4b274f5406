namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 生产执行操作结果
    /// </summary>
    public class PMResultEntity
    {
        /// <summary>
        /// 操作状态
        /// </summary>
        public int OperateStatus { get; set; }

        /// <summary>
        /// 操作主键
        /// </summary>
        public int OperateKey { get; set; }
    }
}
