using System;
using IOLicence;
using norroZo.Right;
using RenviNex;
using RenviNex.Utilitaire.IMessage;
using norroZo.IMail;
using norroZo.Parametre;
using TemplateObjet.ParamsControl;

namespace RepDaemon
{
    // Ce que le démon prend des bibliothèques métier (004) : profils, droits et messages.
    public partial class Daemon
    {
        // Caches des tables système (InitSystemCache) ; chaque travail invalide les caches des tables qu'il modifie.
        private void _DemarreCaches()
        {
            SystemCaches.InitSystemCache(Caches, ParamsSet);
            OnDbChangeDo(a => Caches.Invalidate(a.Context, a.Tables));
        }

        protected override void OnInitContextEnv(ContexteReplicateur ctx, string noProfil, out IParamsValues p, out Rights r)
        {
            p = ctx.GetCacheParameters(noProfil);
            r = ctx.GetCacheRights(noProfil);
        }

        // Le message part dans la file de travaux (UMessage.Run le remet à son processeur).
        public override void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires, string targetDirectory = null, UMessageAttachment[] Attachements = null, string expediteur = null)
        {
            UMessage msg = new UMessage(new UMessageModele { Subject = subject, BigBody = msgBody, Recipients = destinataires });
            msg.TargetDirectory = targetDirectory;
            msg.SystemName = expediteur;
            msg.SenderName = expediteur;
            foreach (UMessageAttachment att in Attachements ?? new UMessageAttachment[0])
                msg.AddAttachment(att);
            ctx.EnqueueWork(msg, DateTime.MinValue);
        }
    }
}
