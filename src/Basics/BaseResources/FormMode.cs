namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 编辑状态
    /// </summary>
    public enum FormMode
    {
        /// <summary>
        /// 新增
        /// </summary>
        Create = 0
    }
}
