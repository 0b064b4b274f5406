namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 节点类型（NodeType）
    /// </summary>
    public enum NodeTypeEnum
    {
        /// <summary>
        /// 开始节点
        /// </summary>
        StartNode = 1,

        /// <summary>
        /// 过程节点（非开始）
        /// </summary>
        RefireNode = 2
    }
}
