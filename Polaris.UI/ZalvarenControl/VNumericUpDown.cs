/*
 * Exposes Value as an int: reads round half to even, and writes clamp to Minimum..Maximum so that
 * assigning Value never goes out of range.
 */
using System;
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VNumericUpDown : NumericUpDown
    {
        public int ValueInt
        {
            get { return (int)Math.Round(Value); }
            set { Value = Math.Min(Maximum, Math.Max(Minimum, value)); }
        }
    }
}
