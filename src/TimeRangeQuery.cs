/*
 * Holds three optional values, two strings and an integer, each null until set.
 */
namespace CalleNo
{
    public class TimeRangeQuery
    {
        public string? St { get; set; }
        public string? Et { get; set; }
        public int? Lt { get; set; }
    }
}
