using System;

namespace RepMetier
{
    // Configuration propre à une application, stockée en JSON typé avec l'accès applicatif.
    public interface IAppConfig
    {
        string Nom { get; set; }
    }

    // Liste des codes d'erreur que rend ListCheckData, pour la documentation.
    [AttributeUsage(AttributeTargets.Method)]
    public class ErreurAttribut : Attribute
    {
        public readonly string Erreurs;

        /// <summary>
        /// Free text, kept as given. AttributeUsage limits this attribute to methods.
        /// </summary>
        public ErreurAttribut(string Erreurs)
        {
            this.Erreurs = Erreurs;
        }
    }
}
