// Demande de mise à jour du logiciel (enregistrée dans internaldatas 'POLARIS_UPDATE' et passée à ReplicationDaemon.PlanUpdate).
using System;
using TemplateObjet;

namespace RepCommon
{
    public class ParamMajPolaris : SerializableXml<ParamMajPolaris>
    {
        public DateTime DateAsked = DateTime.Now;
        // Nom du paquet de la version voulue (polaris_<version>.zip ou .acl).
        public string VersionWanted = "";
    }
}
