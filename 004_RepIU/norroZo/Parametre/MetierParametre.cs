using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using RenviNex;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;

namespace norroZo.Parametre
{
    // Paramètres en vigueur pour un magasin (et un profil) : params_base, puis params_magasin, params_profil,
    // params_magasin_profil, chaque niveau remplaçant les valeurs du précédent (colonnes nom, valeur).
    public class MetierParametre : IParamsValues
    {
        private readonly Dictionary<string, string> _Valeurs = new Dictionary<string, string>();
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
            string mag = "'" + FormatString.SqlEscape(NoMagasin ?? "") + "'", pro = "'" + FormatString.SqlEscape(NoProfil ?? "") + "'";
            p._Lire(ctx, "SELECT nom, valeur FROM params_base");
            p._Lire(ctx, "SELECT nom, valeur FROM params_magasin WHERE no_magasin::text = " + mag);
            if (!string.IsNullOrEmpty(NoProfil))
            {
                p._Lire(ctx, "SELECT nom, valeur FROM params_profil WHERE no_profil::text = " + pro);
                p._Lire(ctx, "SELECT nom, valeur FROM params_magasin_profil WHERE no_magasin::text = " + mag + " AND no_profil::text = " + pro);
                ctx.SQLReader("SELECT nom FROM profil WHERE no_profil::text = " + pro, r => p.Username = r.DataReader.GetString(0));
            }
            return p;
        }

        private void _Lire(ContexteMetier ctx, string Sql)
        {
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
            return int.TryParse(GetString(Nom), out v) ? v : 0;
        }

        public string XmlFilter => GetString("XmlFilter");

        // Paramètre "LocalComportement" en XML ; les valeurs par défaut s'il est absent.
        public LocalComportement LocalComportement
        {
            get
            {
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
