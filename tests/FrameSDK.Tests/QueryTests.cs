/*
 * Exercises the query layer. JSON text or a PagingParamModel becomes a QueryModel whose items
 * filter, sort and page the info table through LoggingContext. QueryableSearcher and the OrderBy
 * extensions apply the same conditions to in-memory Stamped objects. The constructor seeds four
 * rows under a unique app name, plus one row under a different name. Every JSON query begins with
 * an equality item on the unique name, so rows from other runs stay out of the expected lists.
 * Later sections check page clamping, sortString, lookup by key, procedure parameters and Unix
 * time conversion.
 */
using System.Data;
using System.Text.Json;
using FrameSDK.Logging.Models;
using FrameSDK.Query;
using FrameSDK.Query.Models;
using FrameSDK.Query.Providers;
using FrameSDK.Query.Searchers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace FrameSDK.Tests;

/// <summary>
/// QueryModel, QueryExtension, SortExtension, QueryableSearcher and the transform providers,
/// over the info log table through LoggingContext, and over objects where a column type is
/// missing there.
/// </summary>
public class QueryTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own provider, scope and app name; Dispose releases them.
    /// </summary>
    private readonly ServiceProvider _services = TestDb.Services();
    private readonly IServiceScope _scope;
    private readonly LoggingContext _context;
    private readonly string _app = TestDb.Unique("q");

    public QueryTests()
    {
        _scope = _services.CreateScope();
        // The insert adds a fifth row under the app name with x appended. The app item filters
        // system_app by equality, so that row must never appear.
        _context = _scope.ServiceProvider.GetRequiredService<LoggingContext>();
        // u1..u4, level 1..4, on 2024-03-04 23:00, 2024-03-05 10:00, 2024-03-05 23:59:59 and 2024-03-06.
        TestDb.Scalar("""
            insert into public.info (system_app, "userNo", level, message, time) values
                ($1, 'u1', 1, 'alpha', '2024-03-04 23:00'), ($1, 'u2', 2, 'beta', '2024-03-05 10:00'),
                ($1, 'u3', 3, 'gamma', '2024-03-05 23:59:59'), ($1, 'u4', 4, 'alphabet', '2024-03-06 00:00'),
                ($1 || 'x', 'u5', 1, 'alpha', '2024-03-05 10:00')
            """, _app);
    }

    public void Dispose()
    {
        // The scope is disposed before the provider that created it.
        _scope.Dispose();
        _services.Dispose();
    }

    /// <summary>
    /// A query on this test's rows plus the given items, sorted by userNo.
    /// </summary>
    private string Json(string items, int ps = -1, int pn = 1, string sort = "\"sn\":\"userNo\",\"so\":1") =>
        $$"""{"pn":{{pn}},"ps":{{ps}},{{sort}},"i":[{"k":"app","f":"system_app","m":0,"v":"{{_app}}"}{{(items == "" ? "" : "," + items)}}]}""";

    /// <summary>
    /// Where applies the model's items whose prefix matches, together with its sort and paging.
    /// Because of this, the page tests read PageNo and RowCount from the model afterwards. With the
    /// Json defaults (ps -1, userNo ascending), every matching row comes back.
    /// </summary>
    private string[] Users(QueryModel model, string prefix = "") =>
        _context.info.Where(model, prefix).Select(s => s.userNo).ToArray();

    private string[] Users(string items)
    {
        var model = new QueryModel();
        model.Init<InfoModel>(Json(items));
        return Users(model);
    }

    #region Filters
    /// <summary>
    /// On level 2, code 0 keeps u2, code 1 keeps the rest, 2 keeps u1 and 3 keeps u1,u2; on 3,
    /// codes 4 and 5 give u4 and u3,u4. On text, alpha sorts before alphabet. Codes 11, 12 and 10
    /// match at the start, at the end and inside. Code 6 reads * as any run and otherwise must
    /// match the whole value. An empty value drops its item. Items marked or are ORed together and
    /// ANDed with the rest.
    /// </summary>
    [Theory]
    [InlineData("""{"f":"level","m":0,"v":2}""", "u2")]
    [InlineData("""{"f":"level","m":1,"v":2}""", "u1,u3,u4")]
    [InlineData("""{"f":"level","m":2,"v":2}""", "u1")]
    [InlineData("""{"f":"level","m":3,"v":2}""", "u1,u2")]
    [InlineData("""{"f":"level","m":4,"v":3}""", "u4")]
    [InlineData("""{"f":"level","m":5,"v":3}""", "u3,u4")]
    [InlineData("""{"f":"message","m":2,"v":"alphabet"}""", "u1")]
    [InlineData("""{"f":"message","m":5,"v":"beta"}""", "u2,u3")]
    [InlineData("""{"f":"message","m":11,"v":"alp"}""", "u1,u4")]
    [InlineData("""{"f":"message","m":12,"v":"ta"}""", "u2")]
    [InlineData("""{"f":"message","m":10,"v":"mm"}""", "u3")]
    [InlineData("""{"f":"message","m":6,"v":"al*"}""", "u1,u4")]
    [InlineData("""{"f":"message","m":6,"v":"*ta"}""", "u2")]
    [InlineData("""{"f":"message","m":6,"v":"a*h*t"}""", "u4")]
    [InlineData("""{"f":"message","m":6,"v":"alph"}""", "")]
    [InlineData("""{"f":"message","m":6,"v":"alpha"}""", "u1")]
    [InlineData("""{"f":"userNo","m":7,"v":"u1,u3"}""", "u1,u3")]
    [InlineData("""{"f":"userNo","m":0,"v":""}""", "u1,u2,u3,u4")]
    [InlineData("""{"f":"userNo","m":0,"v":"u1","g":"or"},{"f":"level","m":4,"v":3,"g":"or"}""", "u1,u4")]
    [InlineData("""{"f":"userNo","m":1,"v":"u1","g":"or"},{"f":"level","m":3,"v":3,"g":"or"},{"f":"level","m":5,"v":2}""", "u2,u3,u4")]
    public void InitFiltersWithEachMethod(string items, string users)
    {
        Assert.Equal(users, string.Join(",", Users(items)));
    }

    [Fact]
    public void PagingParamModelAndJsonTextFillTheSameQuery()
    {
        var json = Json("""{"k":"m","f":"message","m":6,"v":"al*"},{"k":"l","f":"level","m":5,"v":"2"}""");
        var fromText = new QueryModel(json);
        var fromModel = new QueryModel(JsonSerializer.Deserialize<PagingParamModel>(json)!);
        Assert.Equal(new[] { "u4" }, Users(fromText));
        Assert.Equal(new[] { "u4" }, Users(fromModel));
        // GetValue returns the item's value as given, so the wildcard text comes back unchanged.
        Assert.Equal("al*", fromText.GetValue("m")!.ToString());
    }

    [Fact]
    public void StdInTakesAnArrayOfValues()
    {
        // StdIn takes an actual array instead of comma text; u9 matches nothing, and the In item's
        // comma list then leaves u2 and u4.
        var model = new QueryModel(new PagingParamModel
        {
            pn = 1, ps = -1, sn = "userNo", so = OrderType.asc,
            i = new List<QueryParamModel>
            {
                new() { k = "app", f = "system_app", m = QueryMethod.Equal, v = _app },
                new() { k = "u", f = "userNo", m = QueryMethod.StdIn, v = new[] { "u2", "u4", "u9" } },
                new() { k = "l", f = "level", m = QueryMethod.In, v = "2,3,4" },
            }
        });
        Assert.Equal(new[] { "u2", "u4" }, Users(model));
    }

    [Fact]
    public void DatesAsTextFilterDateTimeColumnsByWholeDays()
    {
        // On a DateTime column, a bare date with code 9 matches that whole day, including its last
        // second but not midnight of the next. Code 3 with a bare date runs to the end of the day.
        // A value with a time of day, as in the third call, compares against that instant, which
        // keeps u3.
        Assert.Equal(new[] { "u2", "u3" }, Users(new QueryModel(Json("""{"k":"t","f":"time","m":9,"v":"2024-03-05"}"""))));
        Assert.Equal(new[] { "u1", "u2", "u3" }, Users(new QueryModel(Json("""{"k":"t","f":"time","m":3,"v":"2024-03-05"}"""))));
        Assert.Equal(new[] { "u3", "u4" }, Users(new QueryModel(Json("""{"k":"t","f":"time","m":4,"v":"2024-03-05 12:00"}"""))));
    }

    /// <summary>
    /// Holds Unix seconds in int, long and nullable long, plus a nullable int and a DateTime, so
    /// the searcher's conversions meet those property types.
    /// </summary>
    private class Stamped
    {
        public string name { get; set; } = "";
        public int seconds { get; set; }
        public long longSeconds { get; set; }
        public int? maybe { get; set; }
        public long? maybeSeconds { get; set; }
        public DateTime at { get; set; }
    }

    /// <summary>
    /// b falls on the middle day used by the info rows, a on the day after and c on the day before.
    /// maybe is null only for a, and maybeSeconds is set only for b.
    /// </summary>
    private static readonly Stamped[] Stamps =
    {
        new() { name = "b", seconds = (int)UnixTime.FromDateTime(new DateTime(2024, 3, 5, 10, 0, 0)), longSeconds = UnixTime.FromDateTime(new DateTime(2024, 3, 5, 10, 0, 0)), maybe = 2, maybeSeconds = UnixTime.FromDateTime(new DateTime(2024, 3, 5, 10, 0, 0)), at = new DateTime(2024, 3, 5) },
        new() { name = "a", seconds = (int)UnixTime.FromDateTime(new DateTime(2024, 3, 6, 10, 0, 0)), longSeconds = UnixTime.FromDateTime(new DateTime(2024, 3, 6, 10, 0, 0)), maybe = null, at = new DateTime(2024, 3, 7) },
        new() { name = "c", seconds = (int)UnixTime.FromDateTime(new DateTime(2024, 3, 4, 10, 0, 0)), longSeconds = UnixTime.FromDateTime(new DateTime(2024, 3, 4, 10, 0, 0)), maybe = 1, at = new DateTime(2024, 3, 6) },
    };

    [Theory]
    [InlineData("seconds")]
    [InlineData("longSeconds")]
    [InlineData("maybeSeconds")]
    public void DatesAsTextFilterUnixTimeColumns(string field)
    {
        // A greater-or-equal and a less-or-equal bound on the same bare date keep exactly that
        // day, so only b passes, whichever seconds column holds the stamp.
        var items = new List<ConditionItem>
        {
            new(field, QueryMethod.GreaterThanOrEqual, "2024-03-05"),
            new(field, QueryMethod.LessThanOrEqual, "2024-03-05"),
        };
        var found = new QueryableSearcher<Stamped>(Stamps.AsQueryable(), items).Search().Select(s => s.name);
        Assert.Equal(new[] { "b" }, found);
    }

    [Fact]
    public void DashedTextThatIsNoDateFiltersANullableNumberAsANumber()
    {
        // -1 contains a dash but is no date, so it is compared as a number; a's null maybe fails
        // the test.
        var items = new List<ConditionItem> { new("maybe", QueryMethod.GreaterThan, "-1") };
        Assert.Equal(new[] { "b", "c" }, new QueryableSearcher<Stamped>(Stamps.AsQueryable(), items).Search().Select(s => s.name));
    }

    [Fact]
    public void PrefixSelectsTheItemsOfACall()
    {
        // Items[0] is the app item that Json always adds, so Items[1] is this userNo item. Once it
        // carries a prefix, the unprefixed call ignores it and returns all four users.
        var model = new QueryModel(Json("""{"k":"p","f":"userNo","m":0,"v":"u2"}"""));
        model.Items[1].Prefix = "p";
        Assert.Equal(new[] { "u1", "u2", "u3", "u4" }, Users(model));
        // The checks accept any number of rows as long as each one is u2.
        var prefixed = _context.info.Where(model, "p").Select(s => s.userNo).ToArray();
        Assert.NotEmpty(prefixed);
        Assert.All(prefixed, user => Assert.Equal("u2", user));
    }
    #endregion

    #region Sorting
    /// <summary>
    /// so 1 sorts ascending and 2 descending. With ss present, the order follows ss: system_app is
    /// the same for all four, so message descending decides, not autoid.
    /// </summary>
    [Theory]
    [InlineData("\"sn\":\"message\",\"so\":1", "u1,u4,u2,u3")]
    [InlineData("\"sn\":\"message\",\"so\":2", "u3,u2,u4,u1")]
    [InlineData("\"sn\":\"time\",\"so\":2", "u4,u3,u2,u1")]
    [InlineData("\"sn\":\"level\",\"so\":1", "u1,u2,u3,u4")]
    [InlineData("\"sn\":\"autoid\",\"so\":2", "u4,u3,u2,u1")]
    [InlineData("\"sn\":\"autoid\",\"so\":1,\"ss\":[{\"k\":\"system_app\",\"v\":1},{\"k\":\"message\",\"v\":2}]", "u3,u2,u4,u1")]
    public void SortsByNameOrderAndThenBy(string sort, string users)
    {
        var model = new QueryModel();
        model.Init<InfoModel>(Json("", sort: sort));
        Assert.Equal(users, string.Join(",", Users(model)));
    }

    [Theory]
    [InlineData("seconds", OrderType.asc, "c,b,a")]
    [InlineData("maybe", OrderType.asc, "a,c,b")]
    [InlineData("maybe", OrderType.desc, "b,c,a")]
    [InlineData("at", OrderType.desc, "a,c,b")]
    public void SortsIntAndNullableColumns(string field, OrderType order, string names)
    {
        // Ascending puts a's null maybe first and descending puts it last. The then-by list leads
        // with name descending, and the names are unique, so the second key never changes c,b,a.
        var sorted = Stamps.AsQueryable().OrderBy(field, order).Select(s => s.name);
        Assert.Equal(names, string.Join(",", sorted));
        var thenBy = Stamps.AsQueryable().OrderBy(new List<OrdersModel> { new() { k = "name", v = OrderType.desc }, new() { k = field, v = order } });
        Assert.Equal("c,b,a", string.Join(",", thenBy.Select(s => s.name)));
    }
    #endregion

    #region Paging
    /// <summary>
    /// With ps 1, each page is one of the four rows. A page number above the last, or a negative
    /// one, clamps to 4, while 0 becomes 1.
    /// </summary>
    [Theory]
    [InlineData(1, 1, "u1")]
    [InlineData(2, 2, "u2")]
    [InlineData(4, 4, "u4")]
    [InlineData(-1, 4, "u4")]
    [InlineData(9, 4, "u4")]
    [InlineData(0, 1, "u1")]
    public void PagingClampsThePageNumber(int pn, long page, string user)
    {
        var model = new QueryModel(Json("", ps: 1, pn: pn));
        Assert.Equal(new[] { user }, Users(model));
        Assert.Equal((page, 4L), (model.PageNo, model.RowCount));

        // ListWhere at page size 3 gives two pages: the first holds three rows and the clamped
        // second holds one, with rowCount 4 either way.
        var list = (ListModel)_context.info.ListWhere(new QueryModel(Json("", ps: 3, pn: pn)));
        Assert.Equal((4L, 3L), (list.rowCount, list.pageSize));
        Assert.Equal(page == 1 ? 3 : 1, list.list.Length);
    }

    [Fact]
    public void ModelPagingAndNoPaging()
    {
        var model = new QueryModel(Json("", ps: 3, pn: 2));
        // ModelWhere filters and sorts, then ModelPaging takes page 2 of size 3. That leaves only
        // the fourth row and records PageNo and RowCount on the model.
        var page = _context.info.ModelWhere(model).ModelPaging(model).Select(s => s.userNo).ToArray();
        Assert.Equal(new[] { "u4" }, page);
        Assert.Equal((2L, 4L), (model.PageNo, model.RowCount));
        Assert.Equal(4, Users(new QueryModel(Json("", ps: -1))).Length);
    }
    #endregion

    #region QueryModel helpers
    [Fact]
    public void SortStringJoinsTheSortsAndRefusesBadFields()
    {
        var model = new QueryModel { SortName = "time", SortOrder = OrderType.desc };
        // sortString renders name and order. Once Sorts is set, it joins those entries with commas
        // instead. A field that is not a plain, optionally dotted name throws.
        Assert.Equal("time desc", model.sortString);
        model.Sorts = new List<OrdersModel> { new() { k = "a.name", v = OrderType.asc }, new() { k = "id", v = OrderType.desc } };
        Assert.Equal("a.name asc, id desc", model.sortString);
        model.Sorts[1].k = "id; drop table x";
        Assert.Throws<ArgumentException>(() => model.sortString);
    }

    /// <summary>
    /// With size 10, 25 rows make 3 pages, and page 3 spans rows 20 to 29 with the end not capped
    /// at the count. Page -1 and page 7 clamp to 3, and 0 clamps to 1. Five rows fit on one page,
    /// so page 4 becomes 1.
    /// </summary>
    [Theory]
    [InlineData(25, 3, 3, 20, 29)]
    [InlineData(25, -1, 3, 20, 29)]
    [InlineData(25, 7, 3, 20, 29)]
    [InlineData(25, 0, 1, 0, 9)]
    [InlineData(5, 4, 1, 0, 9)]
    public void ComputedPagingGivesThePageRows(long count, long pn, long page, long start, long end)
    {
        var model = new QueryModel { PageNo = pn, PageSize = 10 };
        long startRow = 0, endRow = 0;
        Assert.Equal(10, model.ComputedPaging(count, ref startRow, ref endRow));
        Assert.Equal((page, count, start, end), (model.PageNo!.Value, model.RowCount, startRow, endRow));
    }

    [Fact]
    public void HasAndGetValueFindItemsByKey()
    {
        var model = new QueryModel(Json("""{"k":"lv","f":"level","m":0,"v":"2"}"""));
        Assert.True(model.Has("lv"));
        Assert.False(model.Has("none"));
        Assert.Equal(_app, model.GetValue("app")!.ToString());
        Assert.Throws<KeyNotFoundException>(() => model.GetValue("none"));
    }

    [Fact]
    public void InitParamForProcedureAndInitPagingFromCMD()
    {
        // The procedure counts this app's rows, defaults PageSize to 10 and clamps PageNo between
        // 1 and the page count.
        TestDb.Scalar("""
            create or replace procedure public.p_info_page(app varchar, inout "PageNo" integer, inout "PageSize" integer,
                inout "RowCount" integer, "SortName" varchar, "SortOrder" varchar) language plpgsql as $$
            begin
                "RowCount" := (select count(*) from public.info where system_app = app);
                "PageSize" := coalesce("PageSize", 10);
                "PageNo" := greatest(least("PageNo", ceil("RowCount"::numeric / "PageSize")::integer), 1);
            end $$;
            """);
        var model = new QueryModel();
        model.Init<InfoModel>(Json("", ps: 3, pn: 7));
        using var conn = new NpgsqlConnection(TestDb.ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand("public.p_info_page", conn) { CommandType = CommandType.StoredProcedure };
        // InitParamForProcedure fills the command's parameters from the model. After the call,
        // InitPagingFromCMD reads the inout values back: 4 rows at size 3 make 2 pages, so PageNo
        // 7 becomes 2.
        model.InitParamForProcedure(cmd);
        cmd.ExecuteNonQuery();
        model.InitPagingFromCMD(cmd);
        Assert.Equal((2L, 3L, 4L), (model.PageNo!.Value, model.PageSize!.Value, model.RowCount));

        using var unrun = new NpgsqlCommand("public.p_info_page", conn) { CommandType = CommandType.StoredProcedure };
        // This command is never executed, and reading from it leaves the model at 2, 3 and 4.
        model.InitParamForProcedure(unrun);
        model.InitPagingFromCMD(unrun);
        Assert.Equal((2L, 3L, 4L), (model.PageNo!.Value, model.PageSize!.Value, model.RowCount));
    }
    #endregion

    [Fact]
    public void UnixTimeRoundTrips()
    {
        var time = new DateTime(2024, 3, 5, 10, 11, 12);
        // Converting to seconds and back returns the same time, and the same holds starting from a
        // seconds value.
        Assert.Equal(time, UnixTime.FromUnixTime(UnixTime.FromDateTime(time)));
        Assert.Equal(1709604672L, UnixTime.FromDateTime(UnixTime.FromUnixTime(1709604672)));
        // Zero seconds corresponds to eight o'clock on the epoch day, so the conversion works
        // eight hours off UTC.
        Assert.Equal(0L, UnixTime.FromDateTime(new DateTime(1970, 1, 1, 8, 0, 0)));
    }
}
