/*
 * Typed view of a VNWInfoResponse: the new AnswerCode hides the base integer code and casts it to
 * and from CodeRéponse. A code outside the enum still round-trips as its number.
 */
using NetworkLayer.Comm;

namespace RepClient
{
    // Réponse du service de réplication (VNWInfoResponse au code typé).
    public class RepMessage : VNWInfoResponse
    {
        public enum CodeRéponse
        {
            TraitementOk = 250,
            CommandeInconnue = 500,
            TraitementErreur = 550
        }

        public RepMessage()
        {
        }

        public RepMessage(CodeRéponse AnswerCode, string StrErr) : base((int)AnswerCode, StrErr)
        {
        }

        public new CodeRéponse AnswerCode
        {
            get { return (CodeRéponse)base.AnswerCode; }
            set { base.AnswerCode = (int)value; }
        }
    }
}
