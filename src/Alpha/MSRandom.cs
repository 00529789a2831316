namespace Alpha
{
    /// <summary>
    /// The C runtime's rand: Seed is the generator's whole state, so a saved Seed continues the
    /// same sequence.
    /// </summary>
    public class MSRandom
    {
        public MSRandom(int seed)
        {
            Seed = seed;
        }

        public long Seed { get; set; }

        /// <summary>
        /// A number from 0 up to, but not including, max.
        /// </summary>
        public int Next(int max)
        {
            Seed = (Seed * 214013 + 2531011) & 0xFFFFFFFF;
            return (int)((Seed >> 16) & 0x7FFF) % max;
        }
    }
}
