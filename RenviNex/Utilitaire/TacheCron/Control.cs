namespace RenviNex.Utilitaire.TacheCron
{
    public class CronArgsCtrlRep: TemplateObjet.SerializableXml<CronArgsCtrlRep>
    {

        /// <summary>
        /// Values are implicit, from 0 to 5, in declaration order. Inserting or reordering members
        /// changes the value of every later member wherever it is handled as an int. The
        /// Description texts are the labels shown for each member.
        /// </summary>
        public enum TypeCtrlRep : int
        {
            /// <summary>Arrêter l'envoi des données vers le service superviseur</summary>
            [System.ComponentModel.Description("Arrêter l'envoi des données vers le service superviseur")]
            PauseUpload,
            /// <summary>Reprendre l'envoi des données vers le service superviseur</summary>
            [System.ComponentModel.Description("Reprendre l'envoi des données vers le service superviseur")]
            ResumeUpload ,
            /// <summary>Arrêter la réception des données depuis le service superviseur</summary>
            [System.ComponentModel.Description("Arrêter la réception des données depuis le service superviseur")]
            PauseDownload,
            /// <summary>Reprendre la réception des données depuis le service superviseur</summary>
            [System.ComponentModel.Description("Reprendre la réception des données depuis le service superviseur")]
            ResumeDownload,
            /// <summary>Arrêter l'envoi vers, et la réception des données depuis, le service superviseur</summary>
            [System.ComponentModel.Description("Arrêter l'envoi vers, et la réception des données depuis, le service superviseur")]
            PauseUploadAndDownload,
            /// <summary>Reprendre l'envoi vers, et la réception des données depuis, le service superviseur</summary>
            [System.ComponentModel.Description("Reprendre l'envoi vers, et la réception des données depuis, le service superviseur")]
            ResumeUploadAndDownload,
        }

        /// <summary>
        /// By default both directions are resumed.
        /// </summary>
        public TypeCtrlRep TypeCtrl = TypeCtrlRep.ResumeUploadAndDownload;

    }

    public class CronArgsMessage: TemplateObjet.SerializableXml<CronArgsMessage>
    {
        public bool SendToAllNetwork = false;
        public string Message = "";
    }

}
