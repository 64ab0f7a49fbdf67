/*
 * One filter entry in short-named form, holding key, field, value, method and group;
 * GetConditionItem passes them to ConditionItem as key, field, method, value, group.
 */
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Models
{
    public class QueryParamModel
    {
        public string k { get; set; }
        public string f { get; set; }
        public object v { get; set; }
        public QueryMethod m { get; set; }
        public string g { get; set; }

        public ConditionItem GetConditionItem()
        {
            return new ConditionItem(k, f, m, v, g);
        }
    }
}
