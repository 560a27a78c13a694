using System;

namespace TemplateObjet
{
    // Levée par ProgressTraitment.CancelCheck quand le traitement a été annulé.
    public class CancelException : OperationCanceledException
    {
        public CancelException() : base("Traitement annulé")
        {
        }
    }
}
