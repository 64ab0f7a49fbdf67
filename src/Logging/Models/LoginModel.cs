#nullable disable
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.Logging.Models
{
    /// <summary>
    /// A sign-in attempt. autoid and time are filled on the database side, not by the services.
    /// </summary>
    [Table("login")]
    /// <summary>
    /// 登入記錄
    /// </summary>
    public class LoginModel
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
        /// 記錄時間
        /// </summary>
        [Column(TypeName = "timestamp without time zone")]
        public DateTime time { get; set; }
        /// <summary>
        /// ip
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// proxy
        /// </summary>
        public string proxy { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public short result { get; set; } 
        /// <summary>
        /// remark
        /// </summary>
        public string remark { get; set; }
    }
}
