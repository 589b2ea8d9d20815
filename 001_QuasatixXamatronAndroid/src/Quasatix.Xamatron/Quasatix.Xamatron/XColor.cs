/*
 * A color held as four integer channels; no range is enforced.
 */
namespace Quasatix.Xamatron
{
    public class XColor
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }
    }
}
