using FrameSDK.FrameApi.Models;
using FrameSDK.Results;

namespace FrameSDK.Models
{
    /// <summary>
    /// 构建索引页面显示的数据 PageSet
    /// 内容包括
    /// ret = 1.标题 (表头), 数据格式, 2.数据内容, 3.编辑区内容, 4.配置区
    /// </summary>
    public class PageDataModel
    {
        /// <summary>
        /// 表头 
        /// </summary>
        public List<string> r { get; set; }

        /// <summary>
        /// 记录值
        /// </summary>
        public List<KeyValuePair<string, object>> d { get; set; }

        /// <summary>
        /// p carries page settings and i the index result.
        /// </summary>
        public PageSettingModel? p { get; set; }

        public IndexResult? i { get; set; }
    }
}
