namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 操作状态（成功时为影响行数）
    /// </summary>
    public enum OperateStatus
    {
        /// <summary>
        /// 没有操作对象
        /// </summary>
        NonObject = -1,

        /// <summary>
        /// 数据已被删除或修改
        /// </summary>
        DataHasBeenDeleted = -2,

        /// <summary>
        /// 数据已审核，不能修改
        /// </summary>
        DataOverdue = -3
    }
}
