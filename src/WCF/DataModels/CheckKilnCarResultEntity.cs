using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 窑车检查结果
    /// </summary>
    public class CheckKilnCarResultEntity
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 窑车信息
        /// </summary>
        public List<KilnCarInfo> KilnCarInfos { get; set; }
    }
}
