using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.Json;
using FrameSDK.Query.Providers;

namespace FrameSDK.Query.Searchers;

/// <summary>
/// Turns condition items into one Where over a queryable. Items that a transform provider matches
/// are replaced by what it returns, and those go through the providers again; the rest compare
/// their field with their value. Items that share a non-empty OrGroup are OR-ed, the others
/// AND-ed, and an item whose value is null or empty filters nothing.
/// </summary>
public class QueryableSearcher<T>
{
    private static readonly ITransformProvider[] _providers =
    {
        new LikeTransformProvider(),
        new InTransformProvider(),
        new DateBlockTransformProvider(),
        new UnixTimeTransformProvider()
    };

    private readonly IQueryable<T> _table;
    private readonly IEnumerable<ConditionItem> _items;

    public QueryableSearcher(IQueryable<T> table, IEnumerable<ConditionItem> items)
    {
        _table = table;
        _items = items;
    }

    public IQueryable<T> Search()
    {
        var parameter = Expression.Parameter(typeof(T), "c");
        Expression? all = null;
        var groups = new Dictionary<string, Expression>();
        foreach (var item in _items)
        {
            var condition = Condition(parameter, item);
            if (condition == null)
            {
                continue;
            }
            if (string.IsNullOrEmpty(item.OrGroup))
            {
                all = all == null ? condition : Expression.AndAlso(all, condition);
            }
            else
            {
                groups[item.OrGroup] = groups.TryGetValue(item.OrGroup, out var group) ? Expression.OrElse(group, condition) : condition;
            }
        }
        foreach (var group in groups.Values)
        {
            all = all == null ? group : Expression.AndAlso(all, group);
        }
        return all == null ? _table : _table.Where(Expression.Lambda<Func<T, bool>>(all, parameter));
    }

    #region Conditions
    /// <summary>
    /// One item as a boolean expression; what a provider makes of it is AND-ed together.
    /// </summary>
    private static Expression? Condition(ParameterExpression parameter, ConditionItem item)
    {
        var value = Plain(item.Value);
        if (value == null || (value is string text && text.Length == 0))
        {
            return null;
        }
        item = new ConditionItem(item.Field, item.Method, value);
        var property = Expression.Property(parameter, item.Field);
        var provider = _providers.FirstOrDefault(p => p.Match(item, property.Type));
        if (provider != null)
        {
            Expression? all = null;
            foreach (var part in provider.Transform(item, property.Type))
            {
                var condition = Condition(parameter, part);
                if (condition != null)
                {
                    all = all == null ? condition : Expression.AndAlso(all, condition);
                }
            }
            return all;
        }
        return Compare(property, item.Method, value);
    }

    private static Expression Compare(MemberExpression property, QueryMethod method, object value)
    {
        var type = property.Type;
        switch (method)
        {
            case QueryMethod.StartsWith:
            case QueryMethod.EndsWith:
            case QueryMethod.Contains:
                return Expression.Call(property, typeof(string).GetMethod(method.ToString(), new[] { typeof(string) })!, Value(value.ToString(), typeof(string)));
            case QueryMethod.StdIn:
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type))!;
                foreach (var element in (IEnumerable)value)
                {
                    list.Add(ChangeType(Plain(element), type));
                }
                return Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { type }, Value(list, list.GetType()), property);
        }

        Expression left = property;
        Expression right = Value(ChangeType(value, type), type);
        if (TypeUtil.GetUnNullableType(type) == typeof(string) && method != QueryMethod.Equal && method != QueryMethod.NotEqual)
        {
            // Strings have no ordering operators: compare string.Compare(field, value) with 0.
            left = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) })!, property, right);
            right = Expression.Constant(0);
        }
        return method switch
        {
            QueryMethod.Equal => Expression.Equal(left, right),
            QueryMethod.NotEqual => Expression.NotEqual(left, right),
            QueryMethod.LessThan => Expression.LessThan(left, right),
            QueryMethod.LessThanOrEqual or QueryMethod.DateTimeLessThanOrEqual => Expression.LessThanOrEqual(left, right),
            QueryMethod.GreaterThan => Expression.GreaterThan(left, right),
            QueryMethod.GreaterThanOrEqual => Expression.GreaterThanOrEqual(left, right),
            _ => throw new NotSupportedException(method + " 不能用于 " + property.Member.Name)
        };
    }
    #endregion

    #region Values
    /// <summary>
    /// A value read from JSON as its plain .NET form: text, a bool, an array or null; numbers
    /// stay text until they meet the field's type.
    /// </summary>
    private static object? Plain(object? value)
    {
        if (value is not JsonElement element)
        {
            return value;
        }
        return element.ValueKind switch
        {
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            JsonValueKind.String => element.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Array => element.EnumerateArray().Select(e => Plain(e)).ToArray(),
            _ => element.GetRawText()
        };
    }

    /// <summary>
    /// Converts a value to the field's type; a nullable type takes its underlying type.
    /// </summary>
    private static object? ChangeType(object? value, Type type)
    {
        var target = TypeUtil.GetUnNullableType(type);
        if (value == null || target.IsInstanceOfType(value))
        {
            return value;
        }
        if (target.IsEnum)
        {
            return Enum.Parse(target, value.ToString()!);
        }
        if (target == typeof(Guid))
        {
            return Guid.Parse(value.ToString()!);
        }
        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A property of a captured object rather than a constant, so EF Core sends the value as a
    /// SQL parameter.
    /// </summary>
    private static Expression Value(object? value, Type type)
    {
        var box = Activator.CreateInstance(typeof(SearchValue<>).MakeGenericType(type), value)!;
        return Expression.Property(Expression.Constant(box), "Value");
    }
    #endregion
}

/// <summary>
/// Holds one value of a condition that QueryableSearcher builds.
/// </summary>
internal class SearchValue<TValue>
{
    public SearchValue(TValue value)
    {
        Value = value;
    }

    public TValue Value { get; }
}
