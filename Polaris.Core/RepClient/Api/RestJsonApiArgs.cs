using System;

namespace RepClient.Api
{
    // Options d'un appel d'API ; WantXferInfo demande les informations de transfert (type du contenu reçu).
    public class RestJsonApiArgs
    {
        public class TransferInfo
        {
            public string ContentType;
            public long ContentLength;
        }

        public TransferInfo XferInfo;

        public RestJsonApiArgs WantXferInfo()
        {
            XferInfo = new TransferInfo();
            return this;
        }
    }

    // Échec d'un appel d'API : code HTTP et message rendu par le service.
    public class ApiException : Exception
    {
        public readonly int StatusCode;

        public ApiException(int StatusCode, string Message, Exception Inner = null) : base(Message, Inner)
        {
            this.StatusCode = StatusCode;
        }
    }
}
