/*
 * Lists the kinds of application log entries, each with an explicit integer value and a French
 * display label in a Description attribute.
 */
using System;

using System.ComponentModel;
using TemplateObjet;

using RepCommon.Constantes;

namespace RenviNex.Utilitaire
{
    /// <summary>
    /// Values are set explicitly, so adding or reordering members does not renumber existing ones.
    /// A new member needs its own value and a Description for its label.
    /// </summary>
    public enum TypeLogApplicatif
    {
        /// <summary>
        /// As the zero value, Inconnue is what default(TypeLogApplicatif) yields, and what a field
        /// of this type holds before it is assigned.
        /// </summary>
        [Description("Inconnue")]
        Inconnue = 0,
        [Description("Mise à jour des ventes")]
        MajVente = 1,
        [Description("Ventes")]
        Vente = 2,
        /// <summary>
        /// The label for Login is "Action protégée"; that is the text a reader of the Description
        /// attribute shows for this member.
        /// </summary>
        [Description("Action protégée")]
        Login = 3,
        [Description("Mise à jour fichier inventaire")]
        InvBar = 4,
        [Description("Mise à jour fichier transfert")]
        InvTra = 5,
        [Description("Mise à jour fichier réception")]
        InvRec = 6,
        [Description("Mise à jour fichier retour fournisseur")]
        InvRet = 7,
        [Description("Mise à jour fichier changement de prix")]
        InvChg = 8,
        [Description("Maintenance Système")]
        SystemMaintenance = 9,
        [Description("Importation")]
        Importation = 10,
        [Description("Mise à jour des transferts")]
        MajTransfert = 11,
        [Description("Recherche des prix pour un article récepteur")]
        ArticleRGuessPrice = 12,
        [Description("Conversion de CI en commande")]
        ConvertCItoCommande = 13,
        [Description("Remises arrières")]
        RemiseArriere = 14,
        [Description("Préparations d'impressions")]
        PrepasImpressions = 15,
        [Description("Travaux de fin de saisons")]
        TravauxFinSaisons = 16,
        [Description("Importation du schéma de réplication")]
        ImportSchemaRep = 17,
        [Description("Modification massive de clients")]
        ModifMassClient = 18,
        [Description("Localisation de villes")]
        LocalisationVilles = 19,
        [Description("Transferts automatiques")]
        TransfertsAuto = 20,
        [Description("Facturation automatique")]
        FacturesAuto = 21
    }
}
