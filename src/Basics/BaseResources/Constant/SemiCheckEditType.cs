namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 半检编辑类型
        /// </summary>
        public enum SemiCheckEditType
        {
            /// <summary>
            /// 新增半检
            /// </summary>
            NewSemiCheck = 0,

            /// <summary>
            /// 修改半检
            /// </summary>
            EditSemiCheck = 1,

            /// <summary>
            /// 修改不合格品
            /// </summary>
            EditNoPass = 2
        }
    }
}
