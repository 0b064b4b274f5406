namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    /// <summary>
    /// 生产记录模型类型（TP_PC_Procedure.ModelType 1～4，这些工序的窑车信息不从条码关联取）
    /// </summary>
    public enum ProductionRecordingTypeEnum
    {
        /// <summary>
        /// 模型类型1
        /// </summary>
        CarLadenDryModel = 1,

        /// <summary>
        /// 模型类型2
        /// </summary>
        ConveyorDryModel = 2,

        /// <summary>
        /// 模型类型3
        /// </summary>
        BasinDryModel = 3,

        /// <summary>
        /// 模型类型4
        /// </summary>
        HandDryModel = 4
    }
}
