namespace FrameSDK.Query.Searchers
{
    /// <summary>
    /// 排序方式。
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// 升序排序。
        /// </summary>
        asc = 1,

        /// <summary>
        /// 降序排序。
        /// </summary>
        desc = 2,
    }
}
