/*
 * Short-named page number, page size, sort and filter fields that QueryModel copies from;
 * GetConditionItems turns the filter list into ConditionItems.
 */
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Models
{
    /// <summary>
    /// 此类是为后台设计器专用, 使用首要字母型属性命名
    /// </summary>
    public class PagingParamModel
    {
        public int pn { get; set; }
        public int ps { get; set; }
        public string? sn { get; set; }
        public OrderType so { get; set; }
        public List<QueryParamModel> i { get; set; }
        public List<OrdersModel> ss { get; set; }
        public List<ConditionItem> GetConditionItems()
        {
            // Keeps the order of i, one item per entry; an empty i gives an empty list and a null
            // i throws.
            List<ConditionItem> l = new List<ConditionItem>();
            foreach (QueryParamModel item in i)
            {
                l.Add(item.GetConditionItem());
            }
            return l;
        }
    }
}
