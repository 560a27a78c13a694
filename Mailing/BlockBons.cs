/*
 * Hosts one bon-generation control that fills the whole block, and connects it to the mailing
 * business object that the base block supplies. The base block's events pass the mailing to the
 * control, refresh the control on reassignment and choose the button action. Validation goes to
 * the control's CheckData. Saving goes to the mailing's CalculBons.
 */
using Browse;
using Listes;
using LoadResources;
using LienSGBDM;
using ralrifen_GestionStock.Metier.Client;
using RenviNex;
using System.Windows.Forms;
using System.Drawing;
using TemplateObjet;
using TemplateRecord.Block;

namespace Mailing
{
    public class BlockBons : VBlockSaisie, IBlockSaisie<MetierMailing>
    {
        /// <summary>
        ///     The required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private GenerationBon generationBon1;

        public BlockBons()
        {
            InitializeComponent();
            // When the business object is initialised, hand the mailing to the control so its
            // settings follow the current mailing.
            EvMetierInit += (sender, e) => generationBon1.SetMailingParams(Metier);
            // Reassignment can change the mailing, so the control's display is refreshed each
            // time.
            EvReAffectation += (sender, e) => generationBon1.RefreshBonUi();
            // Every button action request gets Action1.
            EvBoutonAction += (sender, e) => e.BoutonAction = BoutonAction.Action1;
        }

        /// <summary>
        /// Explicit cast of the base block's business object; a non-null object that is not a
        /// MetierMailing throws InvalidCastException.
        /// </summary>
        public MetierMailing Metier => (MetierMailing)_GetMetier.Metier;

        public override bool CheckData()
        {
            return generationBon1.CheckData();
        }

        public override bool ActionEnregistrement(ProgressTraitment ProgressTraitment, object[] Options)
        {
            // Computes the bons through a front-end context that wraps the supplied progress
            // object, then returns true unconditionally.
            Metier.CalculBons(new ContexteFrontEnd(ProgressTraitment));
            return true;
        }

        public override bool AvantEnregistrement(out object[] Options)
        {
            return base.AvantEnregistrement(out Options);
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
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
            this.generationBon1 = new Mailing.GenerationBon();
            this.SuspendLayout();
            // 
            // generationBon1
            // 
            this.generationBon1.BackColor = System.Drawing.SystemColors.Control;
            this.generationBon1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.generationBon1.Location = new System.Drawing.Point(0, 0);
            this.generationBon1.Name = "generationBon1";
            this.generationBon1.Size = new System.Drawing.Size(810, 563);
            this.generationBon1.TabIndex = 6;
            // 
            // BlockBons
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.generationBon1);
            this.Name = "BlockBons";
            this.Size = new System.Drawing.Size(810, 563);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
