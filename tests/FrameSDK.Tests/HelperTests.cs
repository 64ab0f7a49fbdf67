/*
 * Checks the smaller FrameSDK pieces one at a time: the user and theme services on the test
 * database, e-mail against a local SMTP listener, DES with a caller's key, the permission map, and
 * the controller extensions that read requests and build results. Controller builds a bare
 * controller around a DefaultHttpContext holding a given body, content type and headers. Render
 * executes any IActionResult into a fresh context and returns the status code and body text, so
 * results are checked as the bytes a client would get.
 */
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using FrameSDK.Authorizes;
using FrameSDK.Controllers;
using FrameSDK.Help;
using FrameSDK.Json;
using FrameSDK.Results;
using FrameSDK.Services;
using FrameSDK.UserInfo.Models;
using FrameSDK.UserInfo.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace FrameSDK.Tests;

/// <summary>
/// User records and themes, e-mail, DES, the permission map and the request and result helpers.
/// </summary>
public class HelperTests
{
    /// <summary>
    /// A controller with no actions of its own, used to carry a ControllerContext and the extension
    /// methods.
    /// </summary>
    private class PlainController : ControllerBase
    {
    }

    /// <summary>
    /// A controller whose request has the given body, content type and headers.
    /// </summary>
    private static ControllerBase Controller(string? body = null, string? contentType = "application/json", params (string, string)[] headers)
    {
        var context = new DefaultHttpContext();
        context.Request.ContentType = contentType;
        // A null body becomes an empty stream, so reads see zero bytes rather than no stream.
        context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(body ?? ""));
        foreach (var (name, value) in headers)
        {
            context.Request.Headers[name] = value;
        }
        return new PlainController { ControllerContext = new ControllerContext { HttpContext = context } };
    }

    private static async Task<(int status, string body)> Render(IActionResult result)
    {
        var context = new DefaultHttpContext();
        var body = new MemoryStream();
        context.Response.Body = body;
        // The response body is a MemoryStream, so whatever the result writes can be read back as
        // UTF-8 text.
        await result.ExecuteResultAsync(new ActionContext(context, new RouteData(), new ActionDescriptor()));
        return (context.Response.StatusCode, Encoding.UTF8.GetString(body.ToArray()));
    }

    #region Users
    [Fact]
    public async Task UserInfoServiceListsAndFindsUsers()
    {
        using var services = TestDb.Services();
        // The services are resolved from a scope, and both the scope and the provider are disposed
        // when the test ends.
        using var scope = services.CreateScope();
        var user = TestDb.Unique("u");
        // Two users share the unique prefix. returning gives the autoid used for the detail
        // lookup, and the list is filtered by the prefix because the table also holds other tests'
        // users.
        var autoid = TestDb.Scalar("""insert into "userInfo"("userNo", "userName") values ($1, 'One'), ($1 || 'b', 'Two') returning autoid""", user);
        var service = scope.ServiceProvider.GetRequiredService<UserInfoService>();
        service.Controller = new PlainController();

        var list = (await service.GetList()).Cast<UserInfoModel>().Where(u => u.userNo.StartsWith(user));
        Assert.Equal(new[] { "One", "Two" }, list.Select(u => u.userName).Order());
        var (status, body) = await Render(await service.ModelDetailAsync(autoid!.ToString()!));
        Assert.Equal(200, status);
        Assert.Contains($"\"userNo\":\"{user}\"", body);
        // An autoid that matches no user renders with status 571.
        Assert.Equal(571, (await Render(await service.ModelDetailAsync("-1"))).status);
    }

    [Fact]
    public async Task UpdateThemesChangesOnlyTheGivenFields()
    {
        using var services = TestDb.Services();
        using var scope = services.CreateScope();
        var user = TestDb.Unique("u");
        TestDb.Scalar("""insert into "userInfo"("userNo", themes, skin, "bgStyle", "fontSize") values ($1, 'blue', 1, 2, '12px'), ($1 || 'x', 'blue', 1, 2, '12px')""", user);
        var service = scope.ServiceProvider.GetRequiredService<LoginService>();

        // Only the fields set in Themes change: themes and skin become red and 3, while bgStyle 2
        // and fontSize 12px stay as they were.
        Assert.True(await service.UpdateThemes(new Themes { userNo = user, themes = "red", skin = 3 }));
        Assert.Equal("red 3 2 12px", TestDb.Scalar("""select themes || ' ' || skin || ' ' || "bgStyle" || ' ' || "fontSize" from "userInfo" where "userNo" = $1""", user));
        // The row whose userNo only starts with the same text is untouched, so the update matches
        // the whole userNo.
        Assert.Equal("blue", TestDb.Scalar("""select themes from "userInfo" where "userNo" = $1""", user + "x"));
        // An unknown user and a missing userNo both answer false.
        Assert.False(await service.UpdateThemes(new Themes { userNo = user + "none", themes = "red" }));
        Assert.False(await service.UpdateThemes(new Themes { themes = "red" }));
    }
    #endregion

    #region E-mail
    /// <summary>
    /// A one-message SMTP listener on 127.0.0.1: the envelope recipients and the message text.
    /// </summary>
    private static async Task<(List<string> rcpt, string data)> ReceiveOne(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        using var stream = client.GetStream();
        using var reader = new StreamReader(stream, Encoding.ASCII);
        using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        var rcpt = new List<string>();
        var data = new StringBuilder();
        // The listener greets with 220, then answers every command with 250 except DATA and QUIT.
        await writer.WriteLineAsync("220 localhost");
        while (await reader.ReadLineAsync() is { } line)
        {
            if (line.StartsWith("RCPT TO:", StringComparison.OrdinalIgnoreCase))
            {
                // The address after RCPT TO: is kept without its angle brackets and spaces.
                rcpt.Add(line[8..].Trim('<', '>', ' '));
            }
            if (line.Equals("DATA", StringComparison.OrdinalIgnoreCase))
            {
                await writer.WriteLineAsync("354 go on");
                // Message lines are gathered up to the lone dot that ends DATA. The 250 written
                // after this block is then the reply to the finished message.
                while (await reader.ReadLineAsync() is { } text && text != ".")
                {
                    data.AppendLine(text);
                }
            }
            if (line.Equals("QUIT", StringComparison.OrdinalIgnoreCase))
            {
                await writer.WriteLineAsync("221 bye");
                // QUIT ends the session with 221 and no further 250.
                break;
            }
            await writer.WriteLineAsync("250 ok");
        }
        return (rcpt, data.ToString());
    }

    private static EmailService Email(int port)
    {
        // The loopback server, the given port and EnableSsl false point the service at
        // ReceiveOne's plain listener.
        var services = TestDb.Services(extra: new()
        {
            ["Email:Server"] = "127.0.0.1", ["Email:Port"] = port.ToString(), ["Email:LoginName"] = "sender",
            ["Email:Password"] = "secret", ["Email:Address"] = "sender@example.com", ["Email:EnableSsl"] = "false",
        });
        return services.GetRequiredService<EmailService>();
    }

    [Fact]
    public async Task EmailSendsOneMessageToEveryRecipient()
    {
        // Port 0 lets the system choose a free port, which is then read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // The accept starts before sending, so the listener is already waiting when the
            // service connects.
            var received = ReceiveOne(listener);
            var sent = await Email(((IPEndPoint)listener.LocalEndpoint).Port).SendAsync(null,
                new[] { "to@example.com", " " }, new[] { "cc@example.com" }, new[] { "", "bcc@example.com" }, false, "Subject line", "Body text");
            var (rcpt, data) = await received;
            Assert.True(sent);
            Assert.Equal(new[] { "bcc@example.com", "cc@example.com", "to@example.com" }, rcpt.Order());
            Assert.Contains("From: sender@example.com", data);
            Assert.Contains("Subject: Subject line", data);
            Assert.Contains("Body text", data);
            // The Bcc address is in the envelope but not in the message text.
            Assert.DoesNotContain("bcc@", data);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task EmailToAnUnreachableServerAnswersFalse()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a port that nothing listens on.
        listener.Stop();
        // The connection failure comes back as false rather than as an exception.
        Assert.False(await Email(port).SendAsync(new[] { "to@example.com" }, false, "s", "b"));
    }
    #endregion

    [Fact]
    public void DesRoundTripsWithTheCallersKey()
    {
        // The key and IV are static, so they are saved here and restored in the finally block.
        var (key, iv) = (DESHelper._KEY, DESHelper._IV);
        try
        {
            DESHelper._KEY = new byte[] { 0x7C, 0x2F, 0x16, 0x1B, 0x99, 0x82, 0xF1, 0xF2 };
            DESHelper._IV = new byte[] { 0xFE, 0xDC, 0xBA, 0x98, 0x76, 0x54, 0x32, 0x10 };
            // This picks the first candidate text whose cipher contains a slash; First throws if
            // none of the 200 does.
            var text = Enumerable.Range(0, 200).Select(i => "text " + i).First(t => DESHelper.DesEncrypt(t).Contains('/'));
            var cipher = DESHelper.DesEncrypt(text);
            Assert.NotEqual(text, cipher);
            Assert.Equal(text, DESHelper.DesDecrypt(cipher));
            // Decrypt accepts _%_ in place of /, and the next lines show it also accepts -%- in
            // place of +.
            Assert.Equal(text, DESHelper.DesDecrypt(cipher.Replace("/", "_%_")));
            var plus = Enumerable.Range(0, 200).Select(i => "text " + i).First(t => DESHelper.DesEncrypt(t).Contains('+'));
            Assert.Equal(plus, DESHelper.DesDecrypt(DESHelper.DesEncrypt(plus).Replace("+", "-%-")));
            // Text that is not a valid cipher, or not Base64 at all, decrypts to null instead of
            // throwing.
            Assert.Null(DESHelper.DesDecrypt(cipher + "-%-"));
            Assert.Null(DESHelper.DesDecrypt("not base64!"));
        }
        finally
        {
            (DESHelper._KEY, DESHelper._IV) = (key, iv);
        }
        Assert.Throws<CryptographicException>(() => DESHelper.DesEncrypt("weak key"));
    }

    [Fact]
    public void PermissActionsChecksTheMapAfterInit()
    {
        Assert.False(PermissActions.Exists("Page", "edit"));
        // After Init, Exists is true only for actions listed under their controller: edit under
        // Page, but not delete, and not edit under Roles.
        PermissActions.Init(new Dictionary<string, HashSet<string>> { ["Page"] = new() { "edit", "list" } });
        Assert.True(PermissActions.Exists("Page", "edit"));
        Assert.False(PermissActions.Exists("Page", "delete"));
        Assert.False(PermissActions.Exists("Roles", "edit"));
    }

    #region Requests
    /// <summary>
    /// A positional record, so Equal compares name and qty by value.
    /// </summary>
    private record Item(string name, int qty);

    /// <summary>
    /// A request body that refuses synchronous reads, as ASP.NET Core's servers do by default.
    /// </summary>
    private class AsyncOnlyBody(string text) : MemoryStream(Encoding.UTF8.GetBytes(text))
    {
        /// <summary>
        /// Synchronous reads throw, as they do under a server that disallows synchronous IO.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) => throw new InvalidOperationException("Synchronous operations are disallowed.");

        public override int Read(Span<byte> buffer) => throw new InvalidOperationException("Synchronous operations are disallowed.");

        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var bytes = new byte[buffer.Length];
            // Reads through the base MemoryStream into a temporary array, then copies the bytes
            // into the caller's buffer.
            int read = base.Read(bytes, 0, bytes.Length);
            bytes.AsSpan(0, read).CopyTo(buffer.Span);
            return new(read);
        }
    }

    [Fact]
    public async Task JsonBodyIsReadOnlyFromJsonRequests()
    {
        Assert.Equal("{\"name\":\"a\"}", await Controller("{\"name\":\"a\"}").GetJsonDataAsync());
        // A charset parameter in the content type still counts as JSON.
        Assert.Equal("{\"name\":\"a\"}", Controller("{\"name\":\"a\"}", "application/json; charset=utf-8").GetJsonData());
        var served = Controller();
        served.Request.Body = new AsyncOnlyBody("{\"name\":\"b\"}");
        // GetJsonData returns the body even though synchronous Read throws here, so it does not
        // read with Read.
        Assert.Equal("{\"name\":\"b\"}", served.GetJsonData());
        // A non-JSON or absent content type, or an empty body, gives null.
        Assert.Null(await Controller("{\"name\":\"a\"}", "text/plain").GetJsonDataAsync());
        Assert.Null(await Controller("{\"name\":\"a\"}", null).GetJsonDataAsync());
        Assert.Null(await Controller("").GetJsonDataAsync());

        Assert.Equal(new Item("a", 2), await Controller("{\"name\":\"a\",\"qty\":2}").GetEntityAsync<Item>());
        Assert.Null(await Controller("{\"name\":\"a\",\"qty\":2}", "text/plain").GetEntityAsync<Item>());
        // Outside JSON requests GetEntityAsync gives the type's default: null for the record and 0
        // for int.
        Assert.Equal(0, await Controller("3", "text/plain").GetEntityAsync<int>());
    }

    [Fact]
    public async Task JsonValueProviderGivesScalarsAndArraysAsText()
    {
        var provider = await JsonValueProviderFactory.GetValueProvider(Controller("""{"name":"a","qty":2,"ids":[1,2],"sub":{"x":1},"none":null}"""));
        // ContainsPrefix finds top-level keys, objects included.
        Assert.True(provider.ContainsPrefix("sub"));
        Assert.False(provider.ContainsPrefix("other"));
        Assert.Equal("a", provider.GetValue("name").FirstValue);
        Assert.Equal("2", provider.GetValue("qty").FirstValue);
        // Numbers come back as their text and arrays as their raw JSON text. Objects, nulls and
        // absent keys give ValueProviderResult.None.
        Assert.Equal("[1,2]", provider.GetValue("ids").FirstValue);
        Assert.Equal(ValueProviderResult.None, provider.GetValue("sub"));
        Assert.Equal(ValueProviderResult.None, provider.GetValue("none"));
        Assert.Equal(ValueProviderResult.None, provider.GetValue("other"));

        var culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var price = JsonValueProviderFactory.GetValueProvider("""{"price":1.5}""").GetValue("price");
            // Under de-DE a comma is the decimal separator, yet 1.5 converts to 1.5 because the
            // result carries its own culture.
            Assert.Equal(1.5m, TypeDescriptor.GetConverter(typeof(decimal)).ConvertFrom(null, price.Culture, price.FirstValue!));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void NetHelpReadsTheAddressHeaders()
    {
        var request = Controller(headers: new[] { ("X-IP", "10.0.0.1"), ("X-Forwarded-For", "10.0.0.2, 10.0.0.3") }).Request;
        // GetIP takes X-IP, and GetProxy takes the whole X-Forwarded-For value without picking one
        // address from it.
        Assert.Equal(("10.0.0.1", "10.0.0.2, 10.0.0.3"), (NetHelp.GetIP(request), NetHelp.GetProxy(request)));
        var bare = Controller().Request;
        // Without the headers both give an empty string, not null.
        Assert.Equal(("", ""), (NetHelp.GetIP(bare), NetHelp.GetProxy(bare)));
    }
    #endregion

    #region Results
    [Fact]
    public async Task CustomDataBuildsOneJsonObject()
    {
        // The object cast picks the overload that serializes the value, writing 1.
        var data = new CustomData("a", (object)1);
        // A null value is skipped, so no skip key appears.
        data.AddCustomData("skip", null!);
        // AddCustomJson inserts its text as raw JSON.
        data.AddCustomJson("b", "[1,2]");
        data.AddCustomData("c", new { x = "y" });
        Assert.Equal("""{"a":1,"b":[1,2],"c":{"x":"y"}}""", data.ToJsonString());
        // Built from a single string, the data is that text as is. The later AddCustomData does
        // not change it, and the result renders with status 200.
        var locked = new CustomData("[\"as is\"]");
        locked.AddCustomData("a", 1);
        Assert.Equal((200, "[\"as is\"]"), await Render(locked.ToJsonResult()));
        // A string value is written raw, so it must already be JSON: the quoted text becomes a
        // JSON string.
        Assert.Equal("{\"k\":\"raw\"}", new CustomData("k", "\"raw\"").ToJsonString());
    }

    public static TheoryData<IActionResult, int, string> Results => new()
    {
        { new FrameJsonResult(404), 404, "" },
        { new FrameJsonResult("[1]"), 200, "[1]" },
        { new FrameJsonResult(new { a = 1 }), 200, """{"a":1}""" },
        { new FrameJsonResult(new InvalidOperationException("bad")), 500, """{"msg":"bad"}""" },
        { new FrameJsonResult(new InvalidOperationException("relation \"x\" in C:\\a\nfails")), 500, """{"msg":"relation \u0022x\u0022 in C:\\a\nfails"}""" },
        { new FrameJsonResult(472, "\"a\":1"), 472, """{"data":{"a":1}}""" },
        { new FrameJsonResult(571, (object)new { a = 1 }), 571, """{"data":{"a":1}}""" },
        { new FrameJsonResult("k", (object)new[] { 1 }), 200, """{"k":[1]}""" },
        { new FrameJsonResult("k", "[1]"), 200, """{"k":[1]}""" },
        { new FrameJsonResult(471, "k", "v"), 471, """{"k":"v"}""" },
        { new FrameJsonResult(471, "k", "say \"no\""), 471, """{"k":"say \u0022no\u0022"}""" },
        { new FrameJsonResult(471, "k", (object)2), 471, """{"k":2}""" },
        { new FrameResult(), 200, "" },
        { new FrameResult(461, "no"), 461, "no" },
        { new SaveResult(1, """{"a":1}""").ToJsonResult(), 200, """{"a":1}""" },
        { new SaveResult(472, """{"a":1}""").ToJsonResult(), 472, """{"a":1}""" },
        { new SaveResult(1).ToJsonResult(), 200, "" },
        { new SaveResult(571).ToJsonResult(), 571, "" },
        { new PlainController().DuplicateData(new { a = 1 }), 472, """{"data":{"a":1}}""" },
        { new PlainController().FrameErrorJson(), 500, "" },
    };

    [Theory]
    [MemberData(nameof(Results))]
    public async Task ResultsAnswerWithTheirStatusAndBody(IActionResult result, int status, string body)
    {
        Assert.Equal((status, body), await Render(result));
    }
    #endregion
}
