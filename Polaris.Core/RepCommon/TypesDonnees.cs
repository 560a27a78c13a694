// Valeurs codées des colonnes de la base employées par les parties.
using System;
using System.ComponentModel;

namespace RepCommon
{
    // Colonne quarantaine : 0 = donnée active, 1 = donnée en quarantaine (supprimée par le balayage).
    public enum TypeQuarantaine
    {
        no = 0,
        NoInQuarantine = 0,
        Interdit = 0,
        cRienDAttribut = 0,
        QUARANTAINE = 1,
        InQuarantine = 1,
        Obligatoire = 1,
        GestionUnitaire = 1,
    }

    // ligvte.typevente
    public enum TypeDebit
    {
        Vente = 0,
        FraisDeCaisse = 1,
        RetourTiers = 2,
    }

    // duplicata.type_impression
    public enum TypeDocumment
    {
        [Description("Ticket")] Ticket = 0,
        [Description("Facture")] Facture = 1,
    }

    // libelleproduit.unite
    public enum SystemeMetrique
    {
        AUCUN = 0,
        Gramme = 1,
        Kilogramme = 2,
        Millilitre = 3,
        Centilitre = 4,
        Litre = 5,
        Centimetre = 6,
        Metre = 7,
    }

    // code.type
    public enum TTypeDeCode
    {
        Interne = 0,
        INTERNE_UG = 0,
        Gencod = 1,
        INTERNE_FCOLOG = 2,
        Carte = 3,
        Bon = 4,
        Vendeur = 5,
    }

    // si_entcdecli.etat
    public enum TRAITEMENT_CDES
    {
        VALIDEE = 1,
        VALIDEE_MANQUE = 2,
    }

    // rep_sync.state
    public enum RepSyncStates
    {
        Wait = 0,
    }

    // Type d'un mouvement de stock (flag_type), comparé par sa valeur.
    public enum TypeMvt
    {
    }

    // entplan.niveaudetail : les niveaux auxquels un plan d'achat est détaillé.
    [Flags]
    public enum ElementDeSaisie
    {
        Aucun = 0,
        Magasin = 0x1,
        Rayon = 0x2,
        Famille = 0x4,
        SousFamille = 0x8,
        Marque = 0x10,
        Categorie1 = 0x20,
        Categorie2 = 0x40,
        Categorie3 = 0x80,
        Categorie4 = 0x100,
        Niveau1 = 0x200,
        Niveau2 = 0x400,
        Niveau3 = 0x800,
        Niveau4 = 0x1000,
        Taille = 0x2000,
    }
}
