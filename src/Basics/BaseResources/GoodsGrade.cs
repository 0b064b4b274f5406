namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 重烧品标识（IsReFire）
    /// </summary>
    public enum GoodsGrade
    {
        /// <summary>
        /// 非重烧品
        /// </summary>
        NonSpecifiedGoods = 0,

        /// <summary>
        /// 重烧品
        /// </summary>
        RefireingGoods = 1
    }
}
