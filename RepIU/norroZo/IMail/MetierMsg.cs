/*
 * Delivers internal messages by inserting rows into the imessage table through the replicator
 * rather than by writing directly. Callers set the sender, subject, body, recipients and
 * attachments. They then call Send to drop one copy per recipient profile, or StoreSent to file a
 * copy in the sender's sent items first. Recipient names are resolved against the profil table,
 * unknown names stop the send with an LException, and external addresses are kept only in the
 * recipients text. Two static helpers expand distribution lists into user names and pick profiles
 * for system alerts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using RenviNex;
using RenviNex.Replication;
using RenviNex.Utilitaire.IMessage;

namespace norroZo.IMail
{
    // Message de la messagerie interne : rangé par le réplicateur dans la boîte (table imessage) de chaque profil destinataire.
    public class MetierMsg
    {
        /// <summary>
        /// Profile number that GetProfilsForSystemAlert uses when no profile subscribes to the
        /// alert type.
        /// </summary>
        public const string NoProfilAdmin = "16384";

        private readonly string _Expediteur;
        private readonly string _Sujet;
        /// <summary>
        /// The MessageBody setter replaces this as a whole; the Append methods add to it.
        /// </summary>
        private StringBuilder _Corps = new StringBuilder();
        private readonly List<string> _NosProfils = new List<string>();
        private readonly List<string> _Destinataires = new List<string>();
        private readonly List<MetierMsgAttachement> _PiecesJointes = new List<MetierMsgAttachement>();

        public string TargetDirectory;
        public IMailPriorities Priority = IMailPriorities.Medium;

        public MetierMsg(string sender, string subject)
        {
            _Expediteur = sender ?? "";
            _Sujet = subject ?? "";
        }

        public string MessageBody
        {
            get { return _Corps.ToString(); }
            set { _Corps = new StringBuilder(value ?? ""); }
        }

        public void AddDestinataireNos(params string[] nosProfils)
        {
            // Numbers are trimmed and kept once; blank entries are ignored.
            foreach (string no in nosProfils)
                if (!string.IsNullOrWhiteSpace(no) && !_NosProfils.Contains(no.Trim()))
                    _NosProfils.Add(no.Trim());
        }

        // Destinataires séparés par ';' : n° ou nom d'utilisateur d'un profil, ou adresse externe (gardée pour mémoire).
        public void AddDestinataires(string destinataires)
        {
            // Duplicates are dropped by exact, case-sensitive text.
            foreach (string d in (destinataires ?? "").Split(';').Select(s => s.Trim()))
                if (d != "" && !_Destinataires.Contains(d))
                    _Destinataires.Add(d);
        }

        /// <summary>
        /// Text goes into the HTML as given, without escaping.
        /// </summary>
        public void AppendSalutation(string texte) { _Corps.Append("<p class=\"salutations\">").Append(texte).AppendLine("</p>"); }
        public void AppendLine(string texte) { _Corps.Append("<p>").Append(texte).AppendLine("</p>"); }
        public void Append(string texte) { _Corps.Append(texte); }
        public void AppendSignature(string texte) { _Corps.Append("<div class=\"sign\"><p class=\"name\">").Append(texte).AppendLine("</p></div>"); }

        public void AddAttachment(MetierMsgAttachement attachment)
        {
            _PiecesJointes.Add(attachment);
        }

        private static string Sql(string s)
        {
            // Quotes a value for SQL by doubling single quotes; example: l'heure becomes
            // 'l''heure', and null becomes NULL.
            return s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
        }

        private static bool EstAdresse(string d)
        {
            // Anything containing "://" or "@" counts as an external address and is never looked
            // up in profil.
            return d.Contains("://") || d.Contains("@");
        }

        // Dépose le message dans la boîte de réception de chaque profil destinataire.
        public void Send(ContexteMetier ctx)
        {
            // Names are lowercased to match lower(utilisateur); profile numbers typed as text
            // match no_profil::text in the same query.
            List<string> noms = _Destinataires.Where(d => !EstAdresse(d)).Select(d => d.ToLower()).ToList();
            HashSet<string> nos = new HashSet<string>(_NosProfils);
            HashSet<string> trouves = new HashSet<string>();
            if (noms.Count > 0)
                ctx.SQLReader(string.Format("SELECT no_profil::text, lower(utilisateur) FROM profil WHERE no_profil::text IN ({0}) OR lower(utilisateur) IN ({0})",
                    string.Join(", ", noms.Select(Sql))), r =>
                {
                    // Both the number and the user name of each matching profile are marked as
                    // found, so a recipient given either way is recognised.
                    nos.Add(r.DataReader.GetString(0));
                    trouves.Add(r.DataReader.GetString(0));
                    if (!r.DataReader.IsDBNull(1))
                        trouves.Add(r.DataReader.GetString(1));
                });
            // Numbers given through AddDestinataireNos are not checked here; one that matches no
            // profile just yields no row below.
            List<string> inconnus = noms.Where(n => !trouves.Contains(n)).ToList();
            if (inconnus.Count > 0)
                throw new LException("Destinataire(s) inconnu(s) de la messagerie interne : {0}", string.Join(", ", inconnus));
            // Reached when the only recipients are external addresses, or when there are none at
            // all.
            if (nos.Count == 0)
                throw new LException("Aucun destinataire n'a été précisé");
            // envoye is false for received copies, and each copy goes into TargetDirectory.
            _Depose(ctx, string.Format("SELECT no_profil, false FROM profil WHERE no_profil::text IN ({0})", string.Join(", ", nos.Select(Sql))), TargetDirectory);
        }

        // Range une copie dans les éléments envoyés de l'expéditeur, puis la distribue aussi si envoyer.
        public void StoreSent(ContexteMetier ctx, bool envoyer)
        {
            // The sender's profile is found by exact user name, with the current user's profile
            // number as the fallback; this copy has envoye true and no folder.
            _Depose(ctx, string.Format("SELECT COALESCE((SELECT no_profil FROM profil WHERE utilisateur = {0} LIMIT 1), {1}::bigint), true",
                Sql(_Expediteur), Sql(ctx.UserParams?.No_Profil)), null);
            // The sent copy is already queued when Send runs, so it stays queued even if Send
            // throws.
            if (envoyer)
                Send(ctx);
        }

        private void _Depose(ContexteMetier ctx, string profils, string dossier)
        {
            // Inserts one imessage row per profile returned by the profiles query, all with the
            // same text; the recipients column lists names and numbers joined by "; ".
            string insert = string.Format("INSERT INTO imessage (no_profil, envoye, dossier, expediteur, destinataires, sujet, corps, priorite) " +
                "SELECT p.*, {0}, {1}, {2}, {3}, {4}, {5} FROM ({6}) AS p",
                Sql(dossier), Sql(_Expediteur), Sql(string.Join("; ", _Destinataires.Concat(_NosProfils))), Sql(_Sujet), Sql(MessageBody), (int)Priority, profils);
            StringBuilder sql = new StringBuilder();
            if (_PiecesJointes.Count == 0)
                sql.Append(insert);
            else
            {
                // With attachments the insert becomes a single statement that stores each
                // attachment once and links it to every new message; example: 3 profiles and 2
                // attachments give 3 messages, 2 piece_jointe rows and 6 links.
                sql.Append("WITH m AS (").Append(insert).Append(" RETURNING no_imessage), pj AS (INSERT INTO piece_jointe (nom, taille, data) VALUES ");
                sql.Append(string.Join(", ", _PiecesJointes.Select(pj =>
                {
                    byte[] data = _Lit(pj);
                    // Bytes are sent as hex text with BitConverter's dashes removed, and
                    // decode(..., 'hex') turns them back into bytes.
                    return string.Format("({0}, {1}, decode('{2}', 'hex'))", Sql(pj.Name), data.Length, BitConverter.ToString(data).Replace("-", ""));
                })));
                sql.Append(" RETURNING no_piece_jointe, nom) INSERT INTO piece_jointe_imessage (no_imessage, no_piece_jointe, nom) SELECT m.no_imessage, pj.no_piece_jointe, pj.nom FROM m, pj");
            }
            ctx.SendToReplicateur(new InstSQL(sql.ToString()));
        }

        private static byte[] _Lit(MetierMsgAttachement pj)
        {
            if (pj.AttachmentDataSource != null)
            {
                MemoryStream ms = new MemoryStream();
                // The stream is rewound and read whole, so it must support seeking; without a
                // stream, the file at the given path is read.
                pj.AttachmentDataSource.Seek(0, SeekOrigin.Begin);
                pj.AttachmentDataSource.CopyTo(ms);
                return ms.ToArray();
            }
            return File.ReadAllBytes(pj.AttachmentDataSourceFilename);
        }

        // Développe les groupes de profils (groupe_profils.nom) en noms d'utilisateur ; sans doublon ni entrée de exclus.
        public static string ParseListeDiffusion(ContexteMetier ctx, string liste, List<string> exclus)
        {
            // Empty entries are dropped, and the remaining entries keep their order.
            List<string> entrees = (liste ?? "").Split(';').Select(s => s.Trim()).Where(s => s != "").ToList();
            Dictionary<string, List<string>> groupes = new Dictionary<string, List<string>>();
            // Only non-address entries are looked up as group names, and only in groups with
            // quarantaine = 0.
            List<string> noms = entrees.Where(e => !EstAdresse(e)).Select(e => e.ToLower()).Distinct().ToList();
            if (noms.Count > 0)
                ctx.SQLReader(string.Format("SELECT lower(gp.nom), p.utilisateur FROM groupe_profils gp " +
                    "JOIN groupe_profils_composition gpc ON (gpc.no_groupe_profils = gp.no_groupe_profils) JOIN profil p ON (p.no_profil = gpc.no_profil) " +
                    "WHERE gp.quarantaine = 0 AND lower(gp.nom) IN ({0}) ORDER BY 1, 2", string.Join(", ", noms.Select(Sql))), r =>
                {
                    string g = r.DataReader.GetString(0);
                    if (!groupes.ContainsKey(g))
                        groupes[g] = new List<string>();
                    groupes[g].Add(r.DataReader.GetString(1));
                });
            List<string> res = new List<string>();
            // Each entry is replaced by its group's user names, or kept as it is; example: with
            // group ventes holding u1 and u2, "Ventes;U2" gives "u1;u2", because U2 already
            // appears when case is ignored.
            foreach (string e in entrees)
                foreach (string d in groupes.ContainsKey(e.ToLower()) ? groupes[e.ToLower()] : new List<string> { e })
                    if (!res.Contains(d, StringComparer.OrdinalIgnoreCase) && (exclus == null || !exclus.Contains(d, StringComparer.OrdinalIgnoreCase)))
                        res.Add(d);
            return string.Join(";", res);
        }

        // Profils abonnés aux alertes du type (table imessage_alerte), ajoutés à profils ; l'administrateur si personne.
        public static string[] GetProfilsForSystemAlert(ContexteMetier ctx, TypeInfoSyst type, List<string> profils)
        {
            ctx.SQLReader(string.Format("SELECT no_profil::text FROM imessage_alerte WHERE type_info = {0} ORDER BY no_profil", (int)type), r =>
            {
                // The caller's list is changed in place, and subscribers already in it are not
                // added twice.
                if (!profils.Contains(r.DataReader.GetString(0)))
                    profils.Add(r.DataReader.GetString(0));
            });
            // The fallback is added only when the list is still empty after the subscribers have
            // been added.
            if (profils.Count == 0)
                profils.Add(NoProfilAdmin);
            return profils.ToArray();
        }
    }
}
