/*
 * Uploads message attachments to servers given as recipient URLs with an ftp, ftps, pftp, pftps,
 * sftp or sftps scheme. For each recipient, Process normalises the URL and logs in with an
 * FtpClient built from the daemon's proxy settings. For each attachment it then removes any remote
 * file of the same name and uploads the stored data file from the zone folder. Any error for a
 * recipient becomes one bounce for that recipient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LoadResources;
using NetworkLayer.Utilitaires;
using RenviNex;
using RenviNex.Utilitaire.IMessage;
using TemplateObjet;

namespace norroZo.IMail {
    class UMessageFTP : UMessageProcessor {
        public override string ID => "ftp";

        public override UMessageHandler.Supports Supporting => UMessageHandler.Supports.Both;

        public override string SchemeName => LoadResources.LoadPack.Translate("FTP");

        public override bool Match(string recipient) {
            return recipient.StartsWith("ftp://") || recipient.StartsWith("pftp://") || recipient.StartsWith("pftps://") || recipient.StartsWith("ftps://") || recipient.StartsWith("sftp://") || recipient.StartsWith("sftps://");
        }

        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList) {
            foreach (string rec in recipients) {
                try {
                    string URL = rec.Replace("\\", "/");
                    if (!URL.EndsWith("/")) URL += "/";
                    VNWURL vurl = VNWURL.FromString(URL);
                    // The log text uses vurl.ToSecureString() rather than the raw recipient
                    // string.
                    using (ctx.Logs.Do("Envoi FTP sur {0}", vurl.ToSecureString())) {
                        ctx.Logs.DoStep("login");
                        FtpClient client = new FtpClient(ctx.Daemon.Config.Proxy);
                        // Each progress event adds a percentage step to the current log entry.
                        client.UploadProgress += (FtpClient sender, FtpClient.UploadProgressEventArgs args) => {
                            ctx.Logs.DoStep("({0}%)", args.PercentProgress);
                        };
                        client.URL = vurl;
                        // Login runs before the try whose finally closes the client, so a failed
                        // login goes straight to the recipient's bounce.
                        client.Login(ctx.ProgressTraitment);
                        try {
                            ctx.Logs.DoStep("uploading");
                            foreach (UMessageAttachment attach in msg.Attachements) {
                                string filename = attach.Name;
                                // A name with a ".." segment aborts the whole recipient, checked
                                // after backslashes are treated as slashes. So a/../b is refused
                                // while a..b is allowed.
                                if (Array.IndexOf(filename.Replace("\\", "/").Split('/'), "..") >= 0) throw new InvalidOperationException(string.Format("Nom de fichier invalide : {0}", filename));
                                ctx.ProgressTraitment.CancelCheck();
                                using (ctx.Logs.DoAndLog("Envoi FTP {1} sur {0} pour {2}", vurl.ToSecureString(), attach.Name, msg.SenderName)) {
                                    try {
                                        // The delete is attempted first and any error from it is
                                        // ignored, so a missing remote file does not stop the
                                        // upload.
                                        client.DeleteRemoteFile(ctx.ProgressTraitment, filename);
                                    }
                                    catch { }
                                    client.Upload(ctx.ProgressTraitment, ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + attach.DataFilename, filename);
                                }
                            }
                        }
                        finally {
                            client.Close();
                        }
                    }
                }
                catch (Exception E) {
                    // Every failure for this recipient is bounced with the flag true, including
                    // bad names and login errors.
                    bouncingList.Add(new UMessage.Bouncing(E, rec, true));
                }
            }
        }
    }
}
