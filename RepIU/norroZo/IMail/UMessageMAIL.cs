using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LoadResources;
using RepClient.Utilitaires;
using RenviNex;
using RenviNex.Utilitaire.IMessage;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace norroZo.IMail {
    public class UMessageMAIL : UMessageProcessor {
        /// <summary>
        /// Key under which the message handler registers this processor.
        /// </summary>
        public override string ID => "mail";

        /// <summary>
        /// Both system-originated and contact-originated messages are accepted, combined as flags.
        /// </summary>
        public override UMessageHandler.Supports Supporting => UMessageHandler.Supports.System | UMessageHandler.Supports.Contact;

        public override string SchemeName => LoadResources.LoadPack.Translate("Message électronique (mail)");

        public override bool Match(string recipient) {
            // Prefixes are compared case-sensitively here. A bare string counts as mail only if it
            // has both '@' and '.' and no other URI scheme.
            return recipient.StartsWith("mail://") || recipient.StartsWith("mailto://") || (recipient.Contains('@') && recipient.Contains('.') && !recipient.Contains("://"));
        }

        public string CleanRecipient(string recipient) {
            if (recipient.ToLower().StartsWith("mail://")) {
                recipient = recipient.Substring(7);
            } else if (recipient.ToLower().StartsWith("mailto://")) {
                recipient = recipient.Substring(9);
            }
            return recipient.Trim();
        }

        /// <summary>
        /// The name part is greedy, so in text with several '&lt;' the last bracketed part is taken
        /// as the address.
        /// </summary>
        static Regex _MailAnalyzerChevron = new Regex(@"(?<name>.*)\<(?<mail>[^\>]+)\>", RegexOptions.Compiled);
        /// <summary>
        /// Used only when the angle-bracket form does not match. The address is everything before
        /// the '(' and the name is the bracketed text.
        /// </summary>
        static Regex _MailAnalyzerParenthesis = new Regex(@"(?<mail>.*)\((?<name>[^\>]+)\)", RegexOptions.Compiled);

        public static string ExtractEmail(string recipient) {
            // Each call holds the lock on the shared static Regex objects, so calls from several
            // threads run one at a time.
            lock (_MailAnalyzerChevron) {
                var matches = _MailAnalyzerChevron.Matches(recipient);
                if (matches.Count > 0) {
                    foreach (Match match in matches) {
                        return match.Groups["mail"].Value.ToLower();
                    }
                } else {
                    lock (_MailAnalyzerParenthesis) {
                        matches = _MailAnalyzerParenthesis.Matches(recipient);
                        if (matches.Count > 0) {
                            foreach (Match match in matches) {
                                return match.Groups["mail"].Value.Trim().ToLower();
                            }
                        }
                    }
                }
            }
            // Neither form matched, so the whole input, lowercased, is taken as the address.
            return recipient.ToLower();
        }

        public static string ExtractName(string recipient, string defaultValue = "") {
            lock (_MailAnalyzerChevron) {
                var matches = _MailAnalyzerChevron.Matches(recipient);
                if (matches.Count > 0) {
                    foreach (Match match in matches) {
                        return match.Groups["name"].Value;
                    }
                } else {
                    lock (_MailAnalyzerParenthesis) {
                        matches = _MailAnalyzerParenthesis.Matches(recipient);
                        if (matches.Count > 0) {
                            foreach (Match match in matches) {
                                return match.Groups["name"].Value;
                            }
                        }
                    }
                }
            }
            // Returned when no pattern matches, so a plain address gets an empty name by default.
            return defaultValue;
        }

        /// <summary>
        /// Combines ExtractEmail and ExtractName into an address with a UTF-8 display name. It
        /// returns null instead of throwing when the extracted address fails the loose check below.
        /// The MailAddress constructor can still throw on other malformed input, which is why
        /// callers may wrap it.
        /// </summary>
        public static MailAddress GetMailAddress(string source) {
            string mail = ExtractEmail(source);
            string name = ExtractName(source);
            if (mail != "" && mail.Contains('@') && mail.Contains('.') && !mail.Contains(' ')) // L'adresse mail valide contient '@', '.' et aucun espace
                return new MailAddress(mail, name, System.Text.Encoding.UTF8);

            return null;
        }

        /// <summary>
        /// Sends one prepared message through the SMTP gateway from the daemon's remote
        /// configuration, blocking until it completes, fails, is cancelled or times out.
        /// </summary>
        public static void SendMail(ProgressTraitment traitment, ReplicationDaemon daemon, MailMessage msg, bool systemSend = false) {
            // Builds a "; "-joined list of To addresses, used only in the log line.
            StringBuilder to = new StringBuilder();
            foreach(var recipient in msg.To) {
                if (to.Length > 0) to.Append("; ");
                to.Append(recipient.Address);
            }
            using (traitment.Logs.DoAndLog("Envoi mail de {0} à {1} - {2}", msg.From?.ToString() ?? "?", to.ToString(), msg.Subject)) {
                RepRemoteConfig remoteConfig = daemon.Config.RemoteConfiguration;
                // The gateway host is checked only on this path. When no sender is set, the first
                // To address is used as the sender. With an empty To list the second exception is
                // thrown.
                if (msg.From == null) {
                    if (remoteConfig.SmtpHost == null || remoteConfig.SmtpHost == "") throw new Exception(LoadResources.LoadPack.Translate("Passerelle mail non renseignée !"));
                    if (msg.From == null && msg.To.Count > 0) msg.From = msg.To[0];
                    if (msg.From == null) throw new Exception(LoadResources.LoadPack.Translate("Aucune adresse d'expédition définie pour le système !?"));
                }
                // Counts I/O failures still allowed, so a send is tried at most four times. Other
                // errors leave the loop at once.
                int retry = 3;
                while (true) {
                try {
                    // A fresh client, wait handle and error slot are created on every attempt, so
                    // a completion from an earlier attempt cannot signal this one.
                    EventWaitHandle waiter = new EventWaitHandle(false, EventResetMode.AutoReset);
                    SmtpClient smtpClient = new SmtpClient(remoteConfig.SmtpHost, remoteConfig.SmtpPort);
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtpClient.EnableSsl = daemon.Config.RemoteConfiguration.SmtpSSL;
                    // Credentials are set when either the user or the password is non-empty.
                    if (daemon.Config.RemoteConfiguration.SmtpUser != "" || daemon.Config.RemoteConfiguration.SmtpPassword != "") smtpClient.Credentials = new System.Net.NetworkCredential(remoteConfig.SmtpUser, remoteConfig.SmtpPassword);
                    Exception err = null;
                    // The completion callback stores the error, which may be null on success, and
                    // wakes the waiting thread.
                    smtpClient.SendCompleted += (sender, e) => {
                        try {
                            err = e.Error;
                            waiter.Set();
                        }catch(Exception) { }
                    };
                    traitment.Logs.DoStep("envoi");
                    // SendAsync returns immediately; completion is reported only through the
                    // SendCompleted handler above.
                    smtpClient.SendAsync(msg, null);
                    int timeout = 0;
                    // Wakes every 500 ms to check cancellation and the error slot, adding 500 to
                    // the elapsed count each time. After 601 empty waits the count passes 300000,
                    // about five minutes, and a TimeoutException is thrown.
                    while (!waiter.WaitOne(500, false)) {
                        try {
                            traitment.CancelCheck();
                            timeout += 500;
                            if (err != null) throw err;
                            if (timeout > 300000) throw new TimeoutException(); // TimeOut 5min
                        } catch (CancelException) {
                            smtpClient.SendAsyncCancel();
                            throw;
                        }
                    }
                    // After the handle is set, a stored error still means failure and is rethrown
                    // so that the catch blocks below classify it.
                    if (err != null) throw err;
                    break;
                } catch(System.IO.IOException E) {
                    if(retry > 0) {
                        traitment.Logs.Warning(E, "Erreur de communication avec la passerelle mail, réessai");
                        --retry;
                    } else
                        throw;
                } catch (SmtpException E) {
                    // Three network causes, namely unknown host, refused connection and timeout,
                    // are replaced by translated messages naming the host and port.
                    System.Net.WebException WE = E.InnerException as System.Net.WebException;
                    if(WE != null) {
                        if (WE.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                            throw new Exception(LoadResources.LoadPack.StringFormat("L'hôte de passerelle mail {0} est inconnu", remoteConfig.SmtpHost));
                        if (WE.Status == System.Net.WebExceptionStatus.ConnectFailure)
                            throw new Exception(LoadResources.LoadPack.StringFormat("Erreur de connexion avec la passerelle mail {0}:{1}", remoteConfig.SmtpHost, remoteConfig.SmtpPort));
                        if (WE.Status == System.Net.WebExceptionStatus.Timeout)
                            throw new Exception(LoadResources.LoadPack.StringFormat("La passerelle mail {0}:{1} ne répond pas", remoteConfig.SmtpHost, remoteConfig.SmtpPort));
                    }
                    // Any other SMTP error is rethrown unchanged, without a retry.
                    throw;
                }
                }
            }
        }

        /// <summary>
        /// Accepts a ';'-separated list. Blank entries are skipped, so an empty string or ";;"
        /// returns true. It returns false as soon as one entry fails FormatString.IsMail.
        /// </summary>
        public static bool IsMail(string mailAddress) {
            foreach(string elem in mailAddress.ToLower().Split(';')) {
                string mail = elem.Trim();
                if (mail != "" && !FormatString.IsMail(mail)) return false;
            }
            return true;
        }

        /// <summary>
        /// Each batch of up to adddrLimit recipients becomes one message. An error in one batch is
        /// recorded in bouncingList and the next batch is still sent.
        /// </summary>
        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList) {
            int adddrLimit = 10;
            Queue<string> rec = new Queue<string>();
            foreach (string recipient in recipients)
                rec.Enqueue(recipient);
            ctx.Logs.DoStep("envoi");
            while (rec.Count > 0) {
                // Streams opened for this batch's attachments are collected here so the finally
                // block can close them whether or not the send succeeded.
                Queue<System.IO.Stream> streamsToClose = new Queue<System.IO.Stream>();
                try {
                    List<string> destAddrMail = new List<string>();
                    while (rec.Count > 0 && destAddrMail.Count < adddrLimit) destAddrMail.Add(rec.Dequeue());
                    try {
                        RepRemoteConfig remoteConfig = ctx.Daemon.Config.RemoteConfiguration;
                        // A missing gateway fails the whole batch. The catch-all below turns this
                        // into a bounce with true as its third argument.
                        if (remoteConfig.SmtpHost == null || remoteConfig.SmtpHost == "")
                            throw new Exception(LoadResources.LoadPack.Translate("Passerelle mail non renseignée, vous pouvez la paramétrer dans les options du service de réplication !"));
                        MailAddress fromAddr = null;
                        // With a system name, the sender is parsed from that name. A constructor
                        // exception is swallowed so that the profile lookup below can be tried
                        // instead.
                        if (msg.SystemName != null && msg.SystemName != "") {
                            try {
                                fromAddr = UMessageMAIL.GetMailAddress(msg.SystemName);
                            } catch { }
                            // Falls back to the profile with number 16384 from the database.
                            if (fromAddr == null) {
                                new SQLDirectReader(ctx.Pool, "SELECT utilisateur, email FROM profil WHERE no_profil = '16384'")
                                    .OnData((reader, result) => {
                                        while (result.DataReader.Read()) {
                                            try {
                                                // The test uses the extracted address, but the
                                                // MailAddress is built from the raw column value.
                                                // Any exception becomes a translated error naming
                                                // the profile. With several rows, the last valid one
                                                // wins.
                                                if (UMessageMAIL.ExtractEmail(result.DataReader.GetString(1)).Contains('@'))
                                                    fromAddr = new MailAddress(result.DataReader.GetString(1), FormatString.StylePrenom(result.DataReader.GetString(0)));
                                            } catch {
                                                throw new Exception(LoadResources.LoadPack.StringFormat("L'adresse mail d'envoi du profil {1} (\"{0}\") n'est pas une adresse valide. Vous pouvez la corriger dans les options du profil.", result.DataReader.GetString(1), FormatString.StylePrenom(result.DataReader.GetString(0))));
                                            }
                                        }
                                    }).Execute(ctx.ProgressTraitment);
                            }
                            // Neither the system name nor the profile gave a usable address, so
                            // the batch fails.
                            if (fromAddr == null) throw new Exception(LoadResources.LoadPack.StringFormat("Aucune adresse mail valide définie pour le système, renseignez une adresse valide pour l'administrateur !"));
                        } else {
                            ctx.ProgressTraitment.Logs.DoStep("cherche addr. exp.");
                            string senderMail = null;
                            string senderName = null;
                            // Without a system name, the sender is the profile whose number is
                            // msg.Sender. Single quotes are doubled before the value is placed
                            // into the SQL text.
                            new RepGestionSQL.SQLDirectReader(ctx.Pool, string.Format("SELECT utilisateur, email FROM profil WHERE no_profil = '{0}'", Convert.ToString((object)msg.Sender).Replace("'", "''")))
                                .OnData((reader, result) => {
                                    // If several rows are returned the last one is kept. With no
                                    // row both stay null, which leads to the error further down.
                                    while (result.DataReader.Read()) {
                                        senderName = result.DataReader.GetString(0);
                                        senderMail = result.DataReader.GetString(1);
                                    }
                                }).Execute(ctx.ProgressTraitment);
                            // Unlike GetMailAddress, the raw profile e-mail goes straight to the
                            // constructor, and its failure becomes a translated profile error.
                            if (senderMail != null && senderMail != "") {
                                try {
                                    fromAddr = new MailAddress(senderMail, senderName, System.Text.Encoding.UTF8);
                                } catch {
                                    throw new Exception(LoadResources.LoadPack.StringFormat("L'adresse mail d'envoi du profil {1} (\"{0}\") n'est pas une adresse valide. Vous pouvez la corriger dans les options du profil.", senderMail, senderName));
                                }
                            }
                            if (fromAddr == null) {
                                throw new Exception(LoadResources.LoadPack.StringFormat("Aucune adresse mail définie pour le profil {0}. Vous pouvez la définir dans les options du profil.", msg.SenderName));
                            }
                        }
                        //Envoi du courrier
                        MailMessage mess = new MailMessage();
                        // Recipients whose cleaned form is empty or fails the GetMailAddress check
                        // are silently left out of the message.
                        foreach (string recipient in destAddrMail) {
                            string destAdr = CleanRecipient(recipient);
                            MailAddress adresse = destAdr != "" ? GetMailAddress(destAdr) : null;
                            if (adresse != null)
                                mess.To.Add(adresse);
                        }
                        // If no recipient in the batch produced an address, nothing is sent and no
                        // bounce is recorded for it.
                        if (mess.To.Count > 0) {
                            System.Text.Encoding Enc = msg.Encoding;
                            if (Enc == null) Enc = System.Text.Encoding.UTF8;
                            mess.SubjectEncoding = Enc;
                            mess.BodyEncoding = Enc;
                            mess.From = fromAddr;
                            mess.IsBodyHtml = true;
                            mess.Subject = msg.Subject;
                            mess.SubjectEncoding = System.Text.Encoding.UTF8;
                            mess.BodyEncoding = System.Text.Encoding.UTF8;
                            // Adds an X-Sender header made of a fixed label, the product version,
                            // the licence ID and the environment's NUR value.
                            mess.Headers.Add("X-Sender", "Polaris [" + LoadResources.LoadPack.ProductVersionToString() + "] " + ctx.Daemon.Licence.LicenceID + " // NUR " + ctx.Daemon.Environment.NUR);
                            mess.IsBodyHtml = msg.BigBodyIsHTML;
                            mess.Body = msg.BigBody;
                            while (rec.Count > 0 && mess.To.Count < adddrLimit) {
                                string recipient = rec.Dequeue();
                                destAddrMail.Add(recipient);
                                MailAddress adresse = UMessageMAIL.GetMailAddress(recipient.Replace("mail://", ""));
                                if (adresse != null)
                                    mess.To.Add(adresse);
                            }
                            // Every attachment is opened from disk before sending, and a missing
                            // file throws, which turns the whole batch into a bounce.
                            foreach (UMessageAttachment file in msg.Attachements) {
                                // The xfers subfolder of the zone path is tried first, then the
                                // zone path itself.
                                string path = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "xfers" + Path.DirectorySeparatorChar + file.DataFilename;
                                if (!File.Exists(path)) {
                                    path = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + file.DataFilename;
                                }
                                System.IO.Stream str = System.IO.File.OpenRead(path);
                                streamsToClose.Enqueue(str);
                                mess.Attachments.Add(new System.Net.Mail.Attachment(str, file.Name, file.ContentType));
                            }
                            // A true last argument marks sends that come from a system name.
                            UMessageMAIL.SendMail(ctx.ProgressTraitment, ctx.Daemon, mess, msg.SystemName != null && msg.SystemName != "");
                        }
                    } catch (UMessagePermanentException E) {
                        // Recorded with false as its third argument, covering every recipient
                        // string taken for the batch.
                        bouncingList.Add(new UMessage.Bouncing(E, destAddrMail.ToArray(), false));
                    } catch (SmtpFailedRecipientException E) {
                        // The listed status codes are recorded with false as the third argument
                        // and all other codes with true. Either way the bounce lists the whole
                        // batch, not just the failing address.
                        switch (E.StatusCode) {
                        case SmtpStatusCode.ClientNotPermitted: //Rejected due to customer preferences
                        case SmtpStatusCode.CommandUnrecognized: //command is syntacticly incorrect.
                        case SmtpStatusCode.CommandNotImplemented:// command (such as VRFY or ONEX) is recognized but not implemented. 
                        case SmtpStatusCode.CommandParameterNotImplemented: // command that is implemented, but one of its parameters is not.
                        case SmtpStatusCode.MailboxUnavailable:
                        case SmtpStatusCode.MailboxNameNotAllowed:
                            bouncingList.Add(new UMessage.Bouncing(E, destAddrMail.ToArray(), false));
                            break;
                        default:
                            bouncingList.Add(new UMessage.Bouncing(E, destAddrMail.ToArray(), true));
                            break;
                        }
                    } catch (Exception E) {
                        bouncingList.Add(new UMessage.Bouncing(E, destAddrMail.ToArray(), true));
                    }
                } finally {
                    // Any exception raised while closing is swallowed so that cleanup never
                    // replaces the result of the batch.
                    try {
                        while (streamsToClose.Count > 0) streamsToClose.Dequeue().Close();
                    }catch { }
                }
            }
        }
    }
}
