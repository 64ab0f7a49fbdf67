/*
 * Points the FrameSDK tests at a PostgreSQL test database. TestDb builds the configuration keys
 * AddFrameSDK reads and feeds them either into a standalone service provider or, through
 * ExampleApp, into the example web host's settings. Scalar and Count query the database directly
 * so tests can check what the SDK wrote, and Unique makes names that don't collide between runs.
 * Test parallelization is off for the assembly, so tests take turns on the shared database.
 */
using FrameSDK.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrameSDK.Tests;

/// <summary>
/// The test database, named by FRAMESDK_TEST_DB (and FRAMESDK_TEST_ODBC for ODBC), and the
/// settings that AddFrameSDK reads.
/// </summary>
public static class TestDb
{
    /// <summary>
    /// The environment variable wins; the local default is used only when it is unset.
    /// </summary>
    public static string ConnectionString =>
        Environment.GetEnvironmentVariable("FRAMESDK_TEST_DB") ?? "Host=localhost;Database=framesdk_test;Username=framesdk;Password=framesdk";

    public static string OdbcConnectionString =>
        Environment.GetEnvironmentVariable("FRAMESDK_TEST_ODBC") ?? "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=framesdk_test;Uid=framesdk;Pwd=framesdk;";

    public const string AppName = "FrameSDK.Tests";

    /// <summary>
    /// Each call builds a new dictionary, so Services can overwrite keys without affecting other
    /// callers.
    /// </summary>
    public static Dictionary<string, string?> Settings(string level = "Information") => new()
    {
        ["Frame:AppNo"] = "tests",
        ["Frame:AppName"] = AppName,
        ["Frame:DbType"] = "PGSQL",
        ["Frame:Level"] = level,
        ["ConnectionStrings:Default"] = ConnectionString,
        ["ConnectionStrings:DefaultOdbc"] = OdbcConnectionString,
        ["ConnectionStrings:User"] = ConnectionString,
        ["ConnectionStrings:Log"] = ConnectionString,
    };

    /// <summary>
    /// The services as AddFrameSDK registers them, which also fills FrameConfig.
    /// </summary>
    public static ServiceProvider Services(string level = "Information", Dictionary<string, string?>? extra = null)
    {
        var settings = Settings(level);
        // Extra keys replace or add to the defaults; a null extra adds nothing.
        foreach (var (key, value) in extra ?? new())
        {
            settings[key] = value;
        }
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration);
        services.AddFrameSDK(configuration);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Takes the first 8 hex digits of a dash-free GUID, so Unique("t_") gives a 10-character name.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Runs SQL with positional parameters $1, $2, … and returns the first value.
    /// </summary>
    public static object? Scalar(string sql, params object?[] values)
    {
        using var conn = new NpgsqlConnection(ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        foreach (var value in values)
        {
            // Unnamed Npgsql parameters bind in order to $1, $2, …, and a C# null is sent as SQL
            // NULL.
            cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
        }
        var result = cmd.ExecuteScalar();
        // SQL NULL comes back as C# null, just as when no row is returned.
        return result == DBNull.Value ? null : result;
    }

    /// <summary>
    /// A null result converts to 0.
    /// </summary>
    public static long Count(string sql, params object?[] values) => Convert.ToInt64(Scalar(sql, values));
}

/// <summary>
/// The example app on the test database.
/// </summary>
public class ExampleApp : WebApplicationFactory<Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Puts the same keys into the host configuration, so the example app uses the test
        // database.
        foreach (var (key, value) in TestDb.Settings())
        {
            builder.UseSetting(key, value);
        }
    }
}
