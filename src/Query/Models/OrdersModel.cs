using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Models
{
    /// <summary>
    /// One sort entry: k is the field name and v the direction.
    /// </summary>
    public class OrdersModel
    {
        /// <summary>
        /// 字段
        /// </summary>
        public string k { get; set; }

        /// <summary>
        /// 排序方式
        /// </summary>
        public OrderType v { get; set; }
    }
}
