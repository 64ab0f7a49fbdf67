/*
 * Exercises the PostgreSQL and ODBC data services that TestDb.Services builds, against a shared
 * t_items table that the constructor creates if it is absent. xUnit makes a new instance per test,
 * so each test gets its own service provider, disposed afterwards, while rows from different tests
 * are told apart by a unique name. The tests cover plain SQL with named or positional parameters,
 * readers and their connection handling, the routines that service names map to, transactional
 * batches and the typed reader extensions.
 */
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using FrameSDK.Help;
using FrameSDK.Services;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using NpgsqlTypes;

namespace FrameSDK.Tests;

/// <summary>
/// PGDBService and ODBCService as AddFrameSDK registers them, on a table and routines that the
/// tests make.
/// </summary>
public class DbServiceTests : IDisposable
{
    private readonly ServiceProvider _services = TestDb.Services();
    private readonly IDBService _db;

    public DbServiceTests()
    {
        _db = _services.GetRequiredService<IDBService>();
        TestDb.Scalar("create table if not exists public.t_items (id serial primary key, name varchar(50), qty integer)");
    }

    public void Dispose() => _services.Dispose();

    private static DbParameter Name(string name) => new NpgsqlParameter("name", NpgsqlDbType.Varchar) { Value = name };

    private static DbParameter Qty(int qty) => new NpgsqlParameter("qty", NpgsqlDbType.Integer) { Value = qty };

    private const string Insert = "insert into public.t_items(name, qty) values (@name, @qty)";

    #region Plain SQL
    [Fact]
    public async Task PgNonQueryAndScalarWithOneAndSeveralParameters()
    {
        var name = TestDb.Unique("n");
        Assert.Equal(1, _db.ExecuteNonQuery(Insert, new[] { Name(name), Qty(2) }));
        Assert.Equal(1, await _db.ExecuteNonQueryAsync(Insert, Name(name), Qty(5)));
        // Both rows with this name are updated, 2 to 3 and 5 to 6, so two rows are affected.
        Assert.Equal(2, await _db.ExecuteNonQueryAsync("update public.t_items set qty = qty + 1 where name = @name", Name(name)));
        // SQL text with no parameters runs as is, adding a row with qty 10.
        Assert.Equal(1, _db.ExecuteNonQuery($"insert into public.t_items(name, qty) values ('{name}', 10)"));

        // count(*) is bigint in PostgreSQL, so the scalar is a long 3.
        Assert.Equal(3L, _db.ExecuteScalar("select count(*) from public.t_items where name = @name", Name(name)));
        // Both 6 and 10 pass qty > 5. The scalar is the first column of the first row returned.
        Assert.Equal(6, await _db.ExecuteScalarAsync("select qty from public.t_items where name = @name and qty > @qty", Name(name), Qty(5)));
        // The sum of an integer column is bigint: 3 + 6 + 10 = 19.
        Assert.Equal(19L, await _db.ExecuteScalarAsync("select sum(qty) from public.t_items where name = @name", new[] { Name(name) }, 30));
        // A SQL null comes back as DBNull.Value, not as a C# null.
        Assert.Equal(DBNull.Value, await _db.ExecuteScalarAsync("select null"));
    }

    [Fact]
    public async Task PgReadersReadEveryRow()
    {
        var name = TestDb.Unique("n");
        for (int qty = 1; qty <= 3; qty++)
        {
            _db.ExecuteNonQuery(Insert, new[] { Name(name), Qty(qty) });
        }
        const string select = "select qty from public.t_items where name = @name and qty >= @qty order by qty";

        // ExecuteReader gives the mapper's value for the last row read. That is 3 for rows 1, 2, 3
        // and also 3 for rows 2, 3, where a row count would give 2.
        Assert.Equal(3, _db.ExecuteReader(r => r.GetInt32(0), select, new[] { Name(name), Qty(1) }));
        Assert.Equal(3, await _db.ExecuteReaderAsync(r => r.GetInt32(0), select, new[] { Name(name), Qty(2) }));
        // The list forms keep every mapped value in query order.
        Assert.Equal(new[] { 2, 3 }, _db.ExecuteReaderList(r => r.GetInt32(0), select, new[] { Name(name), Qty(2) }));
        Assert.Equal(new[] { 1, 2, 3 }, await _db.ExecuteReaderListAsync(r => r.GetInt32(0),
            "select qty from public.t_items where name = @name order by qty", Name(name)));

        var columns = new List<string>();
        var read = new List<int>();
        // This overload takes one callback that saw the column name qty and another that read the
        // single row's value 3.
        await _db.ExecuteReaderAsync(r => columns.Add(r.GetName(0)), r => read.Add(r.GetInt32(0)), select, new[] { Name(name), Qty(3) });
        Assert.Equal(new[] { "qty" }, columns);
        Assert.Equal(new[] { 3 }, read);
    }

    [Fact]
    public void PgTestDBGivesNullForAGoodConnectionAndTheErrorForABadOne()
    {
        // TestDB returns the connection error instead of throwing it, and returns null when the
        // connection works.
        Assert.Null(_db.TestDB());
        var bad = new PGDBService(TestDb.ConnectionString + ";Password=wrong").TestDB();
        Assert.IsType<PostgresException>(bad);
    }
    #endregion

    #region Routine conventions
    private static void CreateRoutines()
    {
        // Service names map to routines by prefix: i_ for page init, search_ for search, d_ for
        // detail and s_ for save, each followed by the name. Delete calls the fixed procedure
        // delete_and_search with a table and a searcher name. create or replace lets every test
        // run this again.
        TestDb.Scalar("""
            create or replace function public.i_t_items(user_no varchar) returns varchar language sql
                as $$ select 'init ' || user_no $$;
            create or replace function public.search_t_items(uno varchar, filter jsonb) returns text language sql
                as $$ select uno || ' ' || count(*) from public.t_items where name = filter->>'name' $$;
            create or replace function public.d_t_items(xuser varchar, xaction integer, xdt varchar) returns text language sql
                as $$ select xuser || ' ' || xaction || ' ' || xdt $$;
            create or replace procedure public.s_t_items(uno varchar, uname varchar, xaction integer, sdata jsonb,
                inout rs integer, inout rs1 json) language plpgsql as $$
            begin
                insert into public.t_items(name, qty) values (sdata->>'name', xaction);
                rs := 1;
                rs1 := json_build_object('by', uname, 'name', sdata->>'name');
            end $$;
            create or replace procedure public.delete_and_search(uno varchar, uname varchar, tbl varchar, searcher varchar,
                filter jsonb, inout rs json) language plpgsql as $$
            begin
                execute format('delete from public.%I where name = $1', tbl) using filter->>'name';
                rs := json_build_object('searcher', searcher, 'left', (select count(*) from public.t_items where name = filter->>'name'));
            end $$;
            """);
    }

    [Fact]
    public async Task PgRoutineConventionsCallTheNamedRoutines()
    {
        CreateRoutines();
        var name = TestDb.Unique("n");
        Assert.Equal("init u1", await _db.GetPageInitAsync("u1", "t_items"));
        // d_t_items gets the user, the integer and the JSON text and joins them with spaces.
        Assert.Equal("u1 2 {\"a\": 1}", await _db.DetailAsync("u1", "t_items", 2, "{\"a\": 1}"));

        // s_t_items inserts a row with the given name and sets its inout values. rs becomes Code,
        // and the json rs1 becomes Data, with json_build_object's spacing around the colons.
        var saved = await _db.SaveAsync("u1", "User One", "t_items", 1, $$"""{"name":"{{name}}"}""");
        Assert.Equal(1, saved.Code);
        Assert.Equal($$"""{"by" : "User One", "name" : "{{name}}"}""", saved.Data);
        // search_t_items counts the one row the save just inserted, giving u1 1.
        Assert.Equal("u1 1", await _db.SearchAsync("u1", "t_items", $$"""{"name":"{{name}}"}"""));

        // delete_and_search removes that row and reports left 0 in its json out value, which
        // DeleteAsync returns as text.
        var left = await _db.DeleteAsync("u1", "User One", "t_items", "t_items", $$"""{"name":"{{name}}"}""");
        Assert.Equal("""{"searcher" : "t_items", "left" : 0}""", left);
    }

    [Fact]
    public async Task PgRoutineNamesAreCheckedBeforeAnySqlRuns()
    {
        // No server listens here, so any SQL that ran would fail with a connection error.
        var db = new PGDBService("Host=localhost;Port=1;Database=none;Username=none;Password=none");
        // Names with a semicolon, a space, a dot or a quote are refused with ArgumentException
        // before any connection is tried.
        await Assert.ThrowsAsync<ArgumentException>(() => db.GetPageInitAsync("u1", "t_items;drop table t_items"));
        await Assert.ThrowsAsync<ArgumentException>(() => db.SearchAsync("u1", "t items", "{}"));
        await Assert.ThrowsAsync<ArgumentException>(() => db.DetailAsync("u1", "x.y", 1, "{}"));
        await Assert.ThrowsAsync<ArgumentException>(() => db.SaveAsync("u1", "n", "a'b", 1, "{}"));
        // A well-formed name gets as far as connecting, which fails, so the refusals above
        // happened before any SQL.
        await Assert.ThrowsAnyAsync<NpgsqlException>(() => db.GetPageInitAsync("u1", "t_items"));
    }
    #endregion

    #region Batches
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task PgBatchCommitKeepsAllAndRollbackNone(bool commit)
    {
        var name = TestDb.Unique("n");
        // The count at the end is taken after the batch is disposed, so it shows what the commit
        // or rollback left.
        using (IBatchDBHelp batch = _db.GetBatchDB())
        {
            await batch.BeginTransactionAsync();
            // SQL text passed directly runs inside the open transaction.
            batch.ExecuteNonQuery($"insert into public.t_items(name, qty) values ('{name}', 1)");
            batch.CommandText = "insert into public.t_items(name, qty) values (@name, @qty)";
            batch.AddParameter(Name(name));
            // AddParameter accepts either a ready DbParameter or a name, type and value. The
            // parameterless ExecuteNonQueryAsync then runs CommandText with them.
            batch.AddParameter("qty", NpgsqlDbType.Integer, 2);
            await batch.ExecuteNonQueryAsync();
            // A new command from the batch shares its transaction, so it already sees both
            // uncommitted rows.
            var other = batch.CreateNewCommand();
            other.CommandText = $"select count(*) from public.t_items where name = '{name}'";
            Assert.Equal(2L, await other.ExecuteScalarAsync());
            if (commit)
            {
                await batch.CommitAsync();
            }
            else
            {
                await batch.RollbackAsync();
            }
        }
        // Commit keeps both rows, and rollback leaves none.
        Assert.Equal(commit ? 2L : 0L, TestDb.Count("select count(*) from public.t_items where name = $1", name));
    }

    [Fact]
    public async Task PgBatchSqlTextOpensAndClosesTheServicesOwnConnection()
    {
        var name = TestDb.Unique("n");
        // Application Name=own shows that the batch uses this service's connection string. No
        // transaction is begun, so each SQL-text call opens the connection and closes it again,
        // leaving it Closed.
        using (IBatchDBHelp batch = new PGDBService(TestDb.ConnectionString + ";Application Name=own").GetBatchDB())
        {
            Assert.Equal("own", batch.ExecuteScalar("select current_setting('application_name')"));
            Assert.Equal(1, batch.ExecuteNonQuery($"insert into public.t_items(name, qty) values ('{name}', 1)"));
            Assert.Equal(1, await batch.ExecuteNonQueryAsync($"insert into public.t_items(name, qty) values ('{name}', 2)"));
            Assert.Equal(ConnectionState.Closed, batch.GetCommand().Connection!.State);
        }
        Assert.Equal(2L, TestDb.Count("select count(*) from public.t_items where name = $1", name));
    }

    [Fact]
    public async Task PgReadersOnACommandCloseTheConnectionTheyOpenedWhenTheyFail()
    {
        // The connection starts closed. Each reader method opens it and must close it again when
        // the row callback throws or the SQL fails.
        using var conn = new NpgsqlConnection(TestDb.ConnectionString);
        using var cmd = new NpgsqlCommand("select 1", conn);
        Func<DbDataReader, int> fail = _ => throw new InvalidOperationException("row");
        await Assert.ThrowsAsync<InvalidOperationException>(() => _db.ExecuteReaderAsync(r => { fail(r); }, cmd));
        Assert.Equal(ConnectionState.Closed, conn.State);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _db.ExecuteReaderAsync(fail, cmd));
        Assert.Equal(ConnectionState.Closed, conn.State);
        cmd.CommandText = "select * from public.no_such_table";
        // A missing table fails in PostgreSQL itself, surfacing as PostgresException, and the
        // connection still ends closed.
        await Assert.ThrowsAsync<PostgresException>(() => _db.ExecuteReaderListAsync(r => r.GetInt32(0), cmd));
        Assert.Equal(ConnectionState.Closed, conn.State);
    }
    #endregion

    [Fact]
    public void DataReaderExtensionReadsValuesAndNulls()
    {
        // The query returns one row with a value of each type, then a row of nulls.
        const string select = """
            select 'a'::varchar s, 2::smallint i16, 3 i32, 4::bigint i64, 1.5::float8 d, 2.5::real f, 3.25::numeric m,
                   timestamp '2024-01-02 03:04:05' t, true b
            union all select null, null, null, null, null, null, null, null, null
            """;
        // The G readers take an ordinal or a column name and map database nulls to C# null.
        // GDateTime and GTimes both read column t and give the same DateTime.
        var rows = _db.ExecuteReaderList(r => (r.GString(0), r.GInt16("i16"), r.GInt32(2), r.GInt64("i64"), r.GDoulbe(4),
            r.GSingle("f"), r.GDecimal(6), r.GDateTime("t"), r.GTimes("t"), r.GBoolean(8)), select);
        Assert.Equal(("a", (short?)2, (int?)3, (long?)4, (double?)1.5, (float?)2.5f, (decimal?)3.25m,
            (DateTime?)new DateTime(2024, 1, 2, 3, 4, 5), (DateTime?)new DateTime(2024, 1, 2, 3, 4, 5), (bool?)true), rows[0]);
        Assert.Equal((null, null, null, null, null, null, null, null, null, null), rows[1]);
    }

    #region ODBC
    [Fact]
    public async Task OdbcRunsPlainSqlWithQuestionMarkParameters()
    {
        // The ODBC service is reached through IODBCService and then used through the common
        // IDBService calls. ODBC binds ? markers by position, so the parameter names play no part.
        var odbc = (IDBService)_services.GetRequiredService<IODBCService>();
        var name = TestDb.Unique("n");
        OdbcParameter[] Item(int qty) => new[] { new OdbcParameter("name", OdbcType.VarChar) { Value = name }, new OdbcParameter("qty", OdbcType.Int) { Value = qty } };
        const string insert = "insert into public.t_items(name, qty) values (?, ?)";

        Assert.Null(odbc.TestDB());
        Assert.Equal(1, odbc.ExecuteNonQuery(insert, Item(1)));
        Assert.Equal(1, await odbc.ExecuteNonQueryAsync(insert, Item(2)));
        // Convert.ToInt32 accepts whatever numeric type the ODBC driver returns for count(*).
        Assert.Equal(2, Convert.ToInt32(await odbc.ExecuteScalarAsync("select count(*) from public.t_items where name = ?",
            new OdbcParameter("name", OdbcType.VarChar) { Value = name })));
        // With Item(1) bound, qty > 1 leaves only the row with qty 2.
        Assert.Equal(new[] { 2 }, await odbc.ExecuteReaderListAsync(r => Convert.ToInt32(r[0]),
            "select qty from public.t_items where name = ? and qty > ?", Item(1)));

        using (var batch = odbc.GetBatchDB())
        {
            // Inside a transaction a third row is inserted and every row is then multiplied by
            // ten, so after the commit the sum is 10 + 20 + 30 = 60.
            batch.BeginTransaction();
            batch.CommandText = insert;
            batch.AddParameter(Item(3));
            batch.ExecuteNonQuery();
            batch.ExecuteNonQuery($"update public.t_items set qty = qty * 10 where name = '{name}'");
            batch.Commit();
        }
        Assert.Equal(60L, TestDb.Count("select sum(qty) from public.t_items where name = $1", name));
        // Without BeginTransaction the update still takes effect: 30 becomes 7, so the sum is 10 +
        // 20 + 7 = 37.
        using (var batch = odbc.GetBatchDB())
        {
            Assert.Equal(1, batch.ExecuteNonQuery($"update public.t_items set qty = 7 where name = '{name}' and qty = 30"));
        }
        Assert.Equal(37L, TestDb.Count("select sum(qty) from public.t_items where name = $1", name));
    }
    #endregion
}
