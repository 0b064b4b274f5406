namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// 数据库设定
    /// </summary>
    public static class DataManager
    {
        /// <summary>
        /// 数据库连接字符串（由服务启动时设定）
        /// </summary>
        public static string ConnectionString { get; set; }
    }
}
