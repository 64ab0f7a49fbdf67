/*
 * Turns a Like pattern containing * wildcards into conditions that all apply to the field. Text
 * before the first * becomes StartsWith, text after the last * becomes EndsWith, and each
 * non-empty piece in between becomes Contains.
 */
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Providers;

public class LikeTransformProvider : ITransformProvider
{
    public bool Match(ConditionItem item, Type type)
    {
        return item.Method == QueryMethod.Like;
    }

    public IEnumerable<ConditionItem> Transform(ConditionItem item, Type type)
    {
        var likes = item.Value.ToString().Split('*');
        // A value with no * at all becomes an exact Equal on the original value.
        if (likes.Length == 1)
        {
            return new List<ConditionItem>() {
            new ConditionItem(item.Field, QueryMethod.Equal,item.Value)
        };
        }
        var list = new List<ConditionItem>();
        if (!string.IsNullOrEmpty(likes.First()))
        {
            list.Add(new ConditionItem(item.Field, QueryMethod.StartsWith, likes.First()));
        }
        if (!string.IsNullOrEmpty(likes.Last()))
        {
            list.Add(new ConditionItem(item.Field, QueryMethod.EndsWith, likes.Last()));
        }
        // Middle pieces are indexes 1 to Length-2. For example, "ab*cd*ef" gives StartsWith ab,
        // EndsWith ef and Contains cd. "*x*" gives only Contains x, and "*" alone yields an empty
        // list.
        for (int i = 1; i <= likes.Length - 2; i++)
        {
            if (!string.IsNullOrEmpty(likes[i]))
            {
                list.Add(new ConditionItem(item.Field, QueryMethod.Contains, likes[i]));
            }
        }
        return list;
    }
}
