namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 工序模型类型（TP_PC_Procedure.ModelType 1～4，这些工序的窑车信息不从条码关联取）
    /// </summary>
    public enum E_ModelType
    {
        /// <summary>
        /// 模型类型1
        /// </summary>
        Body = 1,

        /// <summary>
        /// 模型类型2
        /// </summary>
        Glaze = 2,

        /// <summary>
        /// 模型类型3
        /// </summary>
        Size_A = 3,

        /// <summary>
        /// 模型类型4
        /// </summary>
        Size_S = 4
    }
}
