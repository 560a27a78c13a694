/*
 * Base user control for an input block, with neutral defaults that subclasses override. It docks
 * itself to fill a host control, sizes its height from the host's client height, and turns each of
 * the host's OnEv... calls into the matching event for subscribers. OnEvMetierInit stores the
 * window's business-object provider before raising EvMetierInit, so handlers and subclasses can
 * reach it. The save steps default to valid data, no cancellation and empty options, and
 * ActionEnregistrement and ApresEnregistrement return false.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TemplateObjet;
using ZalvarenControl;

namespace TemplateRecord.Block
{
    // Bloc de saisie visuel : un contrôle utilisateur qui s'affiche dans BlockSaisies et prend part à l'enregistrement.
    public class VBlockSaisie : VUserControl, IBlockSaisie
    {
        /// <summary>
        /// Set from Parent.GetMetier() in OnEvMetierInit; it stays null until that call.
        /// </summary>
        protected IGetMetier _GetMetier;

        [Category("VBlockSaisie")] public event EventHandler EvReAffectation;
        [Category("VBlockSaisie")] public event EventHandler EvActionBouton;
        [Category("VBlockSaisie")] public event EventHandler<EventArgData> EvMetierInit;
        [Category("VBlockSaisie")] public event EventHandler<EventArgParametreIBlock> EvParametre;
        [Category("VBlockSaisie")] public event EventHandler<EventArgBoutonAction> EvBoutonAction;
        [Category("VBlockSaisie")] public event EventHandler EvRemouvePanel;

        public Control ControlBlock
        {
            get { return this; }
        }

        /// <summary>
        /// Fill docking makes the block take the whole client area of Control; Parent is not used
        /// here.
        /// </summary>
        public virtual void AddBlockControl(BlockSaisies Parent, Control Control)
        {
            Dock = DockStyle.Fill;
            Control.Controls.Add(this);
        }

        public virtual void RemoveBlockControl(BlockSaisies Parent, Control Control)
        {
            // The event is raised before removal, so handlers still find the block inside Control.
            EvRemouvePanel?.Invoke(this, EventArgs.Empty);
            Control.Controls.Remove(this);
        }

        public virtual void SetTaille(Control Control, int Correction)
        {
            // Math.Max keeps the height from going negative: with ClientSize.Height 30 and
            // Correction 50 the height becomes 0, not -20.
            Height = Math.Max(0, Control.ClientSize.Height - Correction);
        }

        public virtual bool OnProcessCmdKeyInterne(ref Message msg, Keys keyData)
        {
            // No key is handled by default; false lets the caller go on processing it.
            return false;
        }

        public void OnEvReAffectation()
        {
            EvReAffectation?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The result tells the caller whether any handler took the button action; with no
        /// subscriber nothing is raised and false comes back.
        /// </summary>
        public bool OnEvActionBouton()
        {
            if (EvActionBouton == null)
                return false;
            EvActionBouton(this, EventArgs.Empty);
            return true;
        }

        public void OnEvMetierInit(BlockSaisies Parent)
        {
            _GetMetier = Parent.GetMetier();
            EvMetierInit?.Invoke(this, new EventArgData(Parent.Data));
        }

        public void OnEvParametre(BlockParametre.ParametreIBlock pb)
        {
            EvParametre?.Invoke(this, new EventArgParametreIBlock(pb));
        }

        public void OnEvBoutonAction(EventArgBoutonAction EventArgBoutonAction)
        {
            EvBoutonAction?.Invoke(this, EventArgBoutonAction);
        }

        public virtual bool CheckData()
        {
            return true;
        }

        public virtual bool AvantEnregistrement(out object[] Options)
        {
            // False lets the save go on, and callers receive an empty array rather than null as
            // Options.
            Options = new object[0];
            return false;
        }

        public virtual bool ActionEnregistrement(ProgressTraitment ProgressTraitment, object[] Options)
        {
            return false;
        }

        public virtual bool ApresEnregistrement(object[] Options)
        {
            return false;
        }
    }
}
