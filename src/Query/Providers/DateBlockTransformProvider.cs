/*
 * Expands a DateBlock condition into two conditions on the same field: a lower bound
 * (GreaterThanOrEqual) and an upper bound (LessThan). Both carry the original value unchanged.
 */
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Providers;

public class DateBlockTransformProvider : ITransformProvider
{
    /// <summary>
    /// Matching looks at the method alone, so the property type passed in plays no part.
    /// </summary>
    public bool Match(ConditionItem item, Type type)
    {
        return item.Method == QueryMethod.DateBlock;
    }

    public IEnumerable<ConditionItem> Transform(ConditionItem item, Type type)
    {
        return new List<ConditionItem>() {
            new ConditionItem(item.Field, QueryMethod.GreaterThanOrEqual,item.Value),
            new ConditionItem(item.Field, QueryMethod.LessThan,item.Value)
        };
    }
}
