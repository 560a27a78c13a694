using System;

namespace NetworkLayer.Utilitaires
{
    // Adresse d'un support distant (ftp://user:motdepasse@hote:port/chemin, file:///chemin, pop3://...), sérialisable en XML.
    public class VNWURL
    {
        public string Protocol = "";
        public string Host = "";
        public int Port = 0;                        // 0 : port par défaut du protocole
        public string User = "";
        public string Password = "";
        public string Path = "";

        public static VNWURL FromString(string Url)
        {
            VNWURL res = new VNWURL();
            string rest = Url ?? "";
            int sep = rest.IndexOf("://", StringComparison.Ordinal);
            if (sep < 0)
            {
                res.Protocol = "file";
                res.Path = rest;
                return res;
            }
            res.Protocol = rest.Substring(0, sep);
            rest = rest.Substring(sep + 3);
            int slash = rest.IndexOf('/');
            string authority = slash < 0 ? rest : rest.Substring(0, slash);
            res.Path = slash < 0 ? "" : rest.Substring(slash);
            int at = authority.LastIndexOf('@');
            if (at >= 0)
            {
                string credentials = authority.Substring(0, at);
                authority = authority.Substring(at + 1);
                int colon = credentials.IndexOf(':');
                res.User = Uri.UnescapeDataString(colon < 0 ? credentials : credentials.Substring(0, colon));
                res.Password = colon < 0 ? "" : Uri.UnescapeDataString(credentials.Substring(colon + 1));
            }
            int portSep = authority.LastIndexOf(':');
            if (portSep >= 0 && int.TryParse(authority.Substring(portSep + 1), out res.Port))
                authority = authority.Substring(0, portSep);
            res.Host = authority;
            return res;
        }

        private string _Format(string PasswordText)
        {
            string credentials = User == "" ? "" : Uri.EscapeDataString(User) + (Password == "" ? "" : ":" + PasswordText) + "@";
            return Protocol + "://" + credentials + Host + (Port > 0 ? ":" + Port : "") + Path;
        }

        public override string ToString()
        {
            return _Format(Uri.EscapeDataString(Password ?? ""));
        }

        // Adresse affichable : le mot de passe est masqué.
        public string ToSecureString()
        {
            return _Format("****");
        }
    }
}
