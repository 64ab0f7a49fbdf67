namespace FrameSDK.Results;

/// <summary>
/// 表示了一个视图查询
/// </summary>
public class IndexResult
{
    /// <summary>
    /// 创建实例
    /// </summary>
    /// <param name="model">视图模型</param>
    /// <param name="queryData">表单模型</param>
    public IndexResult(object model, object queryData)
    {
        // The arguments are swapped on assignment: l holds queryData and d holds model.
        l = queryData;
        d = model;
    }

    /// <summary>
    /// 查询条件
    /// </summary>
    public object l { get; set; }
    /// <summary>
    /// 列表设置
    /// </summary>
    public object d { get; set; }
}
