namespace Mailing
{
    partial class SaisieSMS
    {
        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>

        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vGestion = new ZalvarenControl.VButton();
            this.vExportation = new ZalvarenControl.VButton();
            this.vSauvegard = new ZalvarenControl.VButton();
            this.vTooltip1 = new ZalvarenControl.VTooltip();
            this.SuspendLayout();
            // 
            // vGestion
            // 
            this.vGestion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vGestion.IconSize = 32;
            this.vGestion.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vGestion.ImageFromIconPack = "Traitement";
            this.vGestion.Location = new System.Drawing.Point(212, 405);
            this.vGestion.MultiLineLabel = true;
            this.vGestion.Name = "vGestion";
            this.vGestion.Size = new System.Drawing.Size(128, 23);
            this.vGestion.TabIndex = 12;
            this.vGestion.Text = "Gestion des SMS";
            this.vTooltip1.SetToolTip(this.vGestion, "Panneau de gestion des campagnes de SMS");
            this.vGestion.UseVisualStyleBackColor = true;
            this.vGestion.Click += new System.EventHandler(this.vGestion_Click);
            // 
            // vExportation
            // 
            this.vExportation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vExportation.IconSize = 32;
            this.vExportation.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vExportation.ImageFromIconPack = "FlecheUp";
            this.vExportation.Location = new System.Drawing.Point(0, 405);
            this.vExportation.MultiLineLabel = true;
            this.vExportation.Name = "vExportation";
            this.vExportation.Size = new System.Drawing.Size(100, 23);
            this.vExportation.TabIndex = 11;
            this.vExportation.Text = "Envoyer";
            this.vTooltip1.SetToolTip(this.vExportation, "Envoie les SMS");
            this.vExportation.UseVisualStyleBackColor = true;
            this.vExportation.Click += new System.EventHandler(this.vExportation_Click);
            // 
            // vSauvegard
            // 
            this.vSauvegard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vSauvegard.IconSize = 32;
            this.vSauvegard.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vSauvegard.ImageFromIconPack = "Appliquer";
            this.vSauvegard.Location = new System.Drawing.Point(106, 405);
            this.vSauvegard.MultiLineLabel = true;
            this.vSauvegard.Name = "vSauvegard";
            this.vSauvegard.Size = new System.Drawing.Size(100, 23);
            this.vSauvegard.TabIndex = 13;
            this.vSauvegard.Text = "Sauver texte";
            this.vTooltip1.SetToolTip(this.vSauvegard, "Sauvegarde le texte du SMS");
            this.vSauvegard.UseVisualStyleBackColor = true;
            this.vSauvegard.Click += new System.EventHandler(this.vSauvegard_Click);
            // 
            // vTooltip1
            // 
            this.vTooltip1.AutoPopDelay = 5000;
            this.vTooltip1.ToolTipTitle = "";
            this.vTooltip1.UseAnimation = true;
            // 
            // SaisieSMS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vSauvegard);
            this.Controls.Add(this.vGestion);
            this.Controls.Add(this.vExportation);
            this.Name = "SaisieSMS";
            this.vTooltip1.SetToolTip(this, "");
            this.Controls.SetChildIndex(this.vExportation, 0);
            this.Controls.SetChildIndex(this.vGestion, 0);
            this.Controls.SetChildIndex(this.vSauvegard, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private ZalvarenControl.VButton vGestion;
        private ZalvarenControl.VButton vExportation;
        private ZalvarenControl.VButton vSauvegard;
        private ZalvarenControl.VTooltip vTooltip1;
    }
}
