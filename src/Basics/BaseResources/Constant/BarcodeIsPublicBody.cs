namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 条码是否公坯（IsPublicBody）
        /// </summary>
        public enum BarcodeIsPublicBody
        {
            /// <summary>
            /// 公坯
            /// </summary>
            YES = 1
        }
    }
}
