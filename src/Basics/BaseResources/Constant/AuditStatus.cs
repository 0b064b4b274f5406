namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 审核状态（0：未审核，1：审核通过）
        /// </summary>
        public enum AuditStatus
        {
            /// <summary>
            /// 审核通过
            /// </summary>
            Audit = 1,

            /// <summary>
            /// 审核通过
            /// </summary>
            AuditStatus_YES = Audit,

            /// <summary>
            /// 审核通过
            /// </summary>
            Pass = Audit,

            /// <summary>
            /// 审核通过
            /// </summary>
            Passed = Audit,

            /// <summary>
            /// 审核通过
            /// </summary>
            Allow = Audit
        }
    }
}
