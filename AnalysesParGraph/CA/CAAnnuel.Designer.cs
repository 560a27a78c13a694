namespace AnalysesParGraph.CA
{
    partial class CAAnnuel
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "CAAnnuel";
            this.Size = new System.Drawing.Size(1444, 744);
            this.ResumeLayout(false);
        }
    }
}
