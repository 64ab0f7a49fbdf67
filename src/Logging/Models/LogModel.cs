#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.Logging.Models
{
    /// <summary>
    /// 操作記錄
    /// </summary>
    public class LogModel
    {
        /// <summary>
        /// 流水號
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }
        /// <summary>
        /// 工號
        /// </summary>
        public string userNo { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 系統名稱
        /// </summary>
        public string system_app { get; set; }
        /// <summary>
        /// Controller
        /// </summary>
        public string controller { get; set; }
        /// <summary>
        /// Action
        /// </summary>
        public string action { get; set; }
        /// <summary>
        /// 記錄時間
        /// </summary>
        [Column(TypeName = "timestamp without time zone")]
        public DateTime time { get; set; }
        /// <summary>
        /// 記錄等級
        /// </summary>
        public short level { get; set; }
        /// <summary>
        /// Stack
        /// </summary>
        public string stack { get; set; }
        /// <summary>
        /// Detail
        /// </summary>
        public string trace { get; set; }
        /// <summary>
        /// 補充資訊
        /// </summary>
        public string info { get; set; }
        /// <summary>
        /// 記錄內容
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 異常訊息
        /// </summary>
        public string exMessage { get; set; }
    }




    /// <summary>
    /// Each subclass only maps the shared LogModel columns onto its own table. No inheritance
    /// column or table is involved, because the subclasses are never mapped together.
    /// </summary>
    [Table("action")]
    public class ActionModel : LogModel
    {
    }
    [Table("debug")]
    public class DebugModel : LogModel
    {
    }
    [Table("error")]
    public class ErrorModel : LogModel
    {
    }
    [Table("critical")]
    public class CriticalModel : LogModel
    {
    }
    [Table("info")]
    public class InfoModel : LogModel
    {
    }
    [Table("trace")]
    public class TraceModel : LogModel
    {
    }
    [Table("warning")]
    public class WarningModel : LogModel
    {
    }
}
