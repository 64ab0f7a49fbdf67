namespace FrameSDK.Services;

/// <summary>
/// Process-wide holders shared by every caller. Both are null until assigned.
/// </summary>
public static class ServiceLocator
{
    public static IServiceProvider? Instance { get; set; }

    /// <summary>
    /// 数据库上下文类型（DbContext 子类），如 WmsDbContext。
    /// </summary>
    public static Type? ContextType { get; set; }
}
