using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    // Paramètres en vigueur pour un utilisateur (profil) d'un magasin.
    public interface IParamsValues
    {
        string No_Profil { get; }
        string Username { get; }
        IOLicence.IOLicence Licence { get; }
        string XmlFilter { get; }
        LocalComportement LocalComportement { get; }
        int GetInt32(string Nom);
    }
}
