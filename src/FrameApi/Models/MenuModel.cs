#nullable disable
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.FrameApi.Models
{
    /// <summary>
    /// One menu entry of a system; fseq is the seq of its parent menu, 0 at the top level.
    /// </summary>
    public class MenuModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }
        public int seq { get; set; }
        public int fseq { get; set; }
        public string menuName { get; set; }
        public string link { get; set; }
        public string iconName { get; set; }
        public int sort { get; set; }
        public string systemNo { get; set; }
        public string systemName { get; set; }

        /// <summary>
        /// The rights of this menu; not a column, EditMenuAsync saves them itself.
        /// </summary>
        [NotMapped]
        public List<RightsModel> rights { get; set; }
    }
}
