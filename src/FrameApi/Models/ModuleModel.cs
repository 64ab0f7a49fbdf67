/*
 * EF Core entity for a module, with a database-generated autoid key. systemNo ties the module to a
 * system, and RightsService.GetModule lists a system's modules by that value.
 */
#nullable disable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.FrameApi.Models
{
    /// <summary>
    /// A module of a system.
    /// </summary>
    public class ModuleModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }
        public string systemNo { get; set; }
        public string moduleNo { get; set; }
        public string moduleName { get; set; }
    }
}
