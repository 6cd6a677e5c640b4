/*
 * Pairs a long key with a display string, for use as a generic key and value item.
 */
namespace DraviMex.Model
{
    public class SelectItem
    {
        public long Key { get; set; }
        public string Value { get; set; }
    }
}
