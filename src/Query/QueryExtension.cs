/*
 * Adds IQueryable extension methods that sort by property names given as strings and apply a query
 * model's filters, sorting and paging. The sorting helpers look up the named property's type
 * through reflection and pass one shared parameter expression to a five-argument OrderBy overload,
 * with a flag that marks later keys as then-by. The model entry points choose single-field or
 * multi-field sorting depending on whether Sorts is set. They keep only the condition items that
 * match the prefix before building a QueryableSearcher. They then page the result and write the
 * clamped page number and total row count back into the model, where ListWhere reads them to fill
 * a ListModel.
 */
using System.Linq.Expressions;
using FrameSDK.Query.Models;
using FrameSDK.Query.Searchers;

namespace FrameSDK.Query;

public static class QueryExtension
{

    /// <summary>
    /// 升序排序
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="source"></param>
    /// <param name="propertyStr"></param>
    /// <returns></returns>
    public static IQueryable<TEntity> OrderBy<TEntity>(this IQueryable<TEntity> source, string propertyStr)
    {
        var type = typeof(TEntity);
        var param = Expression.Parameter(type, "e"); //创建表达式变量参数
        // GetProperty matches a public property by exact, case-sensitive name; if none matches it
        // returns null and reading PropertyType throws NullReferenceException, so propertyStr must
        // name a real property of TEntity.
        var propertyType = type.GetProperty(propertyStr)!.PropertyType;
        var order = OrderType.asc;
        var thenBy = false;
        return source.OrderBy(param, propertyStr, propertyType, order, thenBy);
    }

    /// <summary>
    /// 降序排
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="source"></param>
    /// <param name="propertyStr"></param>
    /// <returns></returns>
    public static IQueryable<TEntity> OrderByDescending<TEntity>(this IQueryable<TEntity> source, string propertyStr)
    {
        var type = typeof(TEntity);
        var param = Expression.Parameter(type, "e"); //创建表达式变量参数
        var propertyType = type.GetProperty(propertyStr)!.PropertyType;
        // The same steps as the ascending helper; only the direction differs.
        var order = OrderType.desc;
        var thenBy = false;
        return source.OrderBy(param, propertyStr, propertyType, order, thenBy);
    }

    /// <summary>
    /// 多重排序功能，需多次使用，使用方法以此调用List<OrdersModel>的排序字段和排序方式(从左至右)
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="source"></param>
    /// <param name="sorts"></param>
    /// <returns></returns>
    public static IQueryable<TEntity> OrderBy<TEntity>(this IQueryable<TEntity> source, List<OrdersModel> sorts)
    {
        // An empty list returns the query unchanged, with no ordering applied.
        if (sorts.Count == 0) return source;
        var type = typeof(TEntity);
        // One parameter is created and reused, so every sort key is built against the same "e".
        var param = Expression.Parameter(type, "e"); //创建表达式变量参数

        var times = 0;
        foreach (var sort in sorts)
        {
            // sort.k is the property name and sort.v the direction; an unknown name throws as in
            // the single-field helpers.
            var propertyType = type.GetProperty(sort.k)!.PropertyType;
            // times counts iterations and equals 1 only on the first entry, so the first key is
            // passed thenBy false and every later key true; for [Name asc, Id desc], Name goes
            // with false and Id with true.
            if (Interlocked.Increment(ref times) == 1)
            {
                source = source.OrderBy(param, sort.k, propertyType, sort.v, false);
            }
            else
            {
                source = source.OrderBy(param, sort.k, propertyType, sort.v, true);
            }

        }
        return source;
    }


    /// <summary>
    /// 按照指定属性、指定排序方向排序
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="source"></param>
    /// <param name="propertyStr"></param>
    /// <param name="sortOrder"></param>
    /// <returns></returns>
    public static IQueryable<TEntity> OrderBy<TEntity>(this IQueryable<TEntity> source, string propertyStr, OrderType sortOrder)
    {
        var type = typeof(TEntity);
        var param = Expression.Parameter(type, "e"); //创建表达式变量参数
        // The same lookup as the other single-field helpers, with the direction chosen by the
        // caller.
        var propertyType = type.GetProperty(propertyStr)!.PropertyType;
        var thenBy = false;
        return source.OrderBy(param, propertyStr, propertyType, sortOrder, thenBy);
    }

    /// <summary>
    /// WMS专用，支持Query 参数
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="table"></param>
    /// <param name="model">查询模型</param>
    /// <param name="prefix">前缀</param>
    /// <returns></returns>
    public static IQueryable<TEntity> Where<TEntity>(this IQueryable<TEntity> table, Models.QueryModel model, string prefix = "") where TEntity : class
    {
        IQueryable<TEntity> tj;
        // A null Sorts selects the SortName/SortOrder path, and SortOrder must then have a value;
        // a non-null Sorts list, even an empty one, takes precedence and SortName is ignored.
        if (model.Sorts == null)
        {
            tj = Where(table, model.Items!, model.SortName!, model.SortOrder!.Value, prefix);
        }
        else
        {
            tj = Where(table, model.Items!, model.Sorts, prefix);
        }

        // A PageSize of -1 turns paging off: the filtered, sorted query is returned whole, and
        // PageNo and RowCount keep whatever the caller set.
        if (model.PageSize == -1) return tj;

        // Paging runs Count() on the full query, so the source is evaluated once for the total and
        // again when the returned page is enumerated.
        var pageSize = (int)model.PageSize!.Value; //每页记录数
        if (pageSize == -1) return tj;
        var pageNo = (int)model.PageNo!.Value; //分页页码

        //获取总记录数
        var rowCount = tj.Count();

        //计算总页数
        var pageCount = rowCount / pageSize;

        //总页数有小数则直接加 1
        if (rowCount % pageSize > 0) pageCount += 1;

        //根据请求的
        if (rowCount > pageSize)
        {
            // Trace: rowCount 23 and pageSize 10 give pageCount 2, plus 1 for the remainder, so 3;
            // a pageNo of -1 selects that last page, 0 or below becomes 1, and 7 is clamped to 3.
            if (pageNo == -1)
            {
                pageNo = pageCount;
            }
            else
            {
                if (pageNo <= 0) pageNo = 1;
                if (pageNo > pageCount) pageNo = pageCount;
            }
        }
        else
        {
            // When every row fits on one page, any requested page becomes 1, including -1 and
            // values past the end.
            pageNo = 1;
        }

        // The write-back lets callers such as ListWhere report the page actually served and the
        // total before Skip/Take; with pageNo 3 and pageSize 10 the result skips 20 rows and takes
        // 10.
        model.PageNo = pageNo;
        model.RowCount = rowCount;
        //分页数据
        return tj.Skip((pageNo - 1) * (int)model.PageSize!.Value).Take((int)model.PageSize!.Value);
    }

    /// <summary>
    /// WMS专用，支持Query 参数
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="table"></param>
    /// <param name="model">查询模型</param>
    /// <param name="prefix">前缀</param>
    /// <returns></returns>
    public static IQueryable<TEntity> ModelWhere<TEntity>(this IQueryable<TEntity> table, Models.QueryModel model, string prefix = "") where TEntity : class
    {
        IQueryable<TEntity> tj;
        if (model.Sorts == null)
        {
            // This is the filter-and-sort half of Where with no paging, so chaining ModelWhere and
            // then ModelPaging gives the same query as Where.
            tj = Where(table, model.Items!, model.SortName!, model.SortOrder!.Value, prefix);
        }
        else
        {
            tj = Where(table, model.Items!, model.Sorts, prefix);
        }

        return tj;
    }

    public static IQueryable<TEntity> ModelPaging<TEntity>(this IQueryable<TEntity> qy, Models.QueryModel model) where TEntity : class
    {
        // Applies the same -1 check, page clamping and write-back of PageNo and RowCount as Where,
        // to any query, so a caller can reshape the query between ModelWhere and this call.
        if (model.PageSize == -1) return qy;

        var pageSize = (int)model.PageSize!.Value; //每页记录数
        if (pageSize == -1) return qy;
        var pageNo = (int)model.PageNo!.Value; //分页页码

        //获取总记录数
        var rowCount = qy.Count();

        //计算总页数
        var pageCount = rowCount / pageSize;

        //总页数有小数则直接加 1
        if (rowCount % pageSize > 0) pageCount += 1;

        //根据请求的
        if (rowCount > pageSize)
        {
            if (pageNo == -1)
            {
                pageNo = pageCount;
            }
            else
            {
                if (pageNo <= 0) pageNo = 1;
                if (pageNo > pageCount) pageNo = pageCount;
            }
        }
        else
        {
            pageNo = 1;
        }

        model.PageNo = pageNo;
        model.RowCount = rowCount;
        //分页数据

        return qy.Skip((pageNo - 1) * (int)model.PageSize!.Value).Take((int)model.PageSize!.Value);
    }


    /// <summary>
    /// WMS专用，支持Query 参数
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="table"></param>
    /// <param name="model">查询模型</param>
    /// <param name="prefix">前缀</param>
    /// <returns></returns>
    public static object ListWhere<TEntity>(this IQueryable<TEntity> table, Models.QueryModel model, string prefix = "") where TEntity : class
    {
        // Where fills model.RowCount and model.PageNo as a side effect, so it must run before they
        // are read; ToArray executes the page query. When PageSize is -1 nothing is written back,
        // so PageNo must already have a value or .Value throws.
        var qy = table.Where(model, prefix);

        return new Models.ListModel
        {
            rs = true,
            rowCount = model.RowCount,
            list = qy.ToArray(),
            pageNo = (int)model.PageNo!.Value,
            pageSize = (int)model.PageSize!.Value
        };
    }

    /// <summary>
    /// WMS专用，支持Query 参数
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="table"></param>
    /// <param name="model"></param>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public static object ListWhereX<TEntity>(this IQueryable<TEntity> table, Models.QueryModel model, string prefix = "") where TEntity : class
    {
        // Builds the same ListModel as ListWhere, from the same call to Where.
        var qy = table.Where(model, prefix);

        return new Models.ListModel
        {
            rs = true,
            rowCount = model.RowCount,
            list = qy.ToArray(),
            pageNo = (int)model.PageNo!.Value,
            pageSize = (int)model.PageSize!.Value
        };
    }

    /// <summary>
    /// WMS专用，支持Query 参数
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="table"></param>
    /// <param name="items"></param>
    /// <param name="sortName"></param>
    /// <param name="sortOrder"></param>
    /// <param name="prefix"></param>
    /// <returns></returns>
    static IQueryable<TEntity> Where<TEntity>(IQueryable<TEntity> table,
        IEnumerable<Searchers.ConditionItem> items, string sortName, OrderType sortOrder, string prefix = "")
    {
        // A blank prefix keeps only conditions whose Prefix is null or empty; any other prefix
        // keeps only exact matches, so one condition list can serve several queries. c1 is lazy
        // and is enumerated again by Count and by the searcher.
        var c1 = string.IsNullOrWhiteSpace(prefix)
            ? items.Where(c => string.IsNullOrEmpty(c.Prefix))
            : items.Where(c => c.Prefix == prefix);

        // If no conditions remain, the searcher is skipped and the table is only sorted, and only
        // when SortName is given.
        if (c1.Count() > 0)
        {
            if (!string.IsNullOrWhiteSpace(sortName))
            {
                // Filtering runs before sorting, so the ordering applies to the searcher's result.
                return new Searchers.QueryableSearcher<TEntity>(table, c1).Search().OrderBy(sortName, sortOrder);
            }

            return new Searchers.QueryableSearcher<TEntity>(table, c1).Search();
        }

        if (!string.IsNullOrWhiteSpace(sortName))
        {
            return table.OrderBy(sortName, sortOrder);
        }

        return table;
    }

    /// <summary>
    /// WMS专用，支持Query 参数
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="table"></param>
    /// <param name="items"></param>
    /// <param name="sorts"></param>
    /// <param name="prefix"></param>
    /// <returns></returns>
    static IQueryable<TEntity> Where<TEntity>(IQueryable<TEntity> table,
        IEnumerable<Searchers.ConditionItem> items, List<OrdersModel> sorts, string prefix = "")
    {
        // The same prefix selection as the single-sort overload.
        var c1 = string.IsNullOrWhiteSpace(prefix)
            ? items.Where(c => string.IsNullOrEmpty(c.Prefix))
            : items.Where(c => c.Prefix == prefix);
        if (c1.Count() > 0)
        {
            // Here an empty sorts list means no ordering; the callers choose this overload
            // whenever Sorts is non-null.
            if (sorts.Count > 0)
            {
                return new Searchers.QueryableSearcher<TEntity>(table, c1).Search().OrderBy( sorts);
            }

            return new Searchers.QueryableSearcher<TEntity>(table, c1).Search();
        }

        if (sorts.Count > 0)
        {
            return table.OrderBy( sorts);
        }

        return table;
    }
}
