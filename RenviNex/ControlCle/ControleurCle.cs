using System;
using RenviNex.Replication;

namespace RenviNex.ControlCle
{
	/// <summary>
	/// Description résumée de ControleurCle.
	/// </summary>
	public abstract class ControleurCle
	{
		/// <summary>
		/// Returns true when the row's field values satisfy the constraint this controller stands
		/// for, false when they break it.
		/// </summary>
		public abstract bool Verifie();
		private Fields _Fields;

		/// <summary>
		/// Constructeur des controleurs de contraintes.
		/// </summary>
		/// <param name="Fields">Les champs utilisés pour controler la cohérence de la contrainte.</param><remarks>C'est sur la base de ces champs que les controleurs testent la validité des données.</remarks>
		public ControleurCle(Replication.Fields Fields)
		{
			this._Fields=Fields;
		}

		/// <summary>
		/// Maps a null field value to the "%nil%" marker, so subclasses test for absence by string
		/// comparison. A field whose real value is "%nil%" is treated the same as a null one.
		/// </summary>
		protected string RetourneValeur(string  NomChamp)
		{
			string Valeur=_Fields.ValeurChampNull(NomChamp);
			if (Valeur==null) Valeur="%nil%";
			return Valeur;
		}

		/// <summary>
		/// Permet de créer un nouveau controleur de contraintes.
		/// </summary>
		/// <param name="Contrainte">Le nom du controleur de contrainte.</param>
		/// <param name="Fields">Les champs utilisés pour controler la cohérence de la contrainte.</param>
		/// <remarks>Les controleurs disponibles sont K_Ean_Type, K_Magasin_Lien, K_Magasin_Lien_Rfs, K_Societe_Lien, K_Societe_Lien_Rfs.</remarks>
		public static ControleurCle New(string Contrainte, Replication.Fields Fields)
		{
			// Contrainte must be a name Type.GetType can resolve. An unresolved name gives null
			// and CreateInstance throws ArgumentNullException. A resolved type that does not
			// derive from ControleurCle gives null through the "as" cast. The type needs a public
			// constructor taking a single Fields argument.
			return Activator.CreateInstance(Type.GetType(Contrainte),new object[]{Fields})as ControleurCle;
		}
	}



	/// <summary>
	/// Controleurs de la contrainte K_Ean_Type sur la table ean.
	/// </summary>
	public class K_Ean_Type : ControleurCle
	{
		public K_Ean_Type(Replication.Fields Fields):base (Fields)
		{
		}
		public override bool Verifie()
		{
			// Only the exact value "10" fails. A null type becomes "%nil%" and passes.
			if (this.RetourneValeur("type")=="10")
				return false;
            
			return true;

		}
	}

	/// <summary>
	/// Controleurs de la contrainte K_Magasin_Lien_Rfs sur les tables magasin&amp;lien et stock&amp;lien.
	/// </summary>
    public class K_Societe_Lien_Rfs : K_Magasin_Lien_Rfs
    {
        public K_Societe_Lien_Rfs(Replication.Fields Fields) : base(Fields)
		{
		}

	}
    public class K_Magasin_Lien : ControleurCle
    {
        public K_Magasin_Lien(Replication.Fields Fields)
            : base(Fields)
        {
        }
        /// <summary>
        /// Passes only when no_magasin, no_familleclient, no_membre, no_reglement and
        /// no_groupe_taxe are all null and lien is not "6". A null lien passes.
        /// </summary>
        public override bool Verifie()
        {
            string No_Magasin;
            string No_FamilleClient;
            string No_Membre;
            string No_Reglement;
            string No_GroupeTaxe;
            string Lien;

            No_Magasin = this.RetourneValeur("no_magasin");
            No_FamilleClient = this.RetourneValeur("no_familleclient");
            No_Membre = this.RetourneValeur("no_membre");
            No_Reglement = this.RetourneValeur("no_reglement");
            No_GroupeTaxe = this.RetourneValeur("no_groupe_taxe");
            Lien = this.RetourneValeur("lien");

            if (No_Magasin != "%nil%")
            {
                return false;
            }

            if (No_FamilleClient != "%nil%")
            {
                return false;
            }

            if (No_Membre != "%nil%")
            {
                return false;
            }

            if (No_Reglement != "%nil%")
            {
                return false;
            }
            if (No_GroupeTaxe != "%nil%")
            {
                return false;
            }
            if (Lien == "6")
            {
                return false;
            }

            return true;
        }
    }

    public class K_Magasin_Lien_Rfs : ControleurCle
    {
        public K_Magasin_Lien_Rfs(Replication.Fields Fields) : base(Fields) { }

        /// <summary>
        /// Fails as soon as no_sous_famille holds any value, including an empty string.
        /// K_Societe_Lien_Rfs inherits this rule unchanged.
        /// </summary>
        public override bool Verifie()
        {
            string No_sous_famille;

            No_sous_famille = this.RetourneValeur("no_sous_famille");
            if (No_sous_famille != "%nil%")
                return false;

            return true;
        }
    }
    public class K_Societe_Lien : K_Magasin_Lien
    {
        public K_Societe_Lien(Replication.Fields Fields)
            : base(Fields) { }
        /// <summary>
        /// Fully replaces the inherited check. The rule is the same except that no_societe is
        /// tested instead of no_magasin.
        /// </summary>
        public override bool Verifie()
        {
            string No_Societe;
            string No_FamilleClient;
            string No_Membre;
            string No_Reglement;
            string No_GroupeTaxe;
            string Lien;

            No_Societe = this.RetourneValeur("no_societe");
            No_FamilleClient = this.RetourneValeur("no_familleclient");
            No_Membre = this.RetourneValeur("no_membre");
            No_Reglement = this.RetourneValeur("no_reglement");
            No_GroupeTaxe = this.RetourneValeur("no_groupe_taxe");
            Lien = this.RetourneValeur("lien");

            if (No_Societe != "%nil%")
            {
                return false;
            }

            if (No_FamilleClient != "%nil%")
            {
                return false;
            }

            if (No_Membre != "%nil%")
            {
                return false;
            }

            if (No_Reglement != "%nil%")
            {
                return false;
            }
            if (No_GroupeTaxe != "%nil%")
            {
                return false;
            }
            if (Lien == "6")
            {
                return false;
            }

            return true;
        }
    }
}
