/*
 * Builds an MVC action result whose JSON body is fixed as a string in the constructor and written
 * as UTF-8 when the result executes. Each constructor pairs an optional status code with one way
 * of shaping the body, from raw text written verbatim to values serialized with System.Text.Json
 * and wrapped under a key.
 */
using System.Text;
using System.Text.Json;
using FrameSDK.StatusCodes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Net.Http.Headers;

namespace FrameSDK.Results;

public class FrameJsonResult : ActionResult, IStatusCodeActionResult
{
    /// <summary>
    /// Rendered once for all instances as application/json with a UTF-8 charset.
    /// </summary>
    private static readonly string DefaultContentType = new MediaTypeHeaderValue("application/json")
    {
        Encoding = Encoding.UTF8
    }.ToString();

    private string? _value;

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(int rs)
    {
        // Sets only the status; _value stays null, so no body is written.
        this.StatusCode = rs;
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(string value)
    {
        // Written verbatim, so value must already be JSON.
        _value = value;
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(Exception ex)
    {
        this.StatusCode = FrameHttpCode.SystemError;
        // Serializing the message escapes its quotes: a message of Bad "x" becomes {"msg":"Bad
        // \"x\""}.
        _value = "{\"msg\":" + JsonSerializer.Serialize(ex.Message) + "}";
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(object value)
    {
        _value = JsonSerializer.Serialize(value);
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(int rs, string value)
    {
        this.StatusCode = rs;
        // value goes inside braces, so it must be member text: "\"a\":1" gives {"data":{"a":1}}.
        _value = "{\"data\":{" + value + "}}";
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(int rs, object value)
    {
        this.StatusCode = rs;
        // GetType() serializes the runtime type, so members of derived types are included; a null
        // value throws.
        _value = "{\"data\":" + JsonSerializer.Serialize(value, value.GetType()) + "}";
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(string key, object value)
    {
        // key is concatenated as written, so it must already be valid inside JSON quotes.
        _value = "{\"" + key + "\":" + JsonSerializer.Serialize(value, value.GetType()) + "}";
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(string key, string value)
    {
        // value is inserted raw; the (code, key, value) overload serializes it instead, so abc
        // gives {"k":"abc"} there but must be passed as "\"abc\"" here.
        _value = "{\"" + key + "\":" + value + "}";
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(int code,string key, string value)
    {
        this.StatusCode = code;
        _value = "{\"" + key + "\":" + JsonSerializer.Serialize(value) + "}";
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameJsonResult(int code,string key, object value)
    {
        this.StatusCode = code;
        _value = "{\"" + key + "\":" + JsonSerializer.Serialize(value, value.GetType()) + "}";
    }

    /// <summary>
    /// 获取或设置该对象上的基础值
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// 执行输出
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public override async Task ExecuteResultAsync(ActionContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        var response = context.HttpContext.Response;
        // The content type is always set, even when no body follows; the status is set only when
        // it is non-null.
        response.ContentType = DefaultContentType;
        if (StatusCode != null)
        {
            response.StatusCode = StatusCode.Value;
        }

        if (!string.IsNullOrEmpty(_value))
        {
            var buffer = Encoding.UTF8.GetBytes(_value);
            await response.Body.WriteAsync(buffer);
        }
    }
}
