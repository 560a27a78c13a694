/*
 * Timer subclass with no members of its own.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VTimer : Timer
    {
    }
}
