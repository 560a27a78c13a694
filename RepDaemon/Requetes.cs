using System;
using System.IO;
using System.Linq;
using LoadResources;
using norroZo.Utilitaire;
using logger;
using NetworkLayer.Comm;
using RenviNex;
using RenviNex.Replication;
using RenviNex.Replication.Utilities;
using RenviNex.Utilitaires;
using RepClient;
using TemplateObjet;

namespace RepDaemon
{
    // Paquets du démon. Réponse 250 (TraitementOk) avec le résultat en XML ; une erreur part en 550 avec son RepError.

    // OPERATION, données = RepJob XML : le travail est exécuté (Operation), stocké s'il est différé, ou ajouté à la
    // transaction nommée dans NomDeTransation ; réponse = NoReturns XML.
    public class RequeteOperation : IVNWQuery
    {
        public string Command => "OPERATION";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            Daemon daemon = (Daemon)Slot.Daemon;
            RepJob job = SerializableXml<RepJob>.LoadFromXMLWithError(Query.Data);
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            RepEnvironment env = daemon.CreateEnvironment(Slot.Id);
            NoReturns res;
            if (!string.IsNullOrEmpty(job.NomDeTransation))
            {
                string transaction = job.NomDeTransation;
                job.NomDeTransation = "";
                res = Operation.AddOperation(env, transaction, job.ToXml());
            }
            else
            {
                res = daemon.AvecConnexion(pt, conn =>
                {
                    using (ContexteReplicateur ctx = new ContexteReplicateur(pt, env, conn))
                        return ctx.SendToReplicateur(job);
                });
                if ((job.F & RepCommon.OperationFlag.Differed) != 0)
                    daemon.OnNewDelayedOperations();
            }
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, (res ?? new NoReturns()).ToXml());
        }
    }

    // BEGINTRANSACTION, données = "False" pour une transaction sans rechargement des retours : réponse = nom de la transaction.
    public class RequeteBeginTransaction : IVNWQuery
    {
        public string Command => "BEGINTRANSACTION";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            bool reload = Query.Data.Trim() == "" || bool.Parse(Query.Data.Trim());
            string nom = Operation.BeginTransaction(((Daemon)Slot.Daemon).CreateEnvironment(Slot.Id), reload);
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, nom);
        }
    }

    // COMMITTRANSACTION, données = nom : rejoue les travaux de la transaction en une fois, avec des notices
    // (nom, nombre lu) pendant le rejeu ; réponse = NoReturns XML.
    public class RequeteCommitTransaction : IVNWQuery
    {
        public string Command => "COMMITTRANSACTION";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            Daemon daemon = (Daemon)Slot.Daemon;
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            NoReturns res = daemon.AvecConnexion(pt, conn => Operation.CommitTransaction(pt, daemon.CreateEnvironment(Slot.Id), conn, RepJob.OperationWay.Inner, Query.Data, Slot));
            if (res == null)
                throw new ArgumentException("La transaction n'existe pas : " + Query.Data);
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, res.ToXml());
        }
    }

    // ROLLBACKTRANSACTION, données = nom : abandonne la transaction.
    public class RequeteRollBackTransaction : IVNWQuery
    {
        public string Command => "ROLLBACKTRANSACTION";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            Operation.RollBackTransaction(Query.Data);
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, "");
        }
    }

    // LIVEQUERY, données = LiveQuery XML (LiveQuery.Query) : réponse = LiveResults XML calculés sur la base locale.
    public class RequeteLiveQuery : IVNWQuery
    {
        public string Command => "LIVEQUERY";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            LiveQuery lq = SerializableXml<LiveQuery>.LoadFromXMLWithError(Query.Data);
            LiveQuery.LiveResults res = lq.ComputeLocally(new ProgressTraitment(ULog.AppLog), ((Daemon)Slot.Daemon).CreateEnvironment(Slot.Id));
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, res.ToXml());
        }
    }

    // MEDIAGETPHOTO, données = «no_photo taille» (PhotoSize) : la photo de la table photo à cette taille (PhotoHelper) ;
    // réponse = son type («image/png») puis, à la ligne, le fichier en base64.
    public class RequeteMediaGetPhoto : IVNWQuery
    {
        public string Command => "MEDIAGETPHOTO";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            string[] a = Query.Data.Split(' ');
            long no = long.Parse(a[0]);
            using (ContexteReplicateur ctx = ((Daemon)Slot.Daemon).CreateContext(new ProgressTraitment(ULog.AppLog)))
            {
                string f = new PhotoHelper(ctx, no, (PhotoSize)Enum.Parse(typeof(PhotoSize), a[1])).GetSafePhotoFilename(ctx);
                if (string.IsNullOrEmpty(f))
                    throw new LException("Photo n°{0} introuvable", no);
                return new RepMessage(RepMessage.CodeRéponse.TraitementOk, "image/" + Path.GetExtension(f).Substring(1) + "\n" + Convert.ToBase64String(File.ReadAllBytes(f)));
            }
        }
    }

    // REPLICATION, d'un démon fils : données = «no_rep_replicateur NUR» du fils, à la ligne sa carte (RepMap), puis un RepJob XML par ligne
    // (ses travaux à remonter) ; réponse = les travaux du parent qui lui manquent, un RepJob XML par ligne (Daemon.ReplicationDuFils).
    public class RequeteReplication : IVNWQuery
    {
        public string Command => "REPLICATION";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            string[] lignes = Query.Data.Split('\n');
            string[] fils = lignes[0].Split(' ');
            string res = ((Daemon)Slot.Daemon).ReplicationDuFils(Slot.Id, long.Parse(fils[0]), int.Parse(fils[1]), RepMap.CreateFromString(lignes[1]),
                lignes.Skip(2).Select(SerializableXml<RepJob>.LoadFromXMLWithError));
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, res);
        }
    }
}
