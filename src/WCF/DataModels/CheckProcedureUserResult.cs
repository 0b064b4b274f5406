namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 工序生产工号检查结果
    /// </summary>
    public class CheckProcedureUserResult
    {
        /// <summary>
        /// 工号ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 工号名称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 是否公坯
        /// </summary>
        public int Ispublicbody { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg { get; set; }
    }
}
