/*
 * Declares a contract for objects whose numbers, keyed by field name, can be read and replaced.
 */
using System;



using TemplateObjet.API;

using IOLicence;

using TemplateObjet;

using RepGestionSQL;
using RepCommon;
using TemplateObjet.Net;
using RepCommon.Constantes;

namespace RenviNex.Replication
{
    public interface IMasseMappableObject
    {
        String GetNo(String Champ);
        void ChangeNo(String Champ, String NewNo);
    }
}
