/*
 * Drives the menu, rights, module, role and log endpoints of the example app over HTTP, then
 * checks both the replies and the database rows they leave. One client from the shared ExampleApp
 * fixture serves every test. Because rows from other tests sit in the same tables, each test seeds
 * its own rows under names from TestDb.Unique and filters what it reads back to those names. Get
 * and Post return the status together with the parsed body, and Names turns a JSON array into the
 * values of one property, in reply order.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace FrameSDK.Tests;

/// <summary>
/// The controller jobs, each through the example app's HTTP pipeline on rows the test inserts.
/// </summary>
public class ControllerJobTests : IClassFixture<ExampleApp>
{
    private readonly HttpClient _client;

    public ControllerJobTests(ExampleApp app)
    {
        _client = app.CreateClient();
    }

    private async Task<(HttpStatusCode status, JsonElement json)> Get(string url)
    {
        var response = await _client.GetAsync(url);
        return (response.StatusCode, await Json(response));
    }

    private async Task<(HttpStatusCode status, JsonElement json)> Post(string url, string body)
    {
        var response = await _client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
        return (response.StatusCode, await Json(response));
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // An empty body, as on a status-only reply, becomes a default JsonElement instead of a
        // parse error, so the caller can still read the status.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// Throws if list is not an array or an element lacks the property. Order is kept, so asserts
    /// on the result also check the reply's order.
    /// </summary>
    private static string[] Names(JsonElement list, string property) =>
        list.EnumerateArray().Select(e => e.GetProperty(property).GetString()!).ToArray();

    /// <summary>
    /// Menus of a new system: Admin (sort 1) with child Users, Home (sort 2); Home has right "view",
    /// and role r1 holds a right on Home only.
    /// </summary>
    private static string SeedMenus()
    {
        var system = TestDb.Unique("S");
        // fseq names the parent's seq. Admin and Home have fseq 0 and sit at the top, while Users
        // has fseq 2 and so hangs under Admin. Home is inserted first but has sort 2, so a reply
        // in sort order puts Admin first.
        TestDb.Scalar("""
            insert into menu(seq, fseq, "menuName", sort, "systemNo") values
                (1, 0, 'Home', 2, $1), (2, 0, 'Admin', 1, $1), (3, 2, 'Users', 1, $1);
            """, system);
        // Home gets view and Users gets edit, so rights can be told apart per menu. The role row
        // after this gives r1 a right on Home only.
        TestDb.Scalar("""insert into rights("systemNo", "menuName", "rightsName") values ($1, 'Home', 'view'), ($1, 'Users', 'edit')""", system);
        TestDb.Scalar("""insert into "roleRights"("roleName", "rightsName", "systemNo", "menuName") values ('r1', 'view', $1, 'Home')""", system);
        return system;
    }

    #region Menu admin (PageController)
    [Fact]
    public async Task PageMenuTreeNestsChildrenInSortOrder()
    {
        var system = SeedMenus();
        var (status, json) = await Get($"api/page/menu/{system}");
        Assert.Equal(HttpStatusCode.OK, status);
        // Admin comes before Home by sort, not by insert order. Users appears only inside Admin's
        // child array.
        Assert.Equal(new[] { "Admin", "Home" }, Names(json, "menuName"));
        Assert.Equal(new[] { "Users" }, Names(json[0].GetProperty("child"), "menuName"));
        // A menu without children still carries an empty child array rather than no property.
        Assert.Empty(json[1].GetProperty("child").EnumerateArray());
    }

    [Fact]
    public async Task PageDetailReturnsMenuWithItsRights()
    {
        var system = SeedMenus();
        // The key is a JSON array of system number and menu name, escaped into one path segment.
        var (status, json) = await Get("api/page/" + Uri.EscapeDataString($"[\"{system}\",\"Home\"]"));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Home", json[0].GetProperty("menuName").GetString());
        Assert.Equal(new[] { "view" }, Names(json[0].GetProperty("rights"), "rightsName"));
    }

    [Fact]
    public async Task PageEditReplacesTheMenusRights()
    {
        var system = SeedMenus();
        var autoid = TestDb.Scalar("""select autoid from menu where "systemNo" = $1 and "menuName" = 'Home'""", system);
        // The posted rights replace Home's seeded view right. The second right leaves out rightsNo
        // and moduleNo, and concat_ws skips nulls, so the aggregate ordered by name reads
        // add/R-ADD/M1 and then delete.
        var body = $$"""{"autoid":{{autoid}},"seq":1,"fseq":0,"menuName":"Home","link":"/home","sort":2,"systemNo":"{{system}}","rights":[{"rightsName":"add","rightsNo":"R-ADD","moduleNo":"M1"},{"rightsName":"delete"}]}""";
        var (status, _) = await Post("api/page/edit", body);
        Assert.Equal(HttpStatusCode.OK, status);
        var rights = TestDb.Scalar("""select string_agg(concat_ws('/', "rightsName", "rightsNo", "moduleNo"), ',' order by "rightsName") from rights where "systemNo" = $1 and "menuName" = 'Home'""", system);
        Assert.Equal("add/R-ADD/M1,delete", rights);
        // The menu row itself is updated too: link is taken from the body.
        Assert.Equal("/home", TestDb.Scalar("select link from menu where autoid = $1", autoid));
    }

    [Fact]
    public async Task PageEditThatFailsAnswers500KeepsTheRightsAndLogsTheError()
    {
        var system = SeedMenus();
        var autoid = TestDb.Scalar("""select autoid from menu where "systemNo" = $1 and "menuName" = 'Home'""", system);
        // This is the highest error autoid before the calls, so only the rows logged by the two
        // failing calls are counted.
        var before = TestDb.Count("select coalesce(max(autoid), 0) from error");
        // autoid -1 matches no menu row.
        var missing = $$"""{"autoid":-1,"seq":1,"fseq":0,"menuName":"Home","sort":1,"systemNo":"{{system}}","rights":[{"rightsName":"add"}]}""";
        Assert.Equal(HttpStatusCode.InternalServerError, (await Post("api/page/edit", missing)).status);
        // This body has no rights property at all, and it also answers 500.
        var noRights = $$"""{"autoid":{{autoid}},"seq":1,"fseq":0,"menuName":"Home","sort":2,"systemNo":"{{system}}"}""";
        Assert.Equal(HttpStatusCode.InternalServerError, (await Post("api/page/edit", noRights)).status);
        // After both failures Home still has only view, so neither failing call removed the seeded
        // right.
        Assert.Equal("view", TestDb.Scalar("""select string_agg("rightsName", ',') from rights where "systemNo" = $1 and "menuName" = 'Home'""", system));
        // Each failure writes one row to error, tagged with controller Page and action PostEdit.
        Assert.Equal(2L, TestDb.Count("""select count(*) from error where controller = 'Page' and action = 'PostEdit' and autoid > $1""", before));
    }

    [Fact]
    public async Task PageInitReturnsDefaultRightsByParamNumber()
    {
        // The parameter table is shared by every test, so earlier defaultRights rows are removed
        // first.
        TestDb.Scalar("delete from parameter where key = 'defaultRights'");
        TestDb.Scalar("""insert into parameter(key, value, "paramNumber") values ('defaultRights', 'edit', 2), ('defaultRights', 'view', 1), ('other', 'x', 0)""");
        var (status, json) = await Get("api/page/init");
        Assert.Equal(HttpStatusCode.OK, status);
        // Only defaultRights rows come back, ordered by paramNumber: view (1) comes before edit
        // (2) even though edit was inserted first. The row with the other key is left out.
        Assert.Equal(new[] { "view", "edit" }, json.GetProperty("defaultRights").EnumerateArray().Select(e => e.GetString()));
    }

    [Fact]
    public async Task PageListReturnsTheMenus()
    {
        var system = SeedMenus();
        var (_, json) = await Get("api/page/list");
        // The list spans every system, so it is narrowed to the one seeded here. Users appearing
        // next to Admin and Home shows the list is flat, with children included, and Order makes
        // the check independent of reply order.
        var mine = json.EnumerateArray().Where(e => e.GetProperty("systemNo").GetString() == system);
        Assert.Equal(new[] { "Admin", "Home", "Users" }, mine.Select(e => e.GetProperty("menuName").GetString()).Order());
    }
    #endregion

    #region Rights and modules
    [Fact]
    public async Task RightsModuleListsOnlyThatSystemsModules()
    {
        var system = TestDb.Unique("S");
        var other = TestDb.Unique("S");
        // There are three modules over two systems, and only M1 and M2 belong to the system asked
        // for.
        TestDb.Scalar("""insert into module("systemNo", "moduleNo", "moduleName") values ($1, 'M1', 'One'), ($1, 'M2', 'Two'), ($2, 'M3', 'Three')""", system, other);
        var (status, json) = await Get($"api/rights/module/{system}");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { "M1", "M2" }, Names(json, "moduleNo").Order());
    }

    [Fact]
    public async Task ModuleInitReturnsSystemsBySort()
    {
        var late = TestDb.Unique("S");
        var early = TestDb.Unique("S");
        // Late is inserted first with the higher sort, so finding Early ahead of it shows the
        // systems come back by sort. IndexOf >= 0 also checks that Early is present.
        TestDb.Scalar("""insert into "systemInfo"("systemNo", "systemName", sort) values ($1, 'Late', 1000002), ($2, 'Early', 1000001)""", late, early);
        var (status, json) = await Get("api/module/init");
        Assert.Equal(HttpStatusCode.OK, status);
        var systems = Names(json.GetProperty("systemInfo"), "systemNo").ToList();
        Assert.True(systems.IndexOf(early) >= 0 && systems.IndexOf(early) < systems.IndexOf(late));
    }

    [Fact]
    public async Task ModuleDetailReturnsTheModuleOr571()
    {
        var system = TestDb.Unique("S");
        var autoid = TestDb.Scalar("""insert into module("systemNo", "moduleNo", "moduleName") values ($1, 'M1', 'One') returning autoid""", system);
        var (status, json) = await Get($"api/module/{autoid}");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(system, json.GetProperty("systemNo").GetString());
        // An autoid that matches no module answers with status 571.
        Assert.Equal(571, (int)(await Get("api/module/-5")).status);
    }
    #endregion

    #region Roles (RolesXController)
    [Fact]
    public async Task RolesMenuOfARoleHoldsOnlyItsMenusAndRole0GivesEvery()
    {
        var system = SeedMenus();
        // r1's role rights cover Home only, so only Home comes back. Role 0 instead returns every
        // top-level menu in sort order.
        var (status, json) = await Get($"api/roles/menu/{system}/r1");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { "Home" }, Names(json, "menuName"));
        (_, json) = await Get($"api/roles/menu/{system}/0");
        Assert.Equal(new[] { "Admin", "Home" }, Names(json, "menuName"));
    }

    [Fact]
    public async Task RolesMenusCarryTheirRights()
    {
        var system = SeedMenus();
        // Without a role segment every menu comes back with its rights. By sort, json[0] is Admin
        // and json[1] is Home, and Admin's child Users carries edit.
        var (status, json) = await Get($"api/roles/menu/{system}");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { "view" }, Names(json[1].GetProperty("rights"), "rightsName"));
        Assert.Equal(new[] { "edit" }, Names(json[0].GetProperty("child")[0].GetProperty("rights"), "rightsName"));
    }

    [Fact]
    public async Task RolesAddEditAndDuplicateAdd()
    {
        var role = TestDb.Unique("R");
        // Adding answers with the saved role, including the autoid the database assigned.
        var (status, json) = await Post("api/roles", $$"""{"roleNo":"{{role}}","roleName":"First"}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("First", json.GetProperty("roleName").GetString());
        Assert.True(json.GetProperty("autoid").GetInt64() > 0);

        (status, json) = await Post($"api/roles/{role}", $$"""{"roleNo":"{{role}}","roleName":"Second"}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Second", TestDb.Scalar("""select "roleName" from roles where "roleNo" = $1""", role));

        (status, _) = await Post("api/roles", $$"""{"roleNo":"{{role}}","roleName":"Third"}""");
        // A second add with an existing roleNo answers 472 and inserts nothing, leaving one row.
        Assert.Equal(472, (int)status);
        Assert.Equal(1L, TestDb.Count("""select count(*) from roles where "roleNo" = $1""", role));
    }
    #endregion

    #region Logs
    [Theory]
    [InlineData("action")]
    [InlineData("critical")]
    [InlineData("debug")]
    [InlineData("error")]
    [InlineData("info")]
    [InlineData("login")]
    [InlineData("trace")]
    [InlineData("warning")]
    public async Task LogPagesSearchTheirOwnTable(string table)
    {
        var app = TestDb.Unique("app");
        var system = TestDb.Unique("S");
        TestDb.Scalar("""insert into "systemInfo"("systemNo", "systemName", sort) values ($1, 'Logs', 0)""", system);
        // The login table has a result column where the other log tables have level.
        var columns = table == "login" ? "system_app, \"userNo\", result" : "system_app, \"userNo\", level";
        // Three rows carry app and one carries app plus x, which the system_app filter below must
        // leave out.
        TestDb.Scalar($"insert into public.{table} ({columns}) values ($1, 'u1', 1), ($1, 'u2', 1), ($1, 'u3', 1), ($2, 'u4', 1)", app, app + "x");

        var (status, json) = await Post($"api/log/{table}/search",
            $$"""{"pn":1,"ps":2,"sn":"autoid","so":2,"ss":[{"k":"autoid","v":2}],"i":[{"k":"a","f":"system_app","m":0,"v":"{{app}}","g":""}]}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.True(json.GetProperty("rs").GetBoolean());
        Assert.Equal(3, json.GetProperty("rowCount").GetInt64());
        Assert.Equal(new[] { "u3", "u2" }, Names(json.GetProperty("list"), "userNo"));

        // The first listed row's autoid, which belongs to u3, is fetched back through the detail
        // route.
        var autoid = json.GetProperty("list")[0].GetProperty("autoid").GetInt64();
        (status, json) = await Get($"api/log/{table}/{autoid}");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("u3", json.GetProperty("userNo").GetString());

        (_, json) = await Get($"api/log/{table}/init");
        // The init reply lists the systems, including the one inserted for this test.
        Assert.Contains(system, Names(json.GetProperty("systemInfo"), "systemNo"));
    }

    [Fact]
    public async Task LogSearchByDateBlockFindsThatDaysRows()
    {
        var app = TestDb.Unique("app");
        TestDb.Scalar("""
            insert into public.info (system_app, "userNo", time) values
                ($1, 'u1', '2026-12-01 10:00'), ($1, 'u2', '2026-12-02 11:00'), ($1, 'u3', '2026-12-03 12:00')
            """, app);
        var (status, json) = await Post("api/log/info/search",
            $$"""{"pn":1,"ps":10,"sn":"time","so":1,"i":[{"f":"system_app","m":0,"v":"{{app}}"},{"f":"time","m":9,"v":"2026-12-02"}]}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(1, json.GetProperty("rowCount").GetInt64());
        Assert.Equal(new[] { "u2" }, Names(json.GetProperty("list"), "userNo"));
    }
    #endregion
}
