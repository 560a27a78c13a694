using System;
using System.Collections.Generic;
using System.IO;
using RenviNex;
using RenviNex.Utilitaire.IMessage;

namespace norroZo.IMail {
    class UMessageFILE : UMessageProcessor {
        public override string ID => "file";

        public override UMessageHandler.Supports Supporting => UMessageHandler.Supports.Both;

        public override string SchemeName => LoadResources.LoadPack.Translate("Fichier local");

        public override bool Match(string recipient) {
            // For a drive path such as C:\out, Substring(1) gives ":\out", which starts with ":\".
            // Strings shorter than two characters cannot hold that form, so they are rejected
            // first.
            if (recipient.Length < 2) return false;
            return recipient.StartsWith("file://") || recipient.StartsWith("/") || recipient.Substring(1).StartsWith(@":\");
        }

        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList) {
            foreach (string recipient in recipients) {
                try {
                    string path;
                    if (recipient.StartsWith("file://")) {
                        path = recipient.Substring(7);
                    } else {
                        path = recipient;
                    }
                    path = path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
                    // basePath then ends with a separator, so the prefix test below cannot accept
                    // a sibling folder such as /srv/outside for /srv/out.
                    if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                        // Si pas de séparateur de dossier à la fin du chemin indiqué, on en rajoute un
                        path = path + Path.DirectorySeparatorChar;
                    }
                    string basePath = Path.GetFullPath(path);
                    foreach (UMessageAttachment file in msg.Attachements) {
                        using (ctx.Logs.DoAndLog("Dépose du fichier dans {0} pour {1}", path + file.Name, msg.SenderName)) {
                            string targetPath = Path.GetFullPath(path + file.Name);
                            // Rejects names that resolve outside the folder, such as ..\x, or to
                            // the folder itself, such as an empty name. The comparison ignores
                            // case.
                            if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || targetPath.Length <= basePath.Length) {
                                throw new UMessagePermanentException(LoadResources.LoadPack.StringFormat("Le nom de fichier {0} n'est pas valide pour le dossier {1}", file.Name, path));
                            }
                            string serverPath = ctx.Daemon.Config.ZonePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + file.DataFilename;
                            // An existing file at the target is overwritten.
                            File.Copy(serverPath, targetPath, true);
                        }
                    }
                } catch (Exception E) {
                    // A failing attachment ends delivery to that recipient, but the loop still
                    // goes on to the other recipients. The last flag is false for missing folders
                    // or files, missing drives, over-long paths and UMessagePermanentException,
                    // and true for any other error.
                    bouncingList.Add(new UMessage.Bouncing(E, recipient, !(E is DirectoryNotFoundException) && !(E is FileNotFoundException) && !(E is PathTooLongException) && !(E is DriveNotFoundException) && !(E is PathTooLongException) && !(E is UMessagePermanentException)));
                }
            }
        }
    }
}
