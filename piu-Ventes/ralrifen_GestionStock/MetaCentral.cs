namespace ralrifen_GestionStock
{
    // Import des tickets de caisse MetaCentral : réglages de l'import.
    public static class MetaCentral
    {
        public class MetaComportement
        {
            /// <summary>
            /// Display name of this import.
            /// </summary>
            public string Nom = "MetaCentral";
            // Vendeur (la caisse MetaCentral) à qui sont attribués les tickets importés.
            public long? NoCaisse;
            // Préfixe des clés clients (cachemembre.prefix).
            public string PrefixClient = "META";
            // Crée le client inconnu d'un ticket.
            public bool GestionClient;
            // Sous-famille des lignes sans code article connu.
            public long? NoClassification;
            // Type des cartes créées pour les clients importés.
            public long? NoTypeCarte;
        }

        // Une donnée du ticket est renseignée.
        public static bool TagExiste(string Tag)
        {
            // Whitespace alone counts as absent.
            return !string.IsNullOrWhiteSpace(Tag);
        }
    }

    // Configuration d'une application WebConnect (vente par l'API REST).
    public class WebConnectConfig : RepMetier.IAppConfig
    {
        public string Nom { get; set; } = "WebConnect";
        // Préfixe des références extérieures (ligvte.tag = Prefix-RefExt) et des clés clients.
        public string Prefix = "WC";
        /// <summary>
        /// Store given to the cards of clients created from a sale.
        /// </summary>
        public long NoMagasin;
        // Magasins autorisés ; null = tous.
        public System.Collections.Generic.List<long> NoMagasins;
        public int? CodeCaisse;
        public int? CodeCaissier;
        // Type des cartes créées pour les nouveaux clients.
        public long? NoTypeCarte;
    }

    // Retour d'un article d'occasion (Freepry) vendu en sous-famille.
    public class RetourFreepry
    {
        public string Code;
        public long? No_Classification;
        public decimal? PvTTC;
        public string Libelle;
        // Montant rendu au client pour l'article (prix d'achat de la ligne).
        public decimal? MontantCh;
    }
}
