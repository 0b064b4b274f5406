namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 服务结果状态
        /// </summary>
        public enum ServiceResultStatus
        {
            /// <summary>
            /// 没有数据
            /// </summary>
            DataNone = 1,

            /// <summary>
            /// 没有记录
            /// </summary>
            NoRecord = DataNone
        }
    }
}
