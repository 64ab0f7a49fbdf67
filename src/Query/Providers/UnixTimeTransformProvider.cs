/*
 * Converts dashed date strings aimed at int, long or DateTime fields. UnixTime maps dates to
 * seconds since 1970 with a fixed 28800-second shift, and FromUnixTime and FromDateTime undo each
 * other. UnixTimeTransformProvider parses the string, stretches a midnight upper bound to the end
 * of its day, and emits the value in the field's own form.
 */
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query.Providers;

public class UnixTime
{
    /// <summary>
    /// Unix时间戳起始时间
    /// </summary>
    static DateTime _baseTime = new DateTime(1970, 1, 1);

    /// <summary>
    /// 将 Unix 时间戳转换为 <see cref="DateTime"/> 值(精确到秒)
    /// </summary>
    /// <param name="timeStamp">长整型时间戳</param>
    public static DateTime FromUnixTime(Int64 timeStamp)
    {
        //add 28800 for timezone
        return new DateTime((timeStamp + 28800) * 10000000 + _baseTime.Ticks);
    }

    /// <summary>
    /// 将 <see cref="DateTime"/> 值 转换为 Unix 时间戳值
    /// </summary>
    /// <param name="dateTime">时间</param>
    public static Int64 FromDateTime(DateTime dateTime)
    {
        // Divides the tick difference by 10,000,000 ticks per second, dropping any fraction, then
        // removes the same 28800 offset. For example, the base time plus 28800 seconds gives 0.
        return ((dateTime.Ticks - _baseTime.Ticks) / 10000000 - 28800);
    }
}

public class UnixTimeTransformProvider : ITransformProvider
{
    /// <summary>
    /// Fires only when the field is int, long or DateTime (nullable or not), the value is not
    /// already of that type, and its string contains a dash.
    /// </summary>
    public bool Match(ConditionItem item, Type type)
    {
        var underlyingType = TypeUtil.GetUnNullableType(type);
        return ((underlyingType == typeof(int) && !(item.Value is int))
            || (underlyingType == typeof(Int64) && !(item.Value is Int64))
            || (underlyingType == typeof(DateTime) && !(item.Value is DateTime)))
            && item.Value.ToString().Contains("-");
    }

    public IEnumerable<ConditionItem> Transform(ConditionItem item, Type type)
    {
        type = TypeUtil.GetUnNullableType(type);
        DateTime time;
        var success = DateTime.TryParse(item.Value.ToString(), out time);
        if (success)
        {
            var method = item.Method;
            // Upper bounds switch to DateTimeLessThanOrEqual. A time of exactly 00:00:00 moves to
            // 23:59:59.999 of the same date, so that whole day is included.
            if (item.Method == QueryMethod.LessThan || item.Method == QueryMethod.LessThanOrEqual)
            {
                method = QueryMethod.DateTimeLessThanOrEqual;
                if (time.Hour == 0 && time.Minute == 0 && time.Second == 0)
                {
                    time = time.AddDays(1).AddMilliseconds(-1);
                }
            }
            object value = null;
            // type is unwrapped above, so int? and long? fields get a timestamp like int and long.
            if (type == typeof(DateTime))
            {
                value = time;
            }

            else if (type == typeof(int))
            {
                // int fields receive the long timestamp cast down to int.
                value = (int)UnixTime.FromDateTime(time);
            }

            else if (type == typeof(Int64))
            {
                value = UnixTime.FromDateTime(time);
            }

            else
            {
                // Reached only for a type outside the three that Match accepts.
                value = time;
            }

            return new List<ConditionItem>() {
                new ConditionItem(item.Field, method ,value)
            };
        }
        else
        {
            // A string that does not parse keeps the original method and is converted to the field
            // type with Convert.ChangeType, which throws if the conversion fails.
            return new List<ConditionItem>() {
                new ConditionItem(item.Field, item.Method,Convert.ChangeType(item.Value, type))
            };
        }
    }
}
