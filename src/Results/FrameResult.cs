/*
 * Sends an optional string body as UTF-8 under a fixed JSON content type, with an optional status
 * code. The constructors or setters fill StatusCode and Content, and ExecuteResultAsync then
 * writes them to the response.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Net.Http.Headers;

namespace FrameSDK.Results;


/// <summary>
/// 框架通用JSON操作映像结果
/// </summary>
public class FrameResult : ActionResult, IStatusCodeActionResult
{
    /// <summary>
    /// Built once and shared by all instances; it renders as "application/json; charset=utf-8".
    /// </summary>
    private static readonly string DefaultContentType = new MediaTypeHeaderValue("application/json")
    {
        Encoding = Encoding.UTF8
    }.ToString();

    private string? _value;

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameResult()
    {
        this.StatusCode = 200;
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameResult(int rs)
    {
        this.StatusCode = rs;
    }

    /// <summary>
    /// 创建新实例
    /// </summary>
    public FrameResult(int rs, string data)
    {
        this.StatusCode = rs;
        _value = data;
    }

    /// <summary>
    /// 获取或设置该对象上的基础值
    /// </summary>
    public string? Content
    {
        get { return _value; }
        set { _value = value; }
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
        // The content type and status are set before any body bytes, since headers cannot change
        // once the response has started.
        response.ContentType = DefaultContentType;
        // A null StatusCode keeps the response's current status; each constructor sets one, but
        // the setter can clear it.
        if (StatusCode != null)
        {
            response.StatusCode = StatusCode.Value;
        }

        // Null or empty content writes no body, so only the headers and status go out.
        if (!string.IsNullOrEmpty(_value))
        {
            var buffer = Encoding.UTF8.GetBytes(_value);
            await response.Body.WriteAsync(buffer);
        }
    }
}
