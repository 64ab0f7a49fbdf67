using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.Results;

/// <summary>
/// Carries a save outcome that ToJsonResult turns into a response.
/// </summary>
public class SaveResult
{
    public SaveResult()
    {
        // 200 is not the special value 1, so it is sent as the HTTP status directly.
        Code = 200;
    }
    public SaveResult(int code)
    {
        Code = code;
    }
        
    public SaveResult(int code,string data)
    {
        Code = code;
        Data = data;
    }

    /// <summary>
    /// 获取或设置该模型类的 状态码；=1 OK
    /// 如果 Code 是 1 则输出模式是： return new FrameJsonResult(Data);
    /// 其他 则输出 FrameJsonResult，并以 Code 作为状态码
    /// </summary>
    public int Code { get; set; }

    /// <summary>
    /// 获取或设置该模型类的 错误的名称、提示信息内容 当前对象Json 格式模型
    /// </summary>
    public string? Data { get; set; }

    /// <summary>
    /// 要把对象转成 FrameJsonResult 然后交还给控制器输出
    /// 如果 Code 是 1 则输出模式是： return new FrameJsonResult(Data);
    /// 其他 则输出 FrameJsonResult，并以 Code 作为状态码
    /// 没有 Data 时只输出状态码（Code 是 1 时为 200）
    /// </summary>
    public IActionResult ToJsonResult()
    {
        // Code 1 means success. With Data, no status is set, so the response keeps its current
        // one. Without Data, 1 becomes 200. Any other Code is sent as the HTTP status as given.
        if (this.Data != null)
        {
            if (Code == 1)
            {
                return new FrameJsonResult(Data);
            }
            return new FrameJsonResult(Data) { StatusCode = Code };
        }

        return new FrameJsonResult(Code == 1 ? 200 : Code);
    }
}
