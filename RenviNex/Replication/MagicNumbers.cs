using LoadResources;

namespace RenviNex.Replication
{
    /// <summary>
    /// Magic Number for field calcul auto, multi, etc.
    /// </summary>
    public sealed class MagicNumber
    {
        static uint MaxMagic = 2;
        static uint RepMaxMagic = 1;
        static readonly object ObjSync = new object();

        /// <summary>
        /// Crypted Magic number
        /// </summary>
        public readonly uint Magic;
        MagicNumber()
        { }
        internal MagicNumber(uint Magic)
        {
            this.Magic = Magic;
        }

        /// <summary>
        /// Create a non-repetitive Magic Number
        /// </summary>
        public static MagicNumber CreateMagic()
        {
            // The lock makes the increment, wrap check and read one step, so concurrent callers
            // never get the same value.
            lock (ObjSync)
            {
                // Even-only series: the first call returns 4, then 6, 8 and so on. Odd values come
                // from CreateRepMagic, so the two series never collide.
                MaxMagic += 2;
                // After 268435454 is returned, the next call resets to 2 and returns it.
                if (MaxMagic >= 268435455)
                {
                    MaxMagic = 2;
                }
                return new MagicNumber(MaxMagic);
            }
        }
        /// <summary>
        /// Create a non-repetitive Magic Number
        /// </summary>
        public static MagicNumber CreateRepMagic()
        {
            lock (ObjSync)
            {
                // Odd-only series starting at 3. After 268435453, it wraps and returns 1.
                RepMaxMagic += 2;
                if (RepMaxMagic >= 268435455)
                {
                    RepMaxMagic = 1;
                }
                return new MagicNumber(RepMaxMagic);
            }
        }
        /// <summary>
        /// Replication use
        /// </summary>
        public static MagicNumber CreateMagic(uint Magic)
        {
            return new MagicNumber(Magic);
        }

    }
}
