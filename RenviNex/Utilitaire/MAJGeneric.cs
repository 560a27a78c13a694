/*
 * Base for update treatments: a caller first passes the replication context, culture and argument
 * string to InitTraitment, which stores them and hands the arguments to the SetParams hook, then
 * calls Execute to run the subclass's Run.
 */
using System;
using System.Text;
using RenviNex;
using LoadResources;
using IOLicence.Service;
using IOLicence;
using System.Globalization;
using RepGestionSQL;

namespace RenviNex.Utilitaire
{ 
    public abstract class MAJGeneric
    {
        protected ContexteReplicateur _ContexteReplicateur;
        /// <summary>
        /// Holds the current LoadPack culture until InitTraitment replaces it.
        /// </summary>
        protected CultureInfo _SlotCulture = LoadPack.CurrentCulture;

        protected abstract TemplateObjet.API.ULogInfo Run();

        public void InitTraitment(ContexteReplicateur ContexteReplicateur, CultureInfo SlotCulture, string Args)
        {
            this._ContexteReplicateur = ContexteReplicateur;
            this._SlotCulture = SlotCulture;
            this.SetParams(Args);
        }

        public TemplateObjet.API.ULogInfo Execute()
        {
            return this.Run();
        }

        public string LoadFilters(ContexteReplicateur ContexteReplicateur)
        {
            string datafilters = "";
            // Returns the datafilters column of the current user's profile, or an empty string
            // when no row comes back.
            ContexteReplicateur.SQLReader(String.Format("SELECT datafilters FROM profil WHERE no_profil = {0}", ContexteReplicateur.UserParams.No_Profil), (data) =>
            {
                datafilters = data.DataReader.GetString(0);
            });
            return datafilters;
        }

        protected virtual void SetParams(string Args) { }

        public virtual CSTRights[] NeedRights()
        {
            // By default only ACCESS_NEEDED is required.
            return (new[] { CSTRights.ACCESS_NEEDED });
        }

        public virtual string GetTraitmentName()
        {
            return LoadPack.Translate("Traitement de mise à jour");
        }
    }
}
