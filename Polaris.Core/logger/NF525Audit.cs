/*
 * Writes NF525 audit events to a journal at the Audit level, each as a code, a fixed label and a
 * detail text. The typed methods build the detail, such as a parameter name with its old and new
 * values, and all go through one private writer. An editor-function event uses the code EDITEUR
 * and the enum's Description as its label.
 */
using System.ComponentModel;
using TemplateObjet;

namespace logger
{
    // Fonctions de l'éditeur tracées au journal des événements NF525.
    public enum FonctionEditeurAuditNF525
    {
        [Description("Utilisation d'un bon")]
        UtilisationBon = 1
    }

    // Événements NF525 (code et libellé réglementaires) écrits au niveau Audit dans le journal.
    public class NF525Audit
    {
        private readonly ULog _Log;

        internal NF525Audit(ULog log)
        {
            _Log = log;
        }

        /// <summary>
        /// Goes through ULog.Log, so the line is indented to the open section and also copied to
        /// the audit file when the journal system has an audit folder.
        /// </summary>
        private void Audit(object code, string libelle, string detail)
        {
            _Log.Log(LogLevel.Audit, "{0} {1} : {2}", code, libelle, detail);
        }

        public void Audit20_ArchivageFiscalPeriode(string periode) { Audit(20, "Archivage fiscal de période", periode); }
        public void Audit30_ArchivageFiscalExercice(string exercice) { Audit(30, "Archivage fiscal d'exercice", exercice); }
        public void Audit90_DefautIntegrite(string detail) { Audit(90, "Défaut d'intégrité", detail); }

        public void Audit270_ModificationParametre(string parametre, string avant, string apres, string commentaire = null)
        {
            // ("TVA", "5", "10", "arrondi") gives TVA : «5» -> «10» (arrondi); with no comment,
            // the parenthesis is left out.
            Audit(270, "Modification de paramètre", string.Format("{0} : «{1}» -> «{2}»{3}", parametre, avant, apres,
                string.IsNullOrEmpty(commentaire) ? "" : " (" + commentaire + ")"));
        }

        public void Audit410_ChangementAffectantMandataire(string objet, string avant, string apres)
        {
            Audit(410, "Changement affectant le mandataire", string.Format("{0} : «{1}» -> «{2}»", objet, avant, apres));
        }

        public void AuditFonctionEditeur(FonctionEditeurAuditNF525 fonction, string detail)
        {
            Audit("EDITEUR", EnumDescription.ReturnDescription(fonction), detail);
        }
    }
}
