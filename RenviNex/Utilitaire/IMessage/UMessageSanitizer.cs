/*
 * Fills gaps in a message model with a default subject, big body and attachment name. Sanitize
 * works on an XML round-trip copy, or on a new model when given null, so the caller's model is
 * left unchanged. Only values that are null or empty are replaced. ProduceAttachment reports
 * whether a non-empty default attachment name was given.
 */
namespace RenviNex.Utilitaire.IMessage
{
    public class UMessageSanitizer
    {
        private string _Subject;
        private string _BigBody;
        private string _AttachmentName;

        public bool ProduceAttachment
        {
            get
            {
                return (_AttachmentName != null && _AttachmentName != "");
            }
        }


        public UMessageSanitizer(string subject, string bigBody = null, string smallBody = null, string attachmentName = null, bool produceBigAttachment=false)
        {
            _Subject = subject;
            _BigBody = bigBody;
            _AttachmentName = attachmentName;
        }

        public UMessageModele Sanitize(UMessageModele messageModele)
        {
            UMessageModele nRes;
            if (messageModele == null)
            {
                nRes = new UMessageModele();
            }
            else
            {
                // Serializing to XML and loading back gives an independent copy that Sanitize can
                // change.
                nRes = UMessageModele.LoadFromXML(messageModele.ToXml());
            }
            if (nRes.Subject == null || nRes.Subject == "")
            {
                nRes.Subject = _Subject;
            }
            if (nRes.BigBody == null || nRes.BigBody == "")
            {
                nRes.BigBody = _BigBody;
            }
            if (nRes.AttachmentName == null || nRes.AttachmentName == "")
            {
                nRes.AttachmentName = _AttachmentName;
            }
            return nRes;
        }

    }
}
