namespace FrameSDK.StatusCodes;

/// <summary>
/// 系统 HTTP 状态码。
/// </summary>
public static class FrameHttpCode
{
    /// <summary>
    /// 系统错误。
    /// </summary>
    public const int SystemError = 500;

    /// <summary>
    /// 不存在。
    /// </summary>
    public const int NotExists = 571;

    /// <summary>
    /// 用户名或密码错误。
    /// </summary>
    public const int NameOrPwdError = 461;

    /// <summary>
    /// 该 IP 禁止。
    /// </summary>
    public const int IPDisabled = 462;

    /// <summary>
    /// 该代理禁止。
    /// </summary>
    public const int ProxyDisabled = 463;

    /// <summary>
    /// 该星期禁止。
    /// </summary>
    public const int WeekDayDisabled = 464;

    /// <summary>
    /// 该时间禁止。
    /// </summary>
    public const int TimeDisabled = 465;

    /// <summary>
    /// 未登录/未授权。
    /// </summary>
    public const int LoginUnauthorized = 466;

    /// <summary>
    /// 该用户该日期禁止。
    /// </summary>
    public const int UserDayDisabled = 467;

    /// <summary>
    /// 数据得错误。
    /// </summary>
    public const int IncorrectData = 471;

    /// <summary>
    /// 该值已存在
    /// </summary>
    public const int AlreadyExists = 472;

    /// <summary>
    /// 该值被使用。
    /// </summary>
    public const int InUse = 473;

    /// <summary>
    /// 该时间禁止操作。
    /// </summary>
    public const int ActionTimeDisabled = 481;
}
