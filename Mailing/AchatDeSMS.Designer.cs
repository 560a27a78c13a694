namespace Mailing
{
    partial class AchatDeSMS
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
            this.vAcheterSMS = new ZalvarenControl.VButton();
            this.vLabelCredit = new ZalvarenControl.VLabel();
            this.vTimer1 = new ZalvarenControl.VTimer();
            this.SuspendLayout();
            // 
            // vAcheterSMS
            // 
            this.vAcheterSMS.Dock = System.Windows.Forms.DockStyle.Right;
            this.vAcheterSMS.IconSize = 32;
            this.vAcheterSMS.ImageFromIconPack = null;
            this.vAcheterSMS.Location = new System.Drawing.Point(293, 0);
            this.vAcheterSMS.MultiLineLabel = true;
            this.vAcheterSMS.Name = "vAcheterSMS";
            this.vAcheterSMS.Size = new System.Drawing.Size(112, 23);
            this.vAcheterSMS.TabIndex = 9;
            this.vAcheterSMS.Text = "Acheter des points SMS prémiums";
            this.vAcheterSMS.UseVisualStyleBackColor = true;
            this.vAcheterSMS.Click += new System.EventHandler(this.vAcheterSMS_Click);
            // 
            // vLabelCredit
            // 
            this.vLabelCredit.AutoEllipsis = true;
            this.vLabelCredit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vLabelCredit.Location = new System.Drawing.Point(0, 0);
            this.vLabelCredit.Name = "vLabelCredit";
            this.vLabelCredit.Size = new System.Drawing.Size(293, 23);
            this.vLabelCredit.TabIndex = 10;
            this.vLabelCredit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vTimer1
            // 
            this.vTimer1.Enabled = true;
            this.vTimer1.Interval = 30000;
            this.vTimer1.Tick += new System.EventHandler(this.vTimer1_Tick);
            // 
            // AchatDeSMS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vLabelCredit);
            this.Controls.Add(this.vAcheterSMS);
            this.Name = "AchatDeSMS";
            this.Size = new System.Drawing.Size(405, 23);
            this.Load += new System.EventHandler(this.AchatDeSMS_Load);
            this.ResumeLayout(false);

        }

        private ZalvarenControl.VButton vAcheterSMS;
        private ZalvarenControl.VLabel vLabelCredit;
        private ZalvarenControl.VTimer vTimer1;
    }
}
