using LoadResources;

using RenviNex.Utilitaire.IMessage;
using RepGestionSQL;

using System;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using TemplateObjet;
using RenviNex;


namespace norroZo.IMail
{
    /// <summary>
    /// Taitement du scheme message interne imsg
    /// </summary>
    internal class UMessageIMSG : UMessageProcessor
    {
        public override string ID { get { return "imsg"; } }
        public override UMessageHandler.Supports Supporting
        {
            get
            {
                return UMessageHandler.Supports.LocalPath | UMessageHandler.Supports.Subject | UMessageHandler.Supports.Body;
            }
        }

        public override string SchemeName
        {
            get { return LoadPack.Translate("Messagerie interne"); }
        }

        public override bool Match(string recipient)
        {
            // Matching is case-sensitive, while CleanRecipient strips the prefix in any case.
            return recipient.StartsWith("imsg://");
        }

        public string CleanRecipient(string recipient)
        {
            if (recipient.ToLower().StartsWith("imsg://"))
            {
                recipient = recipient.Substring("imsg://".Length);
            }
            return recipient;
        }


        /// <summary>
        /// Envoi du mail
        /// Pour l'utilisation lors de la reception, prévoir un applicative context avec login system
        /// </summary>
        /// <param name="ctx"></param>
        public override void Process(RenviNex.ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList)
        {
            var allrecipients = new StringBuilder();

            // Recipients are joined with ";" only for the log line.
            foreach (string rec in recipients)
            {
                if (allrecipients.Length > 0)
                    allrecipients.Append(";");
                allrecipients.Append(rec);
            }


            using (ctx.Logs.DoAndLog("Envoi message interne de {0} à {1}", msg.SenderName, allrecipients.ToString()))
            {
                try
                {
                    string senderName = msg.SystemName;
                    // With no system name, the sender is looked up as the profil user matching
                    // msg.Sender. If several rows come back the last one wins, and with none the
                    // name stays empty.
                    if (senderName == "" || senderName == null)
                    {

                        new SQLDirectReader(ctx.SqlConnection, string.Format("SELECT utilisateur FROM profil WHERE no_profil = '{0}'", TemplateObjet.API.FormatString.SqlEscape(Convert.ToString((object)msg.Sender))))
                            .OnData((r, t) =>
                            {
                                while (t.DataReader.Read())
                                {
                                    senderName = t.DataReader.GetString(0);
                                }

                            }).Execute(ctx.ProgressTraitment);
                    }

                    senderName = UMessageMAIL.ExtractName(senderName, senderName);

                    MetierMsg metiermsg = new MetierMsg(senderName, msg.Subject);

                    if (msg.TargetDirectory != null)
                        metiermsg.TargetDirectory = msg.TargetDirectory;

                    foreach (var att in msg.Attachements)
                    {
                        // Each attachment file is looked up first under the zone's xfers folder,
                        // then directly in the zone folder.
                        string scheme = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "xfers" + Path.DirectorySeparatorChar + att.DataFilename;
                        if (!File.Exists(scheme))
                            scheme = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + att.DataFilename;
                        metiermsg.AddAttachment(MetierMsgAttachement.CreateFromFile(scheme, att.Name, false));
                    }

                    metiermsg.MessageBody = msg.BigBody;

                    int count = 0;

                    foreach (string dest in recipients)
                    {
                        string finaldest = this.CleanRecipient(dest);
                        // Recipients that are empty after stripping are skipped, and nothing is
                        // sent when none remain.
                        if (finaldest != "")
                        {
                            metiermsg.AddDestinataires(finaldest);
                            count++;
                        }
                    }

                    metiermsg.Priority = msg.Priority;

                    if (count > 0)
                        metiermsg.Send(ctx);
                }
                catch (Exception exp)
                {
                    // Any failure, including one in the sender lookup or the attachments, becomes
                    // a single bounce entry listing every recipient instead of an exception.
                    bouncingList.Add(new UMessage.Bouncing(exp, recipients.ToArray(), false));
                }
            }
        }
    }
}
