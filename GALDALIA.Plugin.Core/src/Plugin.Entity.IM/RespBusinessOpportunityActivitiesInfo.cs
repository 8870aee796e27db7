namespace GALDALIA.Plugin.Entity.IM
{
    /// <summary>
    /// 商机活动（轮播卡片）
    /// </summary>
    public class RespBusinessOpportunityActivitiesInfo
    {
        public string ActivityId { get; set; }

        /// <summary>
        /// 活动文字
        /// </summary>
        public string MassContent { get; set; }

        /// <summary>
        /// 活动图片地址
        /// </summary>
        public string PicAddress { get; set; }
    }
}
