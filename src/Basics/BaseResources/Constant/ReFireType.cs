namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 是否重烧（IsReFire）
        /// </summary>
        public enum ReFireType
        {
            /// <summary>
            /// 否
            /// </summary>
            NO = 0
        }
    }
}
