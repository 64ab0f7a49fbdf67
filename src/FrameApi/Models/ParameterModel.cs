#nullable disable
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.FrameApi.Models
{
    /// <summary>
    /// A named parameter value; rows that share a key are ordered by paramNumber.
    /// </summary>
    public class ParameterModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }
        public string key { get; set; }
        public string value { get; set; }
        public int paramNumber { get; set; }
    }
}
