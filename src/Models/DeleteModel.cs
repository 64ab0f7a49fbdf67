/*
 * Request body that carries one data item together with the paging and filter parameters.
 */
using FrameSDK.Query.Models;

namespace FrameSDK.Models
{
    public class DeleteModel<TModel>
    {
        public TModel data { get; set; }
        public PagingParamModel param { get; set; }
    }
}
