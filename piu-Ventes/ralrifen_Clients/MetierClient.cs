/*
 * Finds or creates the client (membre row) behind an imported sale. Chercher first looks up an
 * external key under a prefix in cachemembre, then falls back to the mail. Creer builds a single
 * batch of inserts for the account, the head member, an optional card with its code, and the keys.
 * It sends the batch to the replicator and keeps the member number that comes back. Both nested
 * importers search first and create only when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralrifen_GestionStock;
using RenviNex;
using RenviNex.Replication;

namespace ralrifen_Clients
{
    // Client (table membre) : recherche par clé extérieure ou mail, création avec son compte, sa carte et ses clés.
    public class MetierClient
    {
        readonly long _NoMembre;

        MetierClient(long NoMembre)
        {
            _NoMembre = NoMembre;
        }

        public long GetMembreNoMembre()
        {
            return _NoMembre;
        }

        /// <summary>
        /// Null becomes an empty string, and single quotes are doubled for SQL literals.
        /// </summary>
        static string Esc(string s) => (s ?? "").Replace("'", "''");

        static MetierClient Chercher(ContexteMetier ctx, string Prefix, IEnumerable<string> Cles, string Mail)
        {
            object no = null;
            // The key lookup runs only if at least one key is non-blank. It returns the first
            // non-quarantined member holding any of the keys under Prefix.
            if (Cles != null && Cles.Any(c => !string.IsNullOrWhiteSpace(c)))
                no = ctx.SQLReader($"SELECT cm.no_membre FROM cachemembre AS cm JOIN membre AS m USING(no_membre) WHERE m.quarantaine = 0 AND cm.prefix = '{Esc(Prefix)}' AND cm.cle IN({RepCommon.StringSQL.GenerationINCote(Cles.ToList())}) LIMIT 1");
            // The mail is trimmed and compared case-insensitively; if several members share it,
            // the lowest member number wins.
            if (no == null && !string.IsNullOrWhiteSpace(Mail))
                no = ctx.SQLReader($"SELECT no_membre FROM membre WHERE quarantaine = 0 AND lower(mail) = lower('{Esc(Mail.Trim())}') ORDER BY no_membre LIMIT 1");
            // Returns null when neither lookup found a member.
            return no == null ? null : new MetierClient(Convert.ToInt64(no));
        }

        // Crée en une opération le compte (familleclient), le membre chef, sa carte et ses clés extérieures.
        static MetierClient Creer(ContexteMetier ctx, string Nom, string Prenom, string Mail, string Telephone, long? NoMagasin, long? NoTypeCarte, bool CreerCarte, string Prefix, IEnumerable<string> Cles)
        {
            // Each MagicNumber links rows within the same batch: the member's no_familleclient
            // uses fam, so it refers to the account inserted just before it, and the card and key
            // rows use mem the same way.
            MagicNumber fam = MagicNumber.CreateMagic(), mem = MagicNumber.CreateMagic();
            Instructions ins = new Instructions();
            ins.Add(new InstructionInsert("familleclient", new Field[] { new MagicField("no_familleclient", "", fam), new Field("flag", 0) }));
            ins.Add(new InstructionInsert("membre", new Field[] { new MagicField("no_membre", "", mem), new MagicField("no_familleclient", "", fam), new Field("nom", Nom ?? ""),
                new Field("prenom", Prenom ?? ""), new Field("mail", Mail ?? ""), new Field("telephone", Telephone ?? ""), new Field("chef", true) }));
            if (CreerCarte)
            {
                // la carte a son code (type Carte), calculé comme les codes du réplicateur (AutoCodeBarres, EAN-13 : préfixe, NUR, compteur, clé)
                MagicNumber car = MagicNumber.CreateMagic(), cod = MagicNumber.CreateMagic();
                ins.Add(new InstructionInsert("carte", new Field[] { new MagicField("no_carte", "", car), new MagicField("no_membre", "", mem),
                    new Field("no_typecarte", NoTypeCarte), new Field("no_magasin", NoMagasin), new Field("date_emit", DateTime.Today) }));
                // The code field is written empty; AutoCodeBarres fills it from the given pattern.
                ins.Add(new InstructionInsert("code", new Field[] { new MagicField("no_code", "", cod), new Field("code", ""), new Field("type", (int)RepCommon.TTypeDeCode.Carte) },
                    new AutoCodeBarres("21<id>______<key>", RepCommon.TTypeDeCode.Carte)));
                ins.Add(new InstructionInsert("codecarte", new Field[] { new MagicField("no_codecarte", "", MagicNumber.CreateMagic()), new MagicField("no_code", "", cod), new MagicField("no_carte", "", car) }));
            }
            // Blank keys are skipped and repeated keys are written once, each linked to the new
            // member under Prefix.
            foreach (string cle in (Cles ?? new string[0]).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct())
                ins.Add(new InstructionInsert("cachemembre", new Field[] { new MagicField("no_cachemembre", "", MagicNumber.CreateMagic()), new MagicField("no_membre", "", mem),
                    new Field("prefix", Prefix ?? ""), new Field("cle", cle.Trim()) }));
            // All inserts go out in one send. The new member's number is read from the returned
            // entry for table membre, and First throws if there is no such entry.
            NoReturns r = ctx.SendToReplicateur(ins);
            return new MetierClient(r.ListReturn.First(x => x.NomTable == "membre").No_Interne);
        }

        // Client d'un ticket MetaCentral.
        public class Client
        {
            public string Nom;
            public string Prenom;
            public string Mail;
            public string Telephone;
            public List<string> Cles = new List<string>();

            public static MetierClient Importation(ContexteMetier ctx, MetaCentral.MetaComportement MetaComportement, Client Client, long? NoMagasin, bool CreerCarte)
            {
                // Import matches on keys only, not on mail; when a client is found it is returned
                // unchanged and CreerCarte is ignored.
                return Chercher(ctx, MetaComportement.PrefixClient, Client.Cles, null)
                    ?? Creer(ctx, Client.Nom, Client.Prenom, Client.Mail, Client.Telephone, NoMagasin, MetaComportement.NoTypeCarte, CreerCarte, MetaComportement.PrefixClient, Client.Cles);
            }
        }

        // Client donné avec une vente WebConnect.
        public class WebConnectClientMinimal
        {
            // Référence du client chez l'application (clé extérieure).
            public string RefExt;
            public string Nom;
            public string Prenom;
            public string Mail;
            public string Telephone;

            // Le client de cette référence ou de ce mail, créé avec une carte s'il est inconnu ; null sans référence, mail ni nom.
            public MetierClient GetOrCreateMetierClient(ContexteMetier ctx, WebConnectConfig cfg)
            {
                // Both the reference and the mail are tried, the reference first.
                MetierClient mc = Chercher(ctx, cfg.Prefix, new[] { RefExt }, Mail);
                // Returns null when reference, mail and name are all blank and no client was
                // found, so no empty client is created.
                if (mc != null || (string.IsNullOrWhiteSpace(RefExt) && string.IsNullOrWhiteSpace(Mail) && string.IsNullOrWhiteSpace(Nom)))
                    return mc;
                // A card is always created here, whereas in Importation the CreerCarte argument
                // decides.
                return Creer(ctx, Nom, Prenom, Mail, Telephone, cfg.NoMagasin, cfg.NoTypeCarte, true, cfg.Prefix, new[] { RefExt });
            }
        }
    }
}
