/*
 * Mutable value type pairing a short code with a display name; default(Enclosure) has code 0 and a
 * null name.
 */
namespace QuateDex.Base.Tools
{
    public struct Enclosure
    {
        public short Value { get; set; }
        public string Name { get; set; }

        public Enclosure(short value, string name)
        {
            Value = value;
            Name = name;
        }
    }
}
