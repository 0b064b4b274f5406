using System.Data;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 服务返回结果
    /// </summary>
    public class ServiceResultEntity
    {
        /// <summary>
        /// 结果
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public ServiceResultStatus Status { get; set; }

        /// <summary>
        /// 其他状态
        /// </summary>
        public int OtherStatus { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public DataSet Data { get; set; }
    }
}
