/*
 * Implements the block-input contract for a block with no visible content of its own. Lifecycle
 * calls are passed on as events to whoever subscribes, and the save hooks are overridable
 * defaults. OnEvMetierInit has to run first: it fetches the business-object provider from the
 * parent BlockSaisies, and the Metier property later casts that provider's object to T. The UI
 * members report a block that is hidden, unfocused and consumes no keys.
 */
using System;
using System.Windows.Forms;
using RepMetier.MetierArticle;
using RepMetier;
using System.ComponentModel;
using TemplateObjet;
using RenviNex;
using RenviNex.Replication;
using TemplateRecord.Block;

namespace TemplateRecord.Block
{
    public class ActionSimple<T> : IBlockSaisie<T> where T : CMetier
    {
        protected BlockSaisies Parent;
        /// <summary>
        /// Stays null until OnEvMetierInit runs, so reading Metier before that call fails.
        /// </summary>
        protected IGetMetier _GetMetier;



        /// <summary>
        /// Casts on every read, so the parent's business object must be a T or the cast throws.
        /// </summary>
        public T Metier
        {
            get { return (T)_GetMetier.Metier; }
        }

        [Browsable(true)]
        [DefaultValue("")]
        [Description("Remouve panel")]
        [Category("VBlockSaisie")]
        public event EventHandler EvRemouvePanel;
        /// <summary>
        /// Both arguments are ignored; removal is left entirely to EvRemouvePanel subscribers.
        /// </summary>
        public void RemoveBlockControl(BlockSaisies Parent, Control Control)
        {
            if (EvRemouvePanel != null) EvRemouvePanel(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only keeps the parent; the control argument is not used.
        /// </summary>
        public void AddBlockControl(BlockSaisies Parent, Control Control)
        {
            this.Parent = Parent;

        }

        public Control ControlBlock
        {
            // A new empty Control is built on each read, so two reads never return the same
            // instance.
            get { return new Control(); }
        }

        public event EventHandler EvReAffectation;
        public event EventHandler EvActionBouton;
        /// <summary>
        /// Returns true only when at least one handler was attached and invoked, letting the caller
        /// fall back to its own action otherwise.
        /// </summary>
        public bool OnEvActionBouton()
        {
            if (EvActionBouton != null)
            {
                EvActionBouton(this, EventArgs.Empty);
                return true;
            }
            return false;
        }
        public void OnEvReAffectation()
        {
            if (EvReAffectation != null) EvReAffectation(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgData> EvMetierInit;
        public void OnEvMetierInit(BlockSaisies Parent)
        {
            // The provider is taken from the parent before raising the event, so handlers can
            // already read Metier.
            _GetMetier = Parent.GetMetier();
            if (EvMetierInit != null) EvMetierInit(this, new EventArgData(Parent.Data));
        }

        public event EventHandler<EventArgParametreIBlock> EvParametre;
        public void OnEvParametre(BlockParametre.ParametreIBlock pb)
        {
            if (EvParametre != null) EvParametre(this, new EventArgParametreIBlock(pb));
        }
        public event EventHandler<EventArgBoutonAction> EvBoutonAction;
        public void OnEvBoutonAction(EventArgBoutonAction EventArgBoutonAction)
        {
            if (EvBoutonAction != null) EvBoutonAction(this, EventArgBoutonAction);
        }

        public bool CheckData()
        {
            return false;
        }

        /// <summary>
        /// The default performs no save and returns false; subclasses override it to do the actual
        /// work.
        /// </summary>
        public virtual bool ActionEnregistrement(ProgressTraitment ProgressTraitment, object[] Options)
        {
            return false;
        }
        /// <summary>
        /// Retourc true si traitement cancellé!!
        /// </summary>
        public virtual bool AvantEnregistrement(out object[] Options)
        {
            // An empty array rather than null, so later steps can read Options without a null
            // check.
            Options = new object[] { };
            // False means not cancelled, so by default saving goes on.
            return false;
        }

        /// <summary>
        /// Retourc true si traitement cancellé!!
        /// </summary>
        public virtual bool ApresEnregistrement(object[] Options)
        {
            return false;
        }


        public void SetTaille(Control Control, int Correction)
        {
        }

        /// <summary>
        /// Never consumes a key, so the caller keeps routing it.
        /// </summary>
        public bool OnProcessCmdKeyInterne(ref Message msg, Keys keyData)
        {
            return false;
        }
        /// <summary>
        /// Always false, so key routing that checks Visible first, as FormBlock.ProcessCmdKey does,
        /// skips this block.
        /// </summary>
        public bool Visible
        {
            get
            {
                return false;
            }
        }

        public bool ContainsFocus
        {
            get
            {
                return false;
            }
        }
    }
}
