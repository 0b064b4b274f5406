namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 工序节点类型（TP_PC_Procedure.NodeType：1：开始节点，2：过程节点，3：完成节点）
        /// </summary>
        public static class ProcedureNodeType
        {
            /// <summary>
            /// 开始节点
            /// </summary>
            public const int PROCEDURE_EXIT = 1;

            /// <summary>
            /// 过程节点
            /// </summary>
            public const int PROCEDURE_ENTER = 2;

            /// <summary>
            /// 开始节点（交泥开始）
            /// </summary>
            public const int DeliverMudBegin = PROCEDURE_EXIT;

            /// <summary>
            /// 开始节点（初检）
            /// </summary>
            public const int ProcedureChuJian = PROCEDURE_EXIT;

            /// <summary>
            /// 过程节点（出窑过站）
            /// </summary>
            public const int ClinkerOff = PROCEDURE_ENTER;

            /// <summary>
            /// 过程节点（在制品）
            /// </summary>
            public const int 在制品 = PROCEDURE_ENTER;

            /// <summary>
            /// 完成节点（成品质检）
            /// </summary>
            public const int ProductionQC = 3;

            /// <summary>
            /// 完成节点（成品）
            /// </summary>
            public const int 成品 = ProductionQC;
        }
    }
}
