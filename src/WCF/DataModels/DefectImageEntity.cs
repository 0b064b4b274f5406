namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 缺陷图片实体
    /// </summary>
    public class DefectImageEntity
    {
        /// <summary>
        /// 图片内容
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// 缩略图路径
        /// </summary>
        public string ThumbnailPath { get; set; }
    }
}
