/*
 * Loads store and profile parameters as name-value text, lets callers read them typed or change
 * them, and writes changes back through the replicator. LoadFromRepMagasinProfil reads the levels
 * in order into one dictionary, and GetString and GetInt32 read from it. SetValue records a
 * change, and Sauvegarde turns the recorded changes into upserts for a single level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using RenviNex;
using RenviNex.Replication;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;

namespace norroZo.Parametre
{
    // Paramètres en vigueur pour un magasin (et un profil) : params_base, puis params_magasin, params_profil,
    // params_magasin_profil, chaque niveau remplaçant les valeurs du précédent (colonnes nom, valeur).
    public class MetierParametre : IParamsValues
    {
        /// <summary>
        /// Each later level overwrites the same name; example: "0" in params_base and "1" in
        /// params_magasin leave "1".
        /// </summary>
        private readonly Dictionary<string, string> _Valeurs = new Dictionary<string, string>();
        private readonly HashSet<string> _Modifies = new HashSet<string>();
        private LocalComportement _LocalComportement;
        public string No_Magasin { get; private set; }
        public string No_Profil { get; private set; }
        public string Username { get; private set; } = "";
        public IOLicence.IOLicence Licence { get; private set; }
        public bool Drafting;           // mode brouillon (isolé ou école) : rien de définitif

        public static MetierParametre LoadFromRepMagasin(ContexteMetier ctx, IOLicence.IOLicence Licence, ParamsSet ParamsSet, string NoMagasin)
        {
            return LoadFromRepMagasinProfil(ctx, Licence, ParamsSet, NoMagasin, null);
        }

        public static MetierParametre LoadFromRepMagasinProfil(ContexteMetier ctx, IOLicence.IOLicence Licence, ParamsSet ParamsSet, string NoMagasin, string NoProfil)
        {
            MetierParametre p = new MetierParametre { No_Magasin = NoMagasin, No_Profil = NoProfil, Licence = Licence };
            // A null number becomes '' before it is escaped and quoted.
            string mag = "'" + FormatString.SqlEscape(NoMagasin ?? "") + "'", pro = "'" + FormatString.SqlEscape(NoProfil ?? "") + "'";
            p._Lire(ctx, "SELECT nom, valeur FROM params_base");
            p._Lire(ctx, "SELECT nom, valeur FROM params_magasin WHERE no_magasin::text = " + mag);
            // Without a profile, only the base and store levels are read and Username stays "".
            if (!string.IsNullOrEmpty(NoProfil))
            {
                p._Lire(ctx, "SELECT nom, valeur FROM params_profil WHERE no_profil::text = " + pro);
                p._Lire(ctx, "SELECT nom, valeur FROM params_magasin_profil WHERE no_magasin::text = " + mag + " AND no_profil::text = " + pro);
                // Username comes from the nom column of the profil row.
                ctx.SQLReader("SELECT nom FROM profil WHERE no_profil::text = " + pro, r => p.Username = r.DataReader.GetString(0));
            }
            return p;
        }

        private void _Lire(ContexteMetier ctx, string Sql)
        {
            // A NULL value is stored as "".
            ctx.SQLReader(Sql, r => _Valeurs[r.DataReader.GetString(0)] = r.DataReader.IsDBNull(1) ? "" : r.DataReader.GetString(1));
        }

        public string GetString(string Nom)
        {
            string v;
            return _Valeurs.TryGetValue(Nom, out v) ? v : "";
        }

        public int GetInt32(string Nom)
        {
            int v;
            // A missing or non-integer value gives 0.
            return int.TryParse(GetString(Nom), out v) ? v : 0;
        }

        public string XmlFilter => GetString("XmlFilter");

        // Change une valeur (un booléen vaut 1 ou 0) ; Sauvegarde l'écrit.
        public void SetValue(string Nom, object Valeur)
        {
            // Numbers use the invariant culture; example: 1.5 becomes "1.5" whatever the user's
            // settings.
            _Valeurs[Nom] = Valeur is bool ? ((bool)Valeur ? "1" : "0") : Convert.ToString(Valeur, CultureInfo.InvariantCulture);
            _Modifies.Add(Nom);
        }

        // Écrit les valeurs changées par le service de réplication : au profil (params_profil), sinon au magasin (params_magasin).
        public void Sauvegarde(ContexteMetier ctx, bool Profil)
        {
            string table = Profil ? "params_profil" : "params_magasin", cle = Profil ? "no_profil" : "no_magasin";
            Instructions l = new Instructions();
            // Sends one upsert per changed name, keyed on the level's number and the name, with
            // the value held at the time of the call.
            foreach (string nom in _Modifies)
                l.Add(new InstSQL(string.Format("INSERT INTO {0} ({1}, nom, valeur) VALUES ('{2}', '{3}', '{4}') ON CONFLICT ({1}, nom) DO UPDATE SET valeur = EXCLUDED.valeur",
                    table, cle, FormatString.SqlEscape(Profil ? No_Profil : No_Magasin), FormatString.SqlEscape(nom), FormatString.SqlEscape(_Valeurs[nom]))));
            if (l.Count > 0)
                ctx.SendToReplicateur(l);
            // Changes are forgotten once queued, whether or not the replicator applies them.
            _Modifies.Clear();
        }

        // Paramètre "LocalComportement" en XML ; les valeurs par défaut s'il est absent.
        public LocalComportement LocalComportement
        {
            get
            {
                // Read once and cached, so a later SetValue on LocalComportement does not change
                // the returned object.
                if (_LocalComportement == null)
                {
                    string xml = GetString("LocalComportement");
                    _LocalComportement = xml == "" ? new LocalComportement()
                        : (LocalComportement)new XmlSerializer(typeof(LocalComportement)).Deserialize(new StringReader(xml));
                }
                return _LocalComportement;
            }
        }
    }
}
