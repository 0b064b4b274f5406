namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 是否
        /// </summary>
        public enum YesOrNo
        {
            /// <summary>
            /// 否
            /// </summary>
            NO = 0,

            /// <summary>
            /// 是
            /// </summary>
            YES = 1
        }
    }
}
