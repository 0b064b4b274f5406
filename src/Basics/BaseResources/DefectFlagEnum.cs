namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 是否返修（DefectFlag）
    /// </summary>
    public enum DefectFlagEnum
    {
        /// <summary>
        /// 重烧坯体（返修不可用）
        /// </summary>
        Reburning = 2
    }
}
