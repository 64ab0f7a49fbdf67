/*
 * Applies sorting to an IQueryable by property name. The non-generic OrderBy maps a runtime
 * property Type to a compile-time key type. The two-type OrderBy then chooses first-level or
 * follow-up ordering and ascending or descending, and four helpers build a lambda reading the
 * property and pass it to Queryable's OrderBy, OrderByDescending, ThenBy or ThenByDescending. The
 * caller supplies the ParameterExpression, and isThen may be true only for a query already ordered
 * by an earlier call.
 */
using System.Linq.Expressions;
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query;

public static class SortExtension
{
    /// <summary>
    /// These cached Type objects are compared with == against propertyType. Each nullable form is
    /// listed separately because typeof(int?) is a different type from typeof(int).
    /// </summary>
    private static Type kString = typeof(string);
    private static Type kDateTime = typeof(DateTime);
    private static Type kDateTimeN = typeof(DateTime?);
    private static Type kInteger = typeof(int);
    private static Type kIntegerN = typeof(int?);
    private static Type kDecimal = typeof(decimal);
    private static Type kDecimalN = typeof(decimal?);
    private static Type kBoolean = typeof(bool);
    private static Type kBooleanN = typeof(bool?);
    private static Type kDouble = typeof(double);
    private static Type kDoubleN = typeof(double?);
    private static Type kSingle = typeof(Single);
    private static Type kSingleN = typeof(Single?);
    private static Type kInt16 = typeof(Int16);
    private static Type kInt16N = typeof(Int16?);
    private static Type kInt64 = typeof(Int64);
    private static Type kInt64N = typeof(Int64?);

    /// <summary>
    /// The key type must equal the property type, because Expression.Lambda&lt;Func&lt;T,
    /// TKey&gt;&gt; needs a body of that type. This chain supplies the matching TKey for each
    /// listed type, so for example an int? property selects OrderBy&lt;T, int?&gt;.
    /// </summary>
    public static IQueryable<T> OrderBy<T>(this IQueryable<T> query,
        ParameterExpression parameter, string prop, Type propertyType, OrderType orderType, bool isThen)
    {
        if (propertyType == kString)
        {
            return OrderBy<T, string>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kDateTime)
        {
            return OrderBy<T, DateTime>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kDateTimeN)
        {
            return OrderBy<T, DateTime?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kInteger)
        {
            return OrderBy<T, int>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kIntegerN)
        {
            return OrderBy<T, int?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kDecimal)
        {
            return OrderBy<T, decimal>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kDecimalN)
        {
            return OrderBy<T, decimal?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kBoolean)
        {
            return OrderBy<T, bool>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kBooleanN)
        {
            return OrderBy<T, bool?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kDouble)
        {
            return OrderBy<T, double>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kDoubleN)
        {
            return OrderBy<T, double?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kSingle)
        {
            return OrderBy<T, Single>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kSingleN)
        {
            return OrderBy<T, Single?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kInt16)
        {
            return OrderBy<T, Int16>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kInt16N)
        {
            return OrderBy<T, Int16?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kInt64)
        {
            return OrderBy<T, Int64>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else if (propertyType == kInt64N)
        {
            return OrderBy<T, Int64?>(query, parameter, prop, propertyType, orderType, isThen);
        }
        else
        {
            // Any property type not listed above is handled with a string key.
            return OrderBy<T, string>(query, parameter, prop, propertyType, orderType, isThen);
        }
    }

    /// <summary>
    /// When isThen is false, the result starts a new primary ordering. When true, it is appended to
    /// the ordering the query already has.
    /// </summary>
    public static IQueryable<T> OrderBy<T, TKey>(IQueryable<T> query,
        ParameterExpression parameter, string prop, Type propertyType, OrderType orderType, bool isThen)
    {
        if (!isThen)
        {
            // Any orderType other than asc sorts descending.
            if (orderType == OrderType.asc)
            {
                return OrderByAsc<T, TKey>(query, parameter, prop);
            }
            else
            {
                return OrderByDesc<T, TKey>(query, parameter, prop);
            }
        }
        else
        {
            if (orderType == OrderType.asc)
            {
                return ThenByAsc<T, TKey>(query, parameter, prop);
            }
            else
            {
                return ThenByDesc<T, TKey>(query, parameter, prop);
            }
        }
    }

    public static IQueryable<T> OrderByAsc<T, TKey>(IQueryable<T> query,
        ParameterExpression parameter, string prop)
    {
        // Expression.Property looks up prop by name on the parameter's type and throws
        // ArgumentException if there is no such property. For example, prop Name builds x =>
        // x.Name.
        var body = Expression.Property(parameter, prop);
        var selector = Expression.Lambda<Func<T, TKey>>(body, parameter);
        return query.OrderBy(selector);
    }

    public static IQueryable<T> OrderByDesc<T, TKey>(IQueryable<T> query,
       ParameterExpression parameter, string prop)
    {
        var body = Expression.Property(parameter, prop);
        var selector = Expression.Lambda<Func<T, TKey>>(body, parameter);
        return query.OrderByDescending(selector);
    }

    public static IQueryable<T> ThenByAsc<T, TKey>(IQueryable<T> query,
        ParameterExpression parameter, string prop)
    {
        var body = Expression.Property(parameter, prop);
        var selector = Expression.Lambda<Func<T, TKey>>(body, parameter);
        // The cast assumes the query came from an earlier OrderBy. A query whose type does not
        // implement IOrderedQueryable<T> makes the cast throw InvalidCastException.
        return ((IOrderedQueryable<T>)query).ThenBy(selector);
    }

    public static IQueryable<T> ThenByDesc<T, TKey>(IQueryable<T> query,
       ParameterExpression parameter, string prop)
    {
        var body = Expression.Property(parameter, prop);
        var selector = Expression.Lambda<Func<T, TKey>>(body, parameter);
        // Same as ThenByAsc, but it adds a descending secondary key.
        return ((IOrderedQueryable<T>)query).ThenByDescending(selector);
    }

}
