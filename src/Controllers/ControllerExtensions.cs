/*
 * Builds controller responses and reads JSON request bodies through extension methods on
 * ControllerBase. Each response helper wraps its arguments in a FrameResult or FrameJsonResult.
 * The error, duplicate and not-found variants supply a fixed FrameHttpCode constant as the code.
 * The body readers check the request's Content-Type and read the whole body as text; a wrong type,
 * an empty body or a failed read all come back as null. GetEntityAsync adds System.Text.Json
 * deserialization on top of GetJsonDataAsync, and the body is consumed by the first of these
 * reads.
 */
using Microsoft.AspNetCore.Mvc;
using FrameSDK.Results;
using FrameSDK.StatusCodes;

namespace FrameSDK.Controllers;

public static class ControllerExtensions
{

    [NonAction]
    public static IActionResult FrameResult(this ControllerBase controller, int code)
    {
        return new FrameResult(code);
    }
    
    [NonAction]
    public static IActionResult FrameResult(this ControllerBase controller, int code,string value)
    {
        return new FrameResult(code,value);
    }

    [NonAction]
    public static IActionResult FrameError(this ControllerBase controller)
    {
        // Returns a FrameResult, while FrameErrorJson below returns a FrameJsonResult with the
        // same SystemError code, so callers choose by the result type they want.
        return new FrameResult(FrameHttpCode.SystemError);
    }

    [NonAction]
    public static IActionResult FrameErrorJson(this ControllerBase controller)
    {
        return new FrameJsonResult(FrameHttpCode.SystemError);
    }

    [NonAction]
    public static IActionResult FrameErrorJson(this ControllerBase controller, Exception ex)
    {
        // The exception object itself is passed on, so what reaches the response is decided by the
        // FrameJsonResult constructor.
        return new FrameJsonResult(ex);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, string data)
    {
        return new FrameJsonResult(data);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, int data)
    {
        return new FrameJsonResult(data);
    }

    /// <summary>
    /// String and int arguments bind to the more specific overloads above, and a null literal also
    /// picks the string overload. Only other types, such as an anonymous object, reach this one.
    /// </summary>
    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, object data)
    {
        return new FrameJsonResult(data);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, int rs, string value)
    {
        return new FrameJsonResult(rs, value);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, int rs, object value)
    {
        return new FrameJsonResult(rs, value);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, int rs, string key, string value)
    {
        return new FrameJsonResult(rs, key, value);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, int rs, string key, object value)
    {
        return new FrameJsonResult(rs, key, value);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, string key, object value)
    {
        return new FrameJsonResult(key, value);
    }

    [NonAction]
    public static IActionResult FrameJson(this ControllerBase controller, string key, string value)
    {
        return new FrameJsonResult(key, value);
    }

    [NonAction]
    public static IActionResult DuplicateData( this ControllerBase controller )
    {
        // The DuplicateData and NotExists overloads all build a FrameJsonResult. They differ only
        // in whether a string or object payload goes with the fixed code.
        return new FrameJsonResult(FrameHttpCode.AlreadyExists);
    }

    [NonAction]
    public static IActionResult DuplicateData(this ControllerBase controller , string data )
    {
        return new FrameJsonResult(FrameHttpCode.AlreadyExists, data);
    }

     [NonAction]
    public static IActionResult DuplicateData( this ControllerBase controller , object data )
    {
        return new FrameJsonResult(FrameHttpCode.AlreadyExists, data);
    }

    [NonAction]
    public static IActionResult NotExists(this ControllerBase controller)
    {
        return new FrameJsonResult(FrameHttpCode.NotExists);
    }

     [NonAction]
    public static IActionResult NotExists(this ControllerBase controller, string data)
    {
        return new FrameJsonResult(FrameHttpCode.NotExists, data);
    }
    
    [NonAction]
    public static IActionResult NotExists( this ControllerBase controller , object data )
    {
        return new FrameJsonResult(FrameHttpCode.NotExists, data );
    }

    [NonAction]
    public static string GetJsonData(this ControllerBase controller)
    {
        if (controller == null) throw new ArgumentNullException(nameof(controller));

        // 1. kiểm tra content type
        if (controller.Request.ContentType == null ||
            !controller.Request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
        {
            // A missing or non-JSON Content-Type returns here before the body is touched.
            // "application/json; charset=utf-8" and "Application/JSON" pass the case-insensitive
            // prefix test, while "text/json" does not.
            return null;
        }

        string bodyText = string.Empty;
        // As in the async version, disposing the reader also disposes Request.Body. The body is read
        // asynchronously and waited for, since servers refuse synchronous reads by default.
        using (var reader = new StreamReader(controller.Request.Body))
        {
            try
            {
                bodyText = reader.ReadToEndAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // A failed read is only written to the console. bodyText stays empty, so the check
                // below returns null just as it would for an empty body.
                Console.WriteLine(ex);
            }
        }


        // Null therefore covers three cases for the caller: wrong content type, empty body and
        // failed read.
        if (string.IsNullOrEmpty(bodyText)) return null;

        return bodyText;
    }

    [NonAction]
    public static async Task<string> GetJsonDataAsync(this ControllerBase controller)
    {
        if (controller == null) throw new ArgumentNullException(nameof(controller));

        // 1. kiểm tra content type
        if ( controller.Request.ContentType == null || 
            !controller.Request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        string bodyText = string.Empty;
        // Same steps as GetJsonData, with the read awaited rather than blocked on.
        using (StreamReader reader = new StreamReader(controller.Request.Body))
        {
            try
            {
                bodyText = await reader.ReadToEndAsync();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
        }


        if (string.IsNullOrEmpty(bodyText)) return null;

        return bodyText;
    }

    [NonAction]
    public static async Task<T?> GetEntityAsync<T>(this ControllerBase controller)
    {
        if (controller == null) throw new ArgumentNullException(nameof(controller));

        // 1. kiểm tra content type
        if (controller.Request.ContentType == null ||
            !controller.Request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
        {
            // A non-JSON request returns default here before any body is read.
            return default;
        }

        // 2. đọc raw body
        string bodyText = await controller.GetJsonDataAsync();

        // A null body gives default, which is null for reference types and a zero value for value
        // types such as int. Malformed JSON is not caught: JsonSerializer throws JsonException to
        // the caller. With default options, property names match case-sensitively.
        if (bodyText == null) return default;

        // 3. deserialize bằng System.Text.Json
        return System.Text.Json.JsonSerializer.Deserialize<T>(bodyText);
    }

}
