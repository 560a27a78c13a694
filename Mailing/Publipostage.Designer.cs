namespace Mailing
{
    partial class Publipostage
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerInfo)).BeginInit();
            this.vSplitContainerInfo.Panel1.SuspendLayout();
            this.vSplitContainerInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // BlockSaisies
            // 
            this.BlockSaisies.Size = new System.Drawing.Size(1008, 661);
            this.vToolTip.SetToolTip(this.BlockSaisies, "");
            this.vToolTip.SetToolTip(this.vSplitContainerInfo.Panel1, "");
            this.vToolTip.SetToolTip(this.vSplitContainerInfo.Panel2, "");
            this.vSplitContainerInfo.Size = new System.Drawing.Size(1008, 661);
            this.vToolTip.SetToolTip(this.vSplitContainerInfo, "");
            // 
            // Publipostage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 661);
            this.Name = "Publipostage";
            this.Text = "Publipostage";
            this.vToolTip.SetToolTip(this, "");
            this.vSplitContainerInfo.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerInfo)).EndInit();
            this.vSplitContainerInfo.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
