using System;
using System.Windows.Forms;
using DesignProgress;
using NetworkLayer.Comm;
using RenviNex.Replication;
using RepClient;
using RepCommon;
using RepCommon.Constantes;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        // Commande du service de réplication qui exécute un travail (RepJob en XML) et répond ses NoReturns en XML.
        public const string CommandeOperation = "OPERATION";

        public static RepMessage SendToReplicateur(Traitment Source, RepPriorities Priorite, Instructions Instructions, string[] No_Magasins)
        {
            return SendJob(Source, new RepJob(Instructions) { Priority = Priorite, JobType = JobTypes.Standard, No_Magasins = No_Magasins ?? new string[0] });
        }

        internal static RepMessage SendJob(TemplateObjet.ProgressTraitment Source, RepJob Job)
        {
            return Replicateur.Send(Source, VNWPacket.BuildQuery(CommandeOperation, Job.ToXml()));
        }

        // Travail métier sur un contexte du poste derrière une fenêtre de progression ; Fin sur le thread de l'interface.
        // Erreur rend vrai quand elle a traité l'erreur.
        public static void Action(IWin32Window Owner, Action<ContexteFrontEnd> Travail, Action<Traitment> Fin,
            Func<Traitment, Exception, bool> Erreur = null, string Titre = "")
        {
            Traitment t = new Traitment { Title = Titre ?? "" };
            t.OnDo((Traitment Source, TemplateObjet.ProgressStats Stats) =>
            {
                using (ContexteFrontEnd c = new ContexteFrontEnd(Source))
                    Travail(c);
            }).OnEnd((Traitment Source, Exception Error, ref bool Handled) =>
            {
                if (Error == null)
                    Fin?.Invoke(Source);
                else if (Erreur != null)
                    Handled = Erreur(Source, Error);
            }).BeginExecute(Owner);
        }
    }
}
