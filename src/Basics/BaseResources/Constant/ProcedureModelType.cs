namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 工序模型类型（TP_SYS_ProcedureModelType.ProcedureModelTypeID，取值同 ProductionModelType）
        /// </summary>
        public enum ProcedureModelType
        {
            /// <summary>
            /// 上料（装窑车）
            /// </summary>
            Loading = ProductionModelType.KILN_TROLLEY_LOADING,

            /// <summary>
            /// 入窑
            /// </summary>
            In = ProductionModelType.KILN_TROLLEY_IN,

            /// <summary>
            /// 出窑
            /// </summary>
            Out = ProductionModelType.KILN_TROLLEY_OUT,

            /// <summary>
            /// 下料（卸窑车）
            /// </summary>
            Unloading = ProductionModelType.KILN_TROLLEY_UNLOADING,

            /// <summary>
            /// 坯体装窑车
            /// </summary>
            AdobeKilnCarRecive = Loading,

            /// <summary>
            /// 坯体窑车入窑
            /// </summary>
            AdobeKilnCarEnter = In,

            /// <summary>
            /// 坯体窑车出窑
            /// </summary>
            AdobeKilnCarExit = Out,

            /// <summary>
            /// 下料（卸窑车，窑车转为无任务）
            /// </summary>
            进窑 = Unloading,

            /// <summary>
            /// 装窑车
            /// </summary>
            MouldLoad = Loading,

            /// <summary>
            /// 补窑车
            /// </summary>
            SagLoad = ProductionModelType.KILN_TROLLEY_SUPPLEMENT,

            /// <summary>
            /// 入窑
            /// </summary>
            DryLoad = In,

            /// <summary>
            /// 装窑车
            /// </summary>
            DatumBasket = Loading,

            /// <summary>
            /// 补窑车
            /// </summary>
            SimpleBasket = ProductionModelType.KILN_TROLLEY_SUPPLEMENT,

            /// <summary>
            /// 入窑
            /// </summary>
            EmptyBasket = In,

            /// <summary>
            /// 下料（卸窑车）
            /// </summary>
            InspectionWarehouse = Unloading
        }
    }
}
