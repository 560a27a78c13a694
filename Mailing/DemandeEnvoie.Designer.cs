namespace Mailing
{
	partial class DemandeEnvoie
	{
		private System.ComponentModel.IContainer components = null;
		private AchatDeSMS achatDeSMS1;
		private ZalvarenControl.VLabel vLabel1;
		private ZalvarenControl.Templates.VButtonTemplate vButtonTemplate1;
		private ZalvarenControl.Templates.VButtonTemplate vButtonTemplate2;
		private ZalvarenControl.Templates.VButtonTemplate vButtonTemplate3;
		private ZalvarenControl.VSeparator vSeparator1;
		private ZalvarenControl.VSeparator vSeparator2;
		private ZalvarenControl.VTextBox vTextBox1;
		private ZalvarenControl.VLabel vLabel2;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.vLabel1 = new ZalvarenControl.VLabel();
			this.vButtonTemplate1 = new ZalvarenControl.Templates.VButtonTemplate();
			this.vButtonTemplate2 = new ZalvarenControl.Templates.VButtonTemplate();
			this.vButtonTemplate3 = new ZalvarenControl.Templates.VButtonTemplate();
			this.achatDeSMS1 = new AchatDeSMS();
			this.vSeparator1 = new ZalvarenControl.VSeparator();
			this.vSeparator2 = new ZalvarenControl.VSeparator();
			this.vTextBox1 = new ZalvarenControl.VTextBox();
			this.vLabel2 = new ZalvarenControl.VLabel();
			this.SuspendLayout();
			// 
			// vLabel1
			// 
			this.vLabel1.Location = new System.Drawing.Point(12, 62);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(379, 89);
			this.vLabel1.TabIndex = 1;
			this.vLabel1.Text = "vLabel1";
			this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.vToolTip.SetToolTip(this.vLabel1, "");
			// 
			// vButtonTemplate1
			// 
			this.vButtonTemplate1.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Fermer;
			this.vButtonTemplate1.Location = new System.Drawing.Point(319, 212);
			this.vButtonTemplate1.Name = "vButtonTemplate1";
			this.vButtonTemplate1.TabIndex = 5;
			this.vToolTip.SetToolTip(this.vButtonTemplate1, "Ferme la fenêtre");
			this.vButtonTemplate1.UseVisualStyleBackColor = true;
			this.vButtonTemplate1.Click += new System.EventHandler(this.vButtonTemplate1_Click);
			// 
			// vButtonTemplate2
			// 
			this.vButtonTemplate2.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Valider;
			this.vButtonTemplate2.Location = new System.Drawing.Point(238, 212);
			this.vButtonTemplate2.Name = "vButtonTemplate2";
			this.vButtonTemplate2.TabIndex = 4;
			this.vToolTip.SetToolTip(this.vButtonTemplate2, "Valide les modifications et ferme la fenêtre");
			this.vButtonTemplate2.UseVisualStyleBackColor = true;
			this.vButtonTemplate2.Click += new System.EventHandler(this.vButtonTemplate2_Click);
			// 
			// vButtonTemplate3
			// 
			this.vButtonTemplate3.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Annuler;
			this.vButtonTemplate3.Location = new System.Drawing.Point(12, 212);
			this.vButtonTemplate3.Name = "vButtonTemplate3";
			this.vButtonTemplate3.TabIndex = 6;
			this.vToolTip.SetToolTip(this.vButtonTemplate3, "Annule la modification des données et revient aux valeurs précédentes");
			this.vButtonTemplate3.UseVisualStyleBackColor = true;
			this.vButtonTemplate3.Click += new System.EventHandler(this.vButtonTemplate3_Click);
			// 
			// achatDeSMS1
			// 
			this.achatDeSMS1.Location = new System.Drawing.Point(12, 12);
			this.achatDeSMS1.Name = "achatDeSMS1";
			this.achatDeSMS1.Size = new System.Drawing.Size(382, 23);
			this.achatDeSMS1.TabIndex = 0;
			this.vToolTip.SetToolTip(this.achatDeSMS1, "");
			// 
			// vSeparator1
			// 
			this.vSeparator1.BackColor = System.Drawing.SystemColors.Control;
			this.vSeparator1.ColorEnd = System.Drawing.SystemColors.Control;
			this.vSeparator1.ColorStart = System.Drawing.SystemColors.Control;
			this.vSeparator1.Location = new System.Drawing.Point(12, 41);
			this.vSeparator1.Name = "vSeparator1";
			this.vSeparator1.Size = new System.Drawing.Size(379, 18);
			this.vSeparator1.TabIndex = 7;
			this.vSeparator1.TabStop = false;
			this.vToolTip.SetToolTip(this.vSeparator1, "");
			// 
			// vSeparator2
			// 
			this.vSeparator2.BackColor = System.Drawing.SystemColors.Control;
			this.vSeparator2.ColorEnd = System.Drawing.SystemColors.Control;
			this.vSeparator2.ColorStart = System.Drawing.SystemColors.Control;
			this.vSeparator2.Location = new System.Drawing.Point(12, 154);
			this.vSeparator2.Name = "vSeparator2";
			this.vSeparator2.Size = new System.Drawing.Size(379, 18);
			this.vSeparator2.TabIndex = 8;
			this.vSeparator2.TabStop = false;
			this.vToolTip.SetToolTip(this.vSeparator2, "");
			// 
			// vTextBox1
			// 
			this.vTextBox1.ForceColor = false;
			this.vTextBox1.Location = new System.Drawing.Point(291, 178);
			this.vTextBox1.Name = "vTextBox1";
			this.vTextBox1.Size = new System.Drawing.Size(100, 20);
			this.vTextBox1.SupportTransparency = false;
			this.vTextBox1.TabIndex = 3;
			this.vTextBox1.TextInterieur = "";
			this.vToolTip.SetToolTip(this.vTextBox1, "");
			// 
			// vLabel2
			// 
			this.vLabel2.AutoSize = true;
			this.vLabel2.Location = new System.Drawing.Point(12, 181);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new System.Drawing.Size(141, 13);
			this.vLabel2.TabIndex = 2;
			this.vLabel2.Text = "Saisir le coût en points SMS prémiums";
			this.vToolTip.SetToolTip(this.vLabel2, "");
			// 
			// DemandeEnvoie
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.vButtonTemplate1;
			this.ClientSize = new System.Drawing.Size(406, 247);
			this.Controls.Add(this.vLabel2);
			this.Controls.Add(this.vTextBox1);
			this.Controls.Add(this.vSeparator2);
			this.Controls.Add(this.vSeparator1);
			this.Controls.Add(this.vButtonTemplate3);
			this.Controls.Add(this.vButtonTemplate2);
			this.Controls.Add(this.vButtonTemplate1);
			this.Controls.Add(this.vLabel1);
			this.Controls.Add(this.achatDeSMS1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DemandeEnvoie";
			this.Text = "Confirmation d'envoi";
			this.vToolTip.SetToolTip(this, "");
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
