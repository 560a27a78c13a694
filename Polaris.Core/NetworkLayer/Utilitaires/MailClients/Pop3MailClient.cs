/*
 * Reads a POP3 mailbox over TCP, optionally wrapped in TLS. Connect must come first: it reads the
 * server greeting and logs in with USER and PASS. _Command sends one line and requires a reply
 * starting with +OK, otherwise it throws IOException. LIST and RETR replies are then read as
 * dot-terminated multi-line blocks. ListMails yields Mail objects holding only their numbers,
 * RetrieveMail fills one with parsed headers and body, and Delete marks a message for removal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using TemplateObjet;

namespace NetworkLayer.Utilitaires.MailClients
{
    // Boîte aux lettres distante : liste, lecture et suppression des messages.
    public interface IMailClient
    {
        void Connect(ProgressTraitment pt, VNWURL Url);
        IEnumerable<Mail> ListMails(ProgressTraitment pt);
        void RetrieveMail(ProgressTraitment pt, Mail Message);
        void Delete(ProgressTraitment pt, Mail Message);
        void Disconnect(ProgressTraitment pt);
    }

    // Message d'une boîte : numéro sur le serveur, en-têtes et corps une fois lu.
    public class Mail
    {
        public readonly int Numero;
        /// <summary>
        /// Header names are looked up ignoring case; a repeated header keeps its last value because
        /// Parse overwrites it.
        /// </summary>
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string MessageBody = "";

        public Mail(int Numero)
        {
            this.Numero = Numero;
        }

        public string GetHeaderValue(string Nom, string ParDefaut)
        {
            string v;
            return Headers.TryGetValue(Nom, out v) ? v : ParDefaut;
        }

        // Message brut RFC 822 : en-têtes (lignes repliées jointes) puis corps après la première ligne vide.
        internal void Parse(string Brut)
        {
            // Without a blank line the whole text is headers and the body stays empty. Folded
            // lines are joined by turning each CRLF and the space or tab after it into one space.
            // Lines with no colon, or starting with one, are skipped.
            int fin = Brut.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string entetes = fin < 0 ? Brut : Brut.Substring(0, fin);
            MessageBody = fin < 0 ? "" : Brut.Substring(fin + 4);
            foreach (string ligne in entetes.Replace("\r\n ", " ").Replace("\r\n\t", " ").Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                int sep = ligne.IndexOf(':');
                if (sep <= 0)
                    continue;
                Headers[ligne.Substring(0, sep).Trim()] = ligne.Substring(sep + 1).Trim();
            }
        }
    }

    // Client POP3 (RFC 1939) : pop3:// en clair (port 110), pop3s:// sur TLS (port 995).
    public class Pop3MailClient : IMailClient
    {
        private TcpClient _Tcp;
        private Stream _Flux;

        private string _ReadLine()
        {
            List<byte> ligne = new List<byte>();
            int b;
            // Reads byte by byte up to LF and drops every CR, so the stream is never consumed past
            // the current line. A closed connection throws only if no byte was read; a final line
            // without LF is still returned.
            while ((b = _Flux.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    ligne.Add((byte)b);
            if (b < 0 && ligne.Count == 0)
                throw new IOException("POP3 : connexion fermée");
            return Encoding.UTF8.GetString(ligne.ToArray());
        }

        private string _Command(string Commande)
        {
            if (Commande != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(Commande + "\r\n");
                _Flux.Write(data, 0, data.Length);
            }
            string rep = _ReadLine();
            // The greeting (Commande null) is checked the same way as command replies; any other
            // reply becomes an IOException carrying the server's line.
            if (!rep.StartsWith("+OK"))
                throw new IOException("POP3 : " + rep);
            return rep;
        }

        private string _ReadMultiLine()
        {
            StringBuilder sb = new StringBuilder();
            string ligne;
            // A lone "." ends the block. A line starting with ".." had its leading dot doubled for
            // transmission and loses one here. Lines are rejoined with CRLF so Parse can split on
            // it.
            while ((ligne = _ReadLine()) != ".")
                sb.Append(ligne.StartsWith("..") ? ligne.Substring(1) : ligne).Append("\r\n");
            return sb.ToString();
        }

        public void Connect(ProgressTraitment pt, VNWURL Url)
        {
            bool ssl = Url.Protocol.ToLower() == "pop3s";
            // A port of 0 or less picks the default: 995 for pop3s, 110 otherwise. TLS starts
            // right after connecting, before the greeting is read, and authenticates the server as
            // Url.Host.
            _Tcp = new TcpClient(Url.Host, Url.Port > 0 ? Url.Port : (ssl ? 995 : 110));
            _Flux = _Tcp.GetStream();
            if (ssl)
            {
                SslStream s = new SslStream(_Flux);
                s.AuthenticateAsClient(Url.Host);
                _Flux = s;
            }
            _Command(null);
            _Command("USER " + Url.User);
            _Command("PASS " + Url.Password);
        }

        public IEnumerable<Mail> ListMails(ProgressTraitment pt)
        {
            _Command("LIST");
            List<Mail> res = new List<Mail>();
            foreach (string ligne in _ReadMultiLine().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                res.Add(new Mail(int.Parse(ligne.Split(' ')[0])));
            return res;
        }

        public void RetrieveMail(ProgressTraitment pt, Mail Message)
        {
            pt?.CancelCheck();
            _Command("RETR " + Message.Numero);
            Message.Parse(_ReadMultiLine());
        }

        public void Delete(ProgressTraitment pt, Mail Message)
        {
            _Command("DELE " + Message.Numero);
        }

        // QUIT valide les suppressions.
        public void Disconnect(ProgressTraitment pt)
        {
            try
            {
                _Command("QUIT");
            }
            finally
            {
                // The stream and socket are released even when QUIT fails, and any exception still
                // propagates after that.
                _Flux.Dispose();
                _Tcp.Close();
            }
        }
    }
}
