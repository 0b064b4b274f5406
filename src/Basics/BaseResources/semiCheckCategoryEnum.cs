namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 半检类别
    /// </summary>
    public enum semiCheckCategoryEnum
    {
        /// <summary>
        /// 半检
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 复检
        /// </summary>
        ReCheck = 1,

        /// <summary>
        /// 撤销
        /// </summary>
        Cancel = 2
    }
}
