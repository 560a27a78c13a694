namespace Mailing
{
    partial class vSaisieSMS
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.vButtonInsertBalise = new ZalvarenControl.VButton();
            this.vLabelInsert = new ZalvarenControl.VLabel();
            this.vComboBoxBalise = new ZalvarenControl.VComboBox();
            this.vLabelNbMsg = new ZalvarenControl.VLabel();
            this.vTextBoxSMS = new ZalvarenControl.VTextBox();
            this.achatDeSMS1 = new Mailing.AchatDeSMS();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.SuspendLayout();
            // 
            // vButtonInsertBalise
            // 
            this.vButtonInsertBalise.IconSize = 32;
            this.vButtonInsertBalise.ImageFromIconPack = null;
            this.vButtonInsertBalise.Location = new System.Drawing.Point(302, 4);
            this.vButtonInsertBalise.MultiLineLabel = true;
            this.vButtonInsertBalise.Name = "vButtonInsertBalise";
            this.vButtonInsertBalise.Size = new System.Drawing.Size(63, 23);
            this.vButtonInsertBalise.TabIndex = 4;
            this.vButtonInsertBalise.Text = "Insérer";
            this.vButtonInsertBalise.UseVisualStyleBackColor = true;
            this.vButtonInsertBalise.Click += new System.EventHandler(this.vButtonInsertBalise_Click);
            // 
            // vLabelInsert
            // 
            this.vLabelInsert.AutoSize = true;
            this.vLabelInsert.Location = new System.Drawing.Point(-3, 10);
            this.vLabelInsert.Name = "vLabelInsert";
            this.vLabelInsert.Size = new System.Drawing.Size(90, 13);
            this.vLabelInsert.TabIndex = 3;
            this.vLabelInsert.Text = "Insérer une balise";
            // 
            // vComboBoxBalise
            // 
            this.vComboBoxBalise.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.vComboBoxBalise.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vComboBoxBalise.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.vComboBoxBalise.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.vComboBoxBalise.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vComboBoxBalise.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vComboBoxBalise.FormattingEnabled = true;
            this.vComboBoxBalise.Location = new System.Drawing.Point(93, 6);
            this.vComboBoxBalise.Name = "vComboBoxBalise";
            this.vComboBoxBalise.Size = new System.Drawing.Size(203, 21);
            this.vComboBoxBalise.Sorted = true;
            this.vComboBoxBalise.TabIndex = 2;
            this.vComboBoxBalise.SelectedIndexChanged += new System.EventHandler(this.vComboBox1_SelectedIndexChanged);
            // 
            // vLabelNbMsg
            // 
            this.vLabelNbMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelNbMsg.Location = new System.Drawing.Point(535, 412);
            this.vLabelNbMsg.Name = "vLabelNbMsg";
            this.vLabelNbMsg.Size = new System.Drawing.Size(100, 16);
            this.vLabelNbMsg.TabIndex = 1;
            this.vLabelNbMsg.Text = "x messages mini";
            this.vLabelNbMsg.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // vTextBoxSMS
            // 
            this.vTextBoxSMS.AcceptsReturn = true;
            this.vTextBoxSMS.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxSMS.ForceColor = false;
            this.vTextBoxSMS.Location = new System.Drawing.Point(0, 74);
            this.vTextBoxSMS.Multiline = true;
            this.vTextBoxSMS.Name = "vTextBoxSMS";
            this.vTextBoxSMS.Size = new System.Drawing.Size(635, 300);
            this.vTextBoxSMS.SupportTransparency = false;
            this.vTextBoxSMS.TabIndex = 0;
            this.vTextBoxSMS.TextInterieur = "";
            this.vTextBoxSMS.TextChanged += new System.EventHandler(this.vTextBoxSMS_TextChanged);
            this.vTextBoxSMS.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.vTextBoxSMS_KeyPress);
            // 
            // achatDeSMS1
            // 
            this.achatDeSMS1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.achatDeSMS1.Location = new System.Drawing.Point(371, 4);
            this.achatDeSMS1.Name = "achatDeSMS1";
            this.achatDeSMS1.Size = new System.Drawing.Size(264, 23);
            this.achatDeSMS1.TabIndex = 7;
            // 
            // vLabel1
            // 
            this.vLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabel1.ColorFix = true;
            this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel1.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vLabel1.Location = new System.Drawing.Point(3, 32);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(629, 39);
            this.vLabel1.TabIndex = 9;
            this.vLabel1.Text = "Attention : même si vous avez renseigné un nom d\'expéditeur, n\'oubliez pas de ra" +
    "ppeler le nom de la boutique dans votre SMS ; l\'expéditeur n\'apparaissant pas s" +
    "ur tous les téléphones.";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel2
            // 
            this.vLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vLabel2.ColorFix = true;
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.Location = new System.Drawing.Point(3, 377);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(632, 23);
            this.vLabel2.TabIndex = 10;
            this.vLabel2.Text = "STOP XXXXX sera ajouté automatiquement à votre message et sera décompté du nombre " +
    "de caractères utilisés.";
            // 
            // vSaisieSMS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vLabel2);
            this.Controls.Add(this.vLabel1);
            this.Controls.Add(this.achatDeSMS1);
            this.Controls.Add(this.vButtonInsertBalise);
            this.Controls.Add(this.vLabelInsert);
            this.Controls.Add(this.vComboBoxBalise);
            this.Controls.Add(this.vLabelNbMsg);
            this.Controls.Add(this.vTextBoxSMS);
            this.Name = "vSaisieSMS";
            this.Size = new System.Drawing.Size(635, 428);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ZalvarenControl.VTextBox vTextBoxSMS;
        private ZalvarenControl.VLabel vLabelNbMsg;
        private ZalvarenControl.VComboBox vComboBoxBalise;
        private ZalvarenControl.VLabel vLabelInsert;
        private ZalvarenControl.VButton vButtonInsertBalise;
        private AchatDeSMS achatDeSMS1;
        private ZalvarenControl.VLabel vLabel1;
        private ZalvarenControl.VLabel vLabel2;
    }
}
