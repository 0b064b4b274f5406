namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 责任类型（1：不记责任工序和责任人，2：只记责任人，3：记责任工序和责任人）
        /// </summary>
        public enum ScrapResponType
        {
            /// <summary>
            /// 工艺责任
            /// </summary>
            TechnologyResponsibility = 1,

            /// <summary>
            /// 入窑前残品
            /// </summary>
            Entry = TechnologyResponsibility,

            /// <summary>
            /// 无责任工序
            /// </summary>
            NoStation = 2,

            /// <summary>
            /// 员工责任
            /// </summary>
            EmpolyeeResponType = NoStation,

            /// <summary>
            /// 生产责任
            /// </summary>
            ProductionResponsibility = 3,

            /// <summary>
            /// 责任工序
            /// </summary>
            ErrorStation = ProductionResponsibility,

            /// <summary>
            /// 入窑后残品
            /// </summary>
            InEntry = ProductionResponsibility,

            /// <summary>
            /// 质检责任
            /// </summary>
            QC = ProductionResponsibility
        }
    }
}
