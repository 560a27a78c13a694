/*
 * Defines three mapping modes numbered 1 to 3, with no zero member.
 */
namespace norroZo.Utilitaire
{
    public enum MegaMappageMode
    {
        Direct = 1,
        Cached = 2,
        Buffered = 3,
    }
}
