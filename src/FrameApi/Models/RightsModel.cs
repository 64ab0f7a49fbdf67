/*
 * EF Core entity for one right, with a database-generated autoid key. It names its system, menu
 * and module by text values rather than by keys, and repeats moduleName beside moduleNo.
 */
#nullable disable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.FrameApi.Models
{
    /// <summary>
    /// One right that a menu of a system offers.
    /// </summary>
    public class RightsModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }
        public string systemNo { get; set; }
        public string menuName { get; set; }
        public string rightsName { get; set; }
        public string rightsNo { get; set; }
        public string moduleNo { get; set; }
        public string moduleName { get; set; }
        public string remark { get; set; }
    }
}
