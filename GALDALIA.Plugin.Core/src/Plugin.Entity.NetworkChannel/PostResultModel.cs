namespace GALDALIA.Plugin.Entity.NetworkChannel
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class PostResultModel
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 接口执行是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 接口异常信息(Success为false才有该值)
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 返回数据（Model的文本）
        /// </summary>
        public string ResultData
        {
            get { return Model != null ? Model.ToString() : string.Empty; }
            set { }
        }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Model { get; set; }
    }
}
