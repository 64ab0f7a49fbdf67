namespace FrameSDK.StatusCodes;

/// <summary>
/// 操作类型。
/// </summary>
public enum ActionType
{
    /// <summary>
    /// 查看。
    /// </summary>
    View,

    /// <summary>
    /// 添加。
    /// </summary>
    Add,

    /// <summary>
    /// 编辑。
    /// </summary>
    Edit,

    /// <summary>
    /// 删除。
    /// </summary>
    Delete,
}
