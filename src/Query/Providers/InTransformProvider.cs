/*
 * Rewrites an In condition into one StdIn condition whose value is an array. An array value is
 * kept as it is, and any other value is turned into its string and split on commas.
 */
using FrameSDK.Query.Searchers;
namespace FrameSDK.Query.Providers;

public class InTransformProvider : ITransformProvider
{
    public bool Match(ConditionItem item, Type type)
    {
        return item.Method == QueryMethod.In;
    }

    public IEnumerable<ConditionItem> Transform(ConditionItem item, Type type)
    {
        var list = item.Value as Array;
        if (list == null)
        {
            // ToString is called on the value, so it must not be null here. For example, "1,2,3"
            // becomes ["1","2","3"], while an empty string leaves list null, so StdIn receives
            // null.
            var strList = item.Value.ToString();
            if (!string.IsNullOrEmpty(strList))
            {
                list = strList.Split(",");
            }
        }
        return new List<ConditionItem>() {
            new ConditionItem(item.Field, QueryMethod.StdIn,list)
        };
    }
}
