namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 送检状态（TP_PM_InCheckedDetail.InCheckedFlag）
        /// </summary>
        public static class InCheckedFlag
        {
            /// <summary>
            /// 单据建立默认值
            /// </summary>
            public const int NewBill = 0;

            /// <summary>
            /// 送检成功
            /// </summary>
            public const int CheckSuccess = 1;

            /// <summary>
            /// 送检失败
            /// </summary>
            public const int CheckFail = 2;
        }
    }
}
