namespace Brisalin.LANLEVO.PRD.Service.DataModels
{
    /// <summary>
    /// 当前登录用户信息
    /// </summary>
    public class SUserInfo
    {
        /// <summary>
        /// 帐套ID
        /// </summary>
        public int AccountID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }
    }
}
