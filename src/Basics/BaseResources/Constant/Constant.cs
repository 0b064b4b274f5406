namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 常量定义
    /// </summary>
    public static partial class Constant
    {
        /// <summary>
        /// 系统模块：生产管理（图片保存的模块文件夹）
        /// </summary>
        public const string SYSTEM_MODULE_PM = "PM";

        /// <summary>
        /// 报废原因：报废
        /// </summary>
        public const string SCRAPTYPE_WASTE = "报废";

        /// <summary>
        /// 报废原因：半检不合格
        /// </summary>
        public const string SCRAPTYPE_NOPASS = "半检不合格";

        /// <summary>
        /// 报废原因：复检不合格
        /// </summary>
        public const string SCRAPTYPE_NOPASSREWORK = "复检不合格";

        /// <summary>
        /// 报废原因：次品
        /// </summary>
        public const string SCRAPTYPE_SUBSTANDARD = "次品";
    }
}
