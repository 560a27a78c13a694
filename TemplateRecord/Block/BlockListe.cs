/*
 * A user control that shows a caption label above a Browse grid and serves as a list block through
 * IBlockListe. Nom reads and writes only the label's text, while visibility and focus come from
 * the control itself. The grid is anchored on all four sides, so it resizes with the block.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ZalvarenControl;
using Browse;
using Listes;
using System.Drawing;

namespace TemplateRecord.Block
{
    public class BlockListe : VBlockSaisie, IBlockListe
    {
        private System.ComponentModel.IContainer components = null;
        private VLabel vName;
        public Browse.Browse browseListe;

        public BlockListe()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit implementation, so callers holding the interface get base.Visible.
        /// </summary>
        bool IBlockSaisie.Visible
        {
            get
            {
                return base.Visible;
            }
        }

        bool IBlockSaisie.ContainsFocus
        {
            get
            {
                return this.ContainsFocus;
            }
        }

        /// <summary>
        /// The name is not stored anywhere else, so reading Nom returns whatever the label
        /// currently shows.
        /// </summary>
        public string Nom
        {
            get
            {
                return vName.Text;
            }
            set
            {
                vName.Text = value;
            }
        }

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
            this.browseListe = new Browse.Browse();
            this.vName = new VLabel();
            this.SuspendLayout();
            // 
            // browseListe
            // 
            this.browseListe.ActiveLecture = false;
            this.browseListe.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.browseListe.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
            this.browseListe.BackColor_ligne2 = SystemColors.Window;
            this.browseListe.BClone = null;
            this.browseListe.BCreer = null;
            this.browseListe.BLien = null;
            this.browseListe.BModifier = null;
            this.browseListe.BSelect = null;
            this.browseListe.BSupprimer = null;
            this.browseListe.ColorDisable = SystemColors.GrayText;
            this.browseListe.ColorFondTotal = SystemColors.Window;
            this.browseListe.ColorGrille = Color.LightGray;
            this.browseListe.ColorPreSelectFond = Color.FromArgb(233, 242, 250);
            this.browseListe.ColorSelectContour = SystemColors.Highlight;
            this.browseListe.ColorSelectFond = Color.FromArgb(189, 219, 248);
            this.browseListe.ColorTotal = SystemColors.WindowText;
            this.browseListe.ForeColor_ligne1 = SystemColors.WindowText;
            this.browseListe.ForeColor_ligne2 = SystemColors.WindowText;
            this.browseListe.GuidBrowse = "{9E2D594C-85C0-47FE-ABCC-1FFB4DB396CD}";
            this.browseListe.LigneTotal = true;
            this.browseListe.LinkedTabForms = null;
            this.browseListe.Location = new Point(0, 26);
            this.browseListe.Name = "browseListe";
            this.browseListe.SelectNiveauTree = 0;
            this.browseListe.Size = new Size(584, 185);
            this.browseListe.SQLLien = "";
            this.browseListe.SupportLocalization = false;
            this.browseListe.TabIndex = 0;
            this.browseListe.TailleHeader = 20;
            this.browseListe.Tailleligne = 4;
            this.browseListe.TailleSupHeader = 20;
            this.browseListe.Text = "browse1";
            this.browseListe.TreeColumn = null;
            this.browseListe.TypeFormSaisie = "";
            // 
            // vName
            // 
            this.vName.AutoSize = true;
            this.vName.BackColor = SystemColors.Control;
            this.vName.Location = new Point(0, 6);
            this.vName.Name = "vName";
            this.vName.Size = new Size(0, 13);
            this.vName.TabIndex = 4;
            // 
            // BlockListe
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.vName);
            this.Controls.Add(this.browseListe);
            this.Name = "BlockListe";
            this.Size = new Size(584, 211);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
