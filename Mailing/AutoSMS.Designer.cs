namespace Mailing
{
    partial class AutoSMS
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.vGroupBox1 = new ZalvarenControl.VGroupBox();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.vRadioDate3 = new ZalvarenControl.VRadioButton();
            this.vLabel1 = new System.Windows.Forms.Label();
            this.vRadioDate2 = new ZalvarenControl.VRadioButton();
            this.vRadioDate1 = new ZalvarenControl.VRadioButton();
            this.vRadioSeul = new ZalvarenControl.VRadioButton();
            this.vTabControl1 = new ZalvarenControl.VTabControl();
            this.vTabPage1 = new ZalvarenControl.VTabPage();
            this.vCheckAutoSMS = new ZalvarenControl.VCheckBox();
            this.controlListTypeEnvoi = new AvControl.ControlListSansOrdre();
            this.vLabel3 = new ZalvarenControl.VLabel();
            this.selectClient1 = new SelectClient();
            this.vTabPage2 = new ZalvarenControl.VTabPage();
            this.generationBon1 = new GenerationBon();
            this.vTabPage3 = new ZalvarenControl.VTabPage();
            this.saisieSMS1 = new vSaisieSMS();
            this.vGroupBox1.SuspendLayout();
            this.vTabControl1.SuspendLayout();
            this.vTabPage1.SuspendLayout();
            this.vTabPage2.SuspendLayout();
            this.vTabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // vGroupBox1
            // 
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vLabel2);
            this.vGroupBox1.Controls.Add(this.vRadioDate3);
            this.vGroupBox1.Controls.Add(this.vLabel1);
            this.vGroupBox1.Controls.Add(this.vRadioDate2);
            this.vGroupBox1.Controls.Add(this.vRadioDate1);
            this.vGroupBox1.Controls.Add(this.vRadioSeul);
            this.vGroupBox1.Location = new System.Drawing.Point(0, 3);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.Size = new System.Drawing.Size(381, 116);
            this.vGroupBox1.TabIndex = 0;
            this.vGroupBox1.TabStop = false;
            // 
            // vLabel2
            // 
            this.vLabel2.Location = new System.Drawing.Point(192, 22);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(188, 83);
            this.vLabel2.TabIndex = 5;
            this.vLabel2.Text = "La tâche créera un mailing par jour entre deux exécutions";
            // 
            // vRadioDate3
            // 
            this.vRadioDate3.AutoSize = true;
            this.vRadioDate3.Location = new System.Drawing.Point(6, 88);
            this.vRadioDate3.Name = "vRadioDate3";
            this.vRadioDate3.Size = new System.Drawing.Size(127, 17);
            this.vRadioDate3.TabIndex = 4;
            this.vRadioDate3.TabStop = true;
            this.vRadioDate3.Text = "Événement 2 + Filtres";
            this.vRadioDate3.UseVisualStyleBackColor = true;
            // 
            // vLabel1
            // 
            this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel1.Location = new System.Drawing.Point(152, 42);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(34, 63);
            this.vLabel1.TabIndex = 4;
            this.vLabel1.Text = "}";
            // 
            // vRadioDate2
            // 
            this.vRadioDate2.AutoSize = true;
            this.vRadioDate2.Location = new System.Drawing.Point(6, 65);
            this.vRadioDate2.Name = "vRadioDate2";
            this.vRadioDate2.Size = new System.Drawing.Size(127, 17);
            this.vRadioDate2.TabIndex = 3;
            this.vRadioDate2.TabStop = true;
            this.vRadioDate2.Text = "Événement 1 + Filtres";
            this.vRadioDate2.UseVisualStyleBackColor = true;
            // 
            // vRadioDate1
            // 
            this.vRadioDate1.AutoSize = true;
            this.vRadioDate1.Location = new System.Drawing.Point(6, 42);
            this.vRadioDate1.Name = "vRadioDate1";
            this.vRadioDate1.Size = new System.Drawing.Size(122, 17);
            this.vRadioDate1.TabIndex = 2;
            this.vRadioDate1.TabStop = true;
            this.vRadioDate1.Text = "Anniversaire + Filtres";
            this.vRadioDate1.UseVisualStyleBackColor = true;
            // 
            // vRadioSeul
            // 
            this.vRadioSeul.AutoSize = true;
            this.vRadioSeul.Location = new System.Drawing.Point(6, 19);
            this.vRadioSeul.Name = "vRadioSeul";
            this.vRadioSeul.Size = new System.Drawing.Size(121, 17);
            this.vRadioSeul.TabIndex = 1;
            this.vRadioSeul.TabStop = true;
            this.vRadioSeul.Text = "Seulement les Filtres";
            this.vRadioSeul.UseVisualStyleBackColor = true;
            // 
            // vTabControl1
            // 
            this.vTabControl1.Controls.Add(this.vTabPage1);
            this.vTabControl1.Controls.Add(this.vTabPage2);
            this.vTabControl1.Controls.Add(this.vTabPage3);
            this.vTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vTabControl1.Location = new System.Drawing.Point(0, 0);
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.Size = new System.Drawing.Size(834, 493);
            this.vTabControl1.TabIndex = 6;
            // 
            // vTabPage1
            // 
            this.vTabPage1.Controls.Add(this.vCheckAutoSMS);
            this.vTabPage1.Controls.Add(this.controlListTypeEnvoi);
            this.vTabPage1.Controls.Add(this.vLabel3);
            this.vTabPage1.Controls.Add(this.vGroupBox1);
            this.vTabPage1.Controls.Add(this.selectClient1);
            this.vTabPage1.Location = new System.Drawing.Point(4, 22);
            this.vTabPage1.Name = "vTabPage1";
            this.vTabPage1.Size = new System.Drawing.Size(826, 467);
            this.vTabPage1.TabIndex = 0;
            this.vTabPage1.Text = "Sélection ?";
            // 
            // vCheckAutoSMS
            // 
            this.vCheckAutoSMS.AutoSize = true;
            this.vCheckAutoSMS.ImageFromIconPack = null;
            this.vCheckAutoSMS.Location = new System.Drawing.Point(110, 363);
            this.vCheckAutoSMS.Name = "vCheckAutoSMS";
            this.vCheckAutoSMS.Size = new System.Drawing.Size(182, 17);
            this.vCheckAutoSMS.TabIndex = 8;
            this.vCheckAutoSMS.Text = "Poster automatiquement les SMS";
            this.vCheckAutoSMS.UseVisualStyleBackColor = false;
            // 
            // controlListTypeEnvoi
            // 
            this.controlListTypeEnvoi.BackColor = System.Drawing.SystemColors.Control;
            this.controlListTypeEnvoi.Location = new System.Drawing.Point(110, 125);
            this.controlListTypeEnvoi.MinimumSize = new System.Drawing.Size(0, 104);
            this.controlListTypeEnvoi.Name = "controlListTypeEnvoi";
            this.controlListTypeEnvoi.RawValue = new object[0];
            this.controlListTypeEnvoi.Size = new System.Drawing.Size(270, 232);
            this.controlListTypeEnvoi.TabIndex = 7;
            this.controlListTypeEnvoi.Title = "";
            this.controlListTypeEnvoi.Value = "";
            // 
            // vLabel3
            // 
            this.vLabel3.AutoSize = true;
            this.vLabel3.Location = new System.Drawing.Point(3, 122);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(82, 13);
            this.vLabel3.TabIndex = 6;
            this.vLabel3.Text = "Envoi prévu par";
            // 
            // selectClient1
            // 
            this.selectClient1.BackColor = System.Drawing.SystemColors.Control;
            this.selectClient1.Dock = System.Windows.Forms.DockStyle.Right;
            this.selectClient1.Location = new System.Drawing.Point(387, 0);
            this.selectClient1.Name = "selectClient1";
            this.selectClient1.Size = new System.Drawing.Size(439, 467);
            this.selectClient1.TabIndex = 5;
            // 
            // vTabPage2
            // 
            this.vTabPage2.Controls.Add(this.generationBon1);
            this.vTabPage2.Location = new System.Drawing.Point(4, 22);
            this.vTabPage2.Name = "vTabPage2";
            this.vTabPage2.Size = new System.Drawing.Size(826, 467);
            this.vTabPage2.TabIndex = 1;
            this.vTabPage2.Text = "Bons";
            // 
            // generationBon1
            // 
            this.generationBon1.BackColor = System.Drawing.SystemColors.Control;
            this.generationBon1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.generationBon1.Location = new System.Drawing.Point(0, 0);
            this.generationBon1.Name = "generationBon1";
            this.generationBon1.Size = new System.Drawing.Size(826, 467);
            this.generationBon1.TabIndex = 0;
            // 
            // vTabPage3
            // 
            this.vTabPage3.Controls.Add(this.saisieSMS1);
            this.vTabPage3.Location = new System.Drawing.Point(4, 22);
            this.vTabPage3.Name = "vTabPage3";
            this.vTabPage3.Size = new System.Drawing.Size(826, 467);
            this.vTabPage3.TabIndex = 2;
            this.vTabPage3.Text = "Texte du SMS";
            // 
            // saisieSMS1
            // 
            this.saisieSMS1.BackColor = System.Drawing.SystemColors.Control;
            this.saisieSMS1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.saisieSMS1.Location = new System.Drawing.Point(0, 0);
            this.saisieSMS1.Name = "saisieSMS1";
            this.saisieSMS1.Size = new System.Drawing.Size(826, 467);
            this.saisieSMS1.SmsMessage = "";
            this.saisieSMS1.TabIndex = 0;
            // 
            // AutoSMS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vTabControl1);
            this.MinimumSize = new System.Drawing.Size(834, 493);
            this.Name = "AutoSMS";
            this.Size = new System.Drawing.Size(834, 493);
            this.vGroupBox1.ResumeLayout(false);
            this.vGroupBox1.PerformLayout();
            this.vTabControl1.ResumeLayout(false);
            this.vTabPage1.ResumeLayout(false);
            this.vTabPage1.PerformLayout();
            this.vTabPage2.ResumeLayout(false);
            this.vTabPage3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private ZalvarenControl.VGroupBox vGroupBox1;
        private ZalvarenControl.VRadioButton vRadioDate2;
        private ZalvarenControl.VRadioButton vRadioDate1;
        private ZalvarenControl.VRadioButton vRadioSeul;
        private ZalvarenControl.VRadioButton vRadioDate3;
        private SelectClient selectClient1;
        private System.Windows.Forms.Label vLabel1;
        private ZalvarenControl.VLabel vLabel2;
        private ZalvarenControl.VTabControl vTabControl1;
        private ZalvarenControl.VTabPage vTabPage1;
        private ZalvarenControl.VTabPage vTabPage2;
        private ZalvarenControl.VTabPage vTabPage3;
        private vSaisieSMS saisieSMS1;
        private GenerationBon generationBon1;
        private ZalvarenControl.VLabel vLabel3;
        private AvControl.ControlListSansOrdre controlListTypeEnvoi;
        private ZalvarenControl.VCheckBox vCheckAutoSMS;
    }
}
