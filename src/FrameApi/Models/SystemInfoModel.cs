#nullable disable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.FrameApi.Models
{
    /// <summary>
    /// A system that menus, rights and log entries belong to; sort orders the list.
    /// </summary>
    public class SystemInfoModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }
        public string systemNo { get; set; }
        public string systemName { get; set; }
        public int sort { get; set; }
    }
}
