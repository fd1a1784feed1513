namespace VeldaNo.DB
{
    /// <summary>
    /// 回传给请求设备数据的标记类
    /// </summary>
    public class ReturnMessage
    {
        /// <summary>
        /// 是否成功的标记
        /// </summary>
        public bool IsSuccess = false;
        /// <summary>
        /// 补充说明
        /// </summary>
        public string Message = string.Empty;
        /// <summary>
        /// 回传数据的Json数据
        /// </summary>
        public string BackJsonStr = string.Empty;
    }
}
