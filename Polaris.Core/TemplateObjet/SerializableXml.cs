using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TemplateObjet
{
    // Sérialisation XML (XmlSerializer) sur une seule ligne : les retours à la ligne des valeurs sont écrits en entités.
    // Une classe dérivée de T sérialisée par ToXml est retenue pour que LoadFromXML la relise (attribut xsi:type).
    [Serializable]
    public class SerializableXml<T>
    {
        private static readonly ConcurrentDictionary<Type, bool> _Derivees = new ConcurrentDictionary<Type, bool>();
        private static XmlSerializer _Serializer;
        private static int _NbDerivees = -1;

        private static XmlSerializer Serializer()
        {
            lock (_Derivees)
            {
                if (_Serializer == null || _NbDerivees != _Derivees.Count)
                {
                    _NbDerivees = _Derivees.Count;
                    _Serializer = _NbDerivees == 0 ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), _Derivees.Keys.ToArray());
                }
                return _Serializer;
            }
        }

        public static string ToXml(T objet)
        {
            if (objet != null && objet.GetType() != typeof(T))
                _Derivees.TryAdd(objet.GetType(), true);
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = false,
                NewLineHandling = NewLineHandling.Entitize,
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8
            };
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter w = XmlWriter.Create(sw, settings))
                    Serializer().Serialize(w, objet);
                return sw.ToString().Replace("\r", "&#xD;").Replace("\n", "&#xA;");
            }
        }

        public string ToXml()
        {
            return ToXml((T)(object)this);
        }

        // Lève l'erreur de désérialisation.
        public static T LoadFromXMLWithError(string xml)
        {
            using (StringReader sr = new StringReader(xml))
                return (T)Serializer().Deserialize(sr);
        }

        // Rend null (default) si le texte n'est pas un XML de T.
        public static T LoadFromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            try
            {
                return LoadFromXMLWithError(xml);
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
            catch (XmlException)
            {
                return default(T);
            }
        }
    }
}
