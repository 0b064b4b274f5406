namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 生产线节点类型（NodeType）
    /// </summary>
    public enum ProductionLineNodeType
    {
        /// <summary>
        /// 进度节点（在制品）
        /// </summary>
        StageProgressNode = 2,

        /// <summary>
        /// 完成节点（成品）
        /// </summary>
        FinishProduNode = 3
    }
}
