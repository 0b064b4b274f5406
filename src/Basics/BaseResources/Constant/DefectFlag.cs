namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 是否返修（0：否，1：可用，2：不可用）
        /// </summary>
        public enum DefectFlag
        {
            /// <summary>
            /// 返修可用
            /// </summary>
            YES_OK = 1,

            /// <summary>
            /// 返修不可用
            /// </summary>
            YES_NO = 2,

            /// <summary>
            /// 无不良，可用
            /// </summary>
            OK = YES_OK
        }
    }
}
