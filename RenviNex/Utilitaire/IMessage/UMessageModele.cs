/*
 * Describes a message to send, and is serializable to XML. It holds recipients, subject, big and
 * small bodies, attachment name, zip flag, encoding, priority and an advertising flag. A static
 * registry holds UMessageHandler instances keyed by their ID. Each recipient address maps to the
 * key of the first registered handler whose Match accepts it. If none matches and the address has
 * no "://", it falls back to "imsg". Recipients are stored trimmed and joined back with "; ".
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Security;
using TemplateObjet;
using System.Xml;
using System.Xml.Serialization;
using LoadResources;
using logger;
using System.Collections.Concurrent;
using System.Linq;

namespace RenviNex.Utilitaire.IMessage
{
    public class UMessageModele : SerializableXml<UMessageModele>
    {
        public static string SepareRecipientWith = ";";
        public static char SepareRecipientWithChar = ';';

        /// <summary>
        /// One static ConcurrentDictionary is shared by every instance and thread; its key is each
        /// handler's ID.
        /// </summary>
        private static readonly ConcurrentDictionary<string, UMessageHandler> _SupportedSchemes = new ConcurrentDictionary<string, UMessageHandler>();

        /// <summary>
        /// Enregistre un nouveau type d'envoi de message. Voir: getSupportedSchemes.
        /// </summary>
        /// <param name="scheme">Accesseur du nouveau moyen d'envoi.</param>
        /// <param name="force">Forcer l'enregistrement si un moyen d'envoi a déjà été enregistré sous le même nom.</param>
        /// <returns>vrai si le nouveau scheme a été enregistré, faux s'il remplace un ancien moyen.</returns>
        public static bool RegisterScheme(UMessageHandler scheme, bool force=false)
        {
            // With force, any handler under the same ID is replaced and true is returned either
            // way. Without force, TryAdd keeps an existing handler with that ID and returns false.
            if (force)
            {
                _SupportedSchemes.AddOrUpdate(scheme.ID, scheme, (o, n) => scheme);
                return true;
            }
            else
                return _SupportedSchemes.TryAdd(scheme.ID, scheme);
        }

        /// <summary>
        /// Retourne la liste des modes d'envoi de message actuellement disponibles dans le client.
        /// </summary>
        /// <returns>une instance de chaque SchemeAccessor détenant une reférence a un moyen de communication disponible.</returns>
        public static UMessageHandler[] GetSupportedSchemes()
        {
            // Returns a snapshot array, so later registrations do not change it; the order is not
            // defined.
            return _SupportedSchemes.Values.ToArray();
        }
        
        public static UMessageHandler GetSchemeHandler(string scheme)
        {
            UMessageHandler nRes = null;
            // Returns null when no handler is registered under that ID; a null scheme makes
            // TryGetValue throw.
            if(_SupportedSchemes.TryGetValue(scheme, out nRes))
            {
                return nRes;
            }
            return null;
        }


        private string _AttachmentName;
        private bool _Advertising = false;
        private Encoding _Encoding;
        private bool _ZipAttachment = false;

        [XmlElement("recipients")]
        public string[] Recipients
        {
            // The getter returns a copy, so editing the array does not change the model. The
            // setter replaces the whole list, and null gives an empty list.
            get { return this._Recipients.ToArray(); }
            set
            {
                this._Recipients = new System.Collections.Generic.List<string>();
                if (value != null)
                {
                    this._Recipients.AddRange(value);
                }
            }
        }

        [XmlElement("attachment-name")]
        public string AttachmentName
        {
            get { return _AttachmentName; }
            set
            {
                _AttachmentName = value;
            }
        }

        [XmlElement("zip")]
        public bool ZipAttachement
        {
            get { return _ZipAttachment; }
            set
            {
                _ZipAttachment = value;
            }
        }

        [XmlElement("content-encoding")]
        [DefaultValue(null)]
        public Encoding Encoding
        {
            get { return _Encoding; }
            set { _Encoding = value; }
        }

        /// <summary>
        /// The field defaults to true. With DefaultValue(true), the XML serializer omits the
        /// element when the value is true.
        /// </summary>
        [XmlElement("bigbody-html")]
        [DefaultValue(true)]
        public bool BigBodyIsHTML
        {
            get { return _BigBodyIsHTML; }
            set
            {
                _BigBodyIsHTML = value;
            }
        }

        private bool _BigBodyIsHTML = true;

        public string Subject
        {
            get { return _Subject; }
            set
            {
                _Subject = value;
            }
        }

        private System.Collections.Generic.List<string> _Recipients = new System.Collections.Generic.List<string>();
        private string _Subject = "";
        private string _BigBody = "";
        private string _SmallBody = "";
        private IMailPriorities _Priority = IMailPriorities.Medium;
        public string BigBody
        {
            get { return _BigBody; }
            set
            {
                _BigBody = value;
            }
        }
        public string SmallBody
        {
            get { return _SmallBody; }
            set
            {
                _SmallBody = value;
            }
        }


        public IMailPriorities Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }


        public bool Advertising
        {
            get { return _Advertising; }
            set { _Advertising = value; }
        }

        public UMessageModele() { }

        /// <summary>
        /// Retourne le scheme associé a une adresse.
        /// </summary>
        /// <param name="address">Adresse correspondante à un scheme enregistré.</param>
        /// <returns>le Scheme Name correpondant à l'adresse, ou imsg si aucun n'a matché.</returns>
        public static string GetScheme(string address)
        {
            // Handlers receive the trimmed, lower-case address; a null address throws here.
            // Dictionary enumeration order is unspecified, so when several handlers match, which
            // one wins is not fixed.
            address = address.Trim().ToLower();
            
            foreach (var supported in _SupportedSchemes)
            {
                if (supported.Value.Match(address))
                    return supported.Key;
            }

            if (address.Contains("://"))
            {
                //Il s'agit d'une adresse, mais aucun scheme compatible n'a été trouvé.
                throw new Exception(LoadResources.LoadPack.Translate("Adresse de type inconnue"));
            }

            return "imsg";
        }
        
        /// <summary>
        /// Retourne une liste de noms de scheme associés a une liste d'adresse
        /// </summary>
        /// <param name="addresses">Liste d'adresse.</param>
        /// <returns>une liste de noms de scheme correspondant à chaque adresse.</returns>
        public static System.Collections.Generic.HashSet<string> GetSchemes(string addresses)
        {
            System.Collections.Generic.HashSet<string> nRes = new System.Collections.Generic.HashSet<string>();
            if (addresses != null && addresses != "")
            {
                // Each part is trimmed inside GetScheme, and the set removes duplicates: "a; b"
                // with no handler matching either gives only {"imsg"}.
                foreach (string recipient in addresses.Split(SepareRecipientWithChar))
                {
                    nRes.Add(GetScheme(recipient));
                }
            }
            return nRes;
        }

        public System.Collections.Generic.HashSet<string> GetSchemes()
        {
            System.Collections.Generic.HashSet<string> nRes = new System.Collections.Generic.HashSet<string>();
            foreach (string recipient in this._Recipients)
            {
                nRes.Add(GetScheme(recipient));
            }
            return nRes;
        }

        public string GetRecipients()
        {
            StringBuilder nRes = new StringBuilder();
            foreach (string recipient in this._Recipients)
            {
                if (nRes.Length > 0)
                {
                    // ["a","b"] gives "a; b", which AddRecipients(string) splits on ';' and trims
                    // back to the same two entries.
                    nRes.Append(SepareRecipientWith + " ");

                }
                nRes.Append(recipient);
            }
            return nRes.ToString();
        }

        public void AddRecipients(string[] recipients)
        {
            if (recipients == null)
                return;
            foreach (string recipient in recipients)
            {
                AddRecipient(recipient);
            }
        }

        public void AddRecipients(string recipients)
        {
            if (recipients == null || recipients == "")
                return;
            foreach (string recipient in recipients.Split(SepareRecipientWithChar))
            {
                AddRecipient(recipient);
            }
        }

        public void AddRecipient(string recipient)
        {
            // Null and empty values are skipped before trimming, so a whitespace-only recipient is
            // still added as "". Duplicates are kept.
            if (recipient == null || recipient == "")
                return;
            recipient = recipient.Trim();
            this._Recipients.Add(recipient);
        }

    }
}
