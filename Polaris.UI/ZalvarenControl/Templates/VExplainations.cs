namespace ZalvarenControl.Templates
{
    // Texte d'explication (avec image facultative) en tête d'un écran.
    public class VExplainations : VLabel
    {
    }
}
