/*
 * Integration tests against the test Postgres database. Each test builds services through TestDb
 * with a minimum log level and writes through a logger. It then reads the rows back with Rows from
 * the table for that level and compares columns. A unique controller name, message or userNo per
 * test means each lookup sees only that test's rows, so Assert.Single also proves one call wrote
 * one row. FrameLogger comes from ILoggerService.CreateLogger. DBLogger comes either from
 * DBLoggerProvider plus InitLogger, or from a LoggerFactory once UseFrameSDK has run.
 */
using FrameSDK.Extensions;
using FrameSDK.Logging;
using FrameSDK.Logging.Services;
using FrameSDK.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace FrameSDK.Tests;

/// <summary>
/// FrameLogger, DBLogger and the logger services writing through add_log and add_login_log.
/// </summary>
public class LoggingTests
{
    /// <summary>
    /// The rows that one controller name left in a log table, column name to value.
    /// </summary>
    private static List<Dictionary<string, object?>> Rows(string table, string column, string value)
    {
        // Table and column names go into the SQL text as given, so a mixed-case column must arrive
        // already quoted, as "userNo" does in the login test. Only the value is bound, as the
        // positional $1, and rows come back ordered by autoid.
        using var conn = new NpgsqlConnection(TestDb.ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand($"select * from public.{table} where {column} = $1 order by autoid", conn);
        cmd.Parameters.Add(new NpgsqlParameter { Value = value });
        using var reader = cmd.ExecuteReader();
        var rows = new List<Dictionary<string, object?>>();
        while (reader.Read())
        {
            // Each row maps every column name to its value, with database NULL turned into null so
            // assertions can compare against null directly.
            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
        }
        return rows;
    }

    /// <summary>
    /// All FrameLogger tests share the action Act and the user u1 / User One, which the level
    /// theory checks on every row.
    /// </summary>
    private static FrameLogger Logger(ServiceProvider services, string controller) =>
        services.GetRequiredService<ILoggerService>().CreateLogger(controller, "Act", "u1", "User One");

    /// <summary>
    /// Each case names the logger method, the table it must write to and the level number stored.
    /// ActionX shares the action table and ErrorX shares the error table with their plain forms, at
    /// the same levels.
    /// </summary>
    public static TheoryData<string, string, short> Methods => new()
    {
        { "Trace", "trace", 0 }, { "Debug", "debug", 1 }, { "Info", "info", 2 }, { "Warning", "warning", 3 },
        { "Error", "error", 4 }, { "Critical", "critical", 5 }, { "Action", "action", 6 }, { "ActionX", "action", 6 },
        { "ErrorX", "error", 4 },
    };

    [Theory]
    [MemberData(nameof(Methods))]
    public void FrameLoggerWritesEachLevelToItsTable(string method, string table, short level)
    {
        // Trace as the minimum level, so no case is dropped before it reaches the database.
        using var services = TestDb.Services(level: "Trace");
        var controller = TestDb.Unique("c");
        var logger = Logger(services, controller);
        var error = new InvalidOperationException("boom");
        switch (method)
        {
            case "Trace": logger.Trace("m {0}", 1); break;
            case "Debug": logger.Debug("m {0}", 1); break;
            case "Info": logger.Info("m {0}", 1); break;
            case "Warning": logger.Warning("m {0}", 1); break;
            case "Error": logger.Error(error); break;
            case "Critical": logger.Critical("m {0}", 1); break;
            case "Action": logger.Action("m", "i {0}", 1); break;
            case "ActionX": logger.ActionX("m", "i {0}", 1); break;
            case "ErrorX": logger.ErrorX(error, "m", "i {0}", 1); break;
        }

        var row = Assert.Single(Rows(table, "controller", controller));
        Assert.Equal(TestDb.AppName, row["system_app"]);
        Assert.Equal(("Act", "u1", "User One", level), (row["action"], row["userNo"], row["userName"], row["level"]));
        switch (method)
        {
            case "Error":
                // Error given only an exception puts its message into both message and exMessage,
                // and the exception's full ToString into trace.
                Assert.Equal(("boom", "boom"), (row["message"], row["exMessage"]));
                Assert.Equal(error.ToString(), row["trace"]);
                break;
            case "ErrorX":
                Assert.Equal(("m", "i 1", "boom"), (row["message"], row["info"], row["exMessage"]));
                Assert.Contains("InvalidOperationException: boom", (string)row["trace"]!);
                break;
            case "Action":
            case "ActionX":
                Assert.Equal(("m", "i 1"), (row["message"], row["info"]));
                break;
            default:
                Assert.Equal("m 1", row["message"]);
                break;
        }
        // Among these cases only Warning and Critical store a stack that names this calling
        // method; every other case must leave that name out.
        Assert.Equal(method is "Warning" or "Critical", row["stack"] is string stack && stack.Contains(nameof(FrameLoggerWritesEachLevelToItsTable)));
    }

    [Fact]
    public void ActionsFillTheirMessageWithEveryArgument()
    {
        using var services = TestDb.Services(level: "Debug");
        var controller = TestDb.Unique("c");
        // Action with a format string and one argument fills in the message, giving user bob in.
        Logger(services, controller).Action("user {0} in", "bob");
        var row = Assert.Single(Rows("action", "controller", controller));
        Assert.Equal("user bob in", row["message"]);

        ILogger logger = new DBLoggerProvider().CreateLogger("Tests");
        // InitLogger binds the bare DBLogger to the logger service with empty user fields and this
        // controller. Its LogAction row then lands in the debug table rather than in action, with
        // the named placeholders filled by position.
        logger.InitLogger(services.GetRequiredService<ILoggerService>(), "", "", controller, "Run");
        logger.LogAction("{Who} did {What} {When}", "bob", "it", "twice");
        Assert.Equal("bob did it twice", Assert.Single(Rows("debug", "controller", controller))["message"]);
    }

    [Fact]
    public void FrameLoggerErrorWithAMessageRecordsTheStack()
    {
        using var services = TestDb.Services();
        var controller = TestDb.Unique("c");
        // Unlike Error(exception) in the theory, Error with a message records a stack naming the
        // caller.
        Logger(services, controller).Error("failed {0}", "here");
        var row = Assert.Single(Rows("error", "controller", controller));
        Assert.Equal("failed here", row["message"]);
        Assert.Contains(nameof(FrameLoggerErrorWithAMessageRecordsTheStack), (string)row["stack"]!);
    }

    [Fact]
    public void FrameLoggerDropsTraceAndDebugBelowTheLevel()
    {
        // With Warning as the level, trace and debug write nothing, yet info and action still each
        // produce a row.
        using var services = TestDb.Services(level: "Warning");
        var controller = TestDb.Unique("c");
        var logger = Logger(services, controller);
        logger.Trace("t");
        logger.Debug("d");
        logger.Info("i");
        logger.Action("a");
        Assert.Empty(Rows("trace", "controller", controller));
        Assert.Empty(Rows("debug", "controller", controller));
        Assert.Single(Rows("info", "controller", controller));
        Assert.Single(Rows("action", "controller", controller));
    }

    [Fact]
    public void DBLoggerFromTheFactoryFindsItsServiceThroughUseFrameSDK()
    {
        using var services = TestDb.Services(level: "Information");
        // UseFrameSDK lets loggers from a plain LoggerFactory find the logger service. These rows
        // carry no controller, so they are found by their message text.
        new ApplicationBuilder(services).UseFrameSDK();
        using var factory = LoggerFactory.Create(_ => { }).AddDBLogger();
        var text = TestDb.Unique("w");
        var logger = factory.CreateLogger("Tests");
        logger.LogWarning("warned {Text}", text);
        logger.LogDebug("debug {Text}", text);
        var row = Assert.Single(Rows("warning", "message", "warned " + text));
        // The rendered text is stored in both message and info. The debug call falls below
        // Information and leaves no row.
        Assert.Equal("warned " + text, row["info"]);
        Assert.Empty(Rows("debug", "message", "debug " + text));
    }

    [Fact]
    public void DBLoggerInitLoggerSetsUserAndRoute()
    {
        using var services = TestDb.Services();
        ILogger logger = new DBLoggerProvider().CreateLogger("Tests");
        var controller = TestDb.Unique("c");
        logger.InitLogger(services.GetRequiredService<ILoggerService>(), "u7", "User Seven", controller, "Run");
        // With an exception, its message goes to message and the log text goes to info.
        logger.LogError(new InvalidOperationException("bad"), "failed");
        var row = Assert.Single(Rows("error", "controller", controller));
        Assert.Equal(("u7", "User Seven", "Run"), (row["userNo"], row["userName"], row["action"]));
        Assert.Equal(("bad", "failed"), (row["message"], row["info"]));
    }

    [Fact]
    public async Task LoginRecordsLandInLogin()
    {
        using var services = TestDb.Services();
        var viaService = TestDb.Unique("u");
        // Three routes write login rows: the logger service, LogLoginService resolved in its own
        // scope, and DBLogger.Login. Each uses a distinct userNo suffix so its row is found alone.
        await services.GetRequiredService<ILoggerService>().Login(viaService, "Name", (int)LoginResult.ErrorPassword, "10.1.1.1", "proxy1", "wrong");
        using (var scope = services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<LogLoginService>().Login(viaService + "s", "Name", 1, "10.1.1.2", "proxy2", "ok");
        }
        ILogger logger = new DBLoggerProvider().CreateLogger("Tests");
        logger.InitLogger(services.GetRequiredService<ILoggerService>(), "", "", "", "");
        logger.Login(viaService + "l", "Name", 1, "10.1.1.3", "", "fine");

        var row = Assert.Single(Rows("login", "\"userNo\"", viaService));
        // ErrorPassword was passed as its int value and is read back from result as short 4.
        Assert.Equal((TestDb.AppName, "10.1.1.1", "proxy1", (short)4, "wrong"), (row["system_app"], row["ip"], row["proxy"], row["result"], row["remark"]));
        Assert.Equal("10.1.1.2", Assert.Single(Rows("login", "\"userNo\"", viaService + "s"))["ip"]);
        // DBLogger.Login does not wait for the insert.
        for (int i = 0; i < 50 && Rows("login", "\"userNo\"", viaService + "l").Count == 0; i++)
        {
            // Polls at most 50 times at 100 ms, about five seconds, stopping once the row appears;
            // Assert.Single below fails if it never does.
            await Task.Delay(100);
        }
        Assert.Equal("fine", Assert.Single(Rows("login", "\"userNo\"", viaService + "l"))["remark"]);
    }
}
