namespace NetworkLayer.Comm
{
    // Réponse du daemon à une requête : code (250 = traitement ok) et texte (résultat XML ou erreur).
    public class VNWInfoResponse
    {
        public int AnswerCode;
        public string StrErr = "";

        public VNWInfoResponse()
        {
        }

        public VNWInfoResponse(int AnswerCode, string StrErr)
        {
            this.AnswerCode = AnswerCode;
            this.StrErr = StrErr ?? "";
        }
    }
}
