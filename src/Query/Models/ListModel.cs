/*
 * Plain data holder that pairs an untyped array of rows with a row count, a page number, a page
 * size and one boolean flag.
 */
namespace FrameSDK.Query.Models
{
    public class ListModel
    {
        public bool rs { get; set; }
        public long rowCount { get; set; }
        public Array list { get; set; }
        public long pageNo { get; set; }
        public long pageSize { get; set; }
    }
}
