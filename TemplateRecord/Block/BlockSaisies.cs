/*
 * Hosts the input blocks for one record and runs their saving. Each ParametreIBlock added gets a
 * button, with option blocks nested below their owner, and clicking a button swaps the block shown
 * in the centre. The calls go BeginUpdate, then AddPanel and SetBlockListe, then EndUpdate, which
 * initialises every block and shows the first one. Enregistre checks all blocks, runs each one's
 * pre-save step, performs the save actions in a background Traitment, then runs the post-save
 * steps and closes the linked form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using ZalvarenControl;
using ZalvarenControl.Block;

namespace TemplateRecord.Block
{
    // Hôte des blocs d'une FormBlock : un bouton par bloc (les blocs d'option en retrait), le bloc choisi au centre,
    // le bloc liste en bas, et l'enregistrement de tous les blocs (contrôle, avant, action en tâche de fond, après).
    public class BlockSaisies : VUserControl
    {
        public object Data;

        private readonly VLabel _Titre = new VLabel { Dock = DockStyle.Top, Height = 28, Font = new System.Drawing.Font("Arial", 12F) };
        private readonly FlowLayoutPanel _Boutons = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 220, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        private readonly VPanel _Centre = new VPanel { Dock = DockStyle.Fill };
        private readonly VPanel _Liste = new VPanel { Dock = DockStyle.Bottom, Height = 200, Visible = false };
        private readonly VButton _Enregistrer = new VButton { Text = "&Enregistrer", Dock = DockStyle.Bottom, Height = 32 };
        private readonly List<BlockParametre.ParametreIBlock> _Blocs = new List<BlockParametre.ParametreIBlock>();
        private VForm _Fenetre;
        private IGetMetier _GetMetier;
        private IBlockSaisie _Actif;

        public BlockSaisies()
        {
            // The list panel sits inside the centre panel, docked at the bottom, so the active
            // block fills the space above it.
            _Centre.Controls.Add(_Liste);
            // Added in this order, the title docks first across the top, the buttons next at the
            // left, and the centre fills what remains.
            Controls.AddRange(new Control[] { _Centre, _Boutons, _Titre });
            // The save button lives in the button panel, and AddPanel keeps it as the last control
            // there.
            _Boutons.Controls.Add(_Enregistrer);
            _Enregistrer.Click += delegate { Enregistre(); };
        }

        public void Lien(VForm Fenetre)
        {
            _Fenetre = Fenetre;
        }

        public void Lien(IGetMetier GetMetier)
        {
            _GetMetier = GetMetier;
        }

        public IGetMetier GetMetier()
        {
            return _GetMetier;
        }

        public void SetTitre(string Titre)
        {
            _Titre.Text = Titre;
        }

        public void BeginUpdate()
        {
            SuspendLayout();
        }

        public void AddPanel(BlockParametre.ParametreIBlock Parametre)
        {
            AddPanel(Parametre, 0);
        }

        private void AddPanel(BlockParametre.ParametreIBlock Parametre, int Niveau)
        {
            _Blocs.Add(Parametre);
            // Each nesting level indents the button by 16 pixels and narrows it by the same
            // amount.
            VChoixBouton b = new VChoixBouton { Text = Parametre.TitreBouton, TitreInfo = Parametre.Information, Enabled = Parametre.Actif,
                ImageFromIconPack = Parametre.ImageFromIconPack, IconSize = Parametre.IconSize, Width = 200 - 16 * Niveau, Height = 38, MultiLineLabel = true };
            b.Margin = new Padding(3 + 16 * Niveau, 3, 3, 3);
            b.Click += delegate { Affiche(Parametre); };
            Parametre._ChoixBouton = b;
            _Boutons.Controls.Add(b);
            _Boutons.Controls.SetChildIndex(_Enregistrer, _Boutons.Controls.Count - 1);
            // Options are added right after their owner, one level deeper, depth first.
            foreach (BlockParametre.ParametreIBlock o in Parametre.OptionBlock)
                AddPanel(o, Niveau + 1);
        }

        public void SetBlockListe(BlockParametre.ParametreIBlock Parametre)
        {
            _Liste.Controls.Clear();
            // Shown only for a parameter that has a block; any previous list block is removed
            // first.
            _Liste.Visible = Parametre != null && Parametre.Block != null;
            if (_Liste.Visible)
                Parametre.Block.AddBlockControl(this, _Liste);
        }

        // Fin de la construction : l'objet métier est donné aux blocs, puis le premier bloc par défaut (sinon le premier) s'affiche.
        public void EndUpdate(BlockParametre.ParametreIBlock[] Defaut)
        {
            ResumeLayout(true);
            // Every block receives the host before the first one is shown.
            foreach (IBlockSaisie b in Blocs)
                b.OnEvMetierInit(this);
            // The first default is used even if it is inactive; without defaults, the first active
            // parameter in the order added, options included, is shown.
            BlockParametre.ParametreIBlock premier = (Defaut ?? new BlockParametre.ParametreIBlock[0]).FirstOrDefault() ?? _Blocs.FirstOrDefault(p => p.Actif);
            if (premier != null)
                Affiche(premier);
        }

        private IEnumerable<IBlockSaisie> Blocs
        {
            // Parameters without a block are left out of display, checks and saving.
            get { return _Blocs.Where(p => p.Block != null).Select(p => p.Block); }
        }

        private void Affiche(BlockParametre.ParametreIBlock Parametre)
        {
            // Clicking the button of the block already shown does nothing.
            if (Parametre.Block == null || Parametre.Block == _Actif)
                return;
            _Actif?.RemoveBlockControl(this, _Centre);
            _Actif = Parametre.Block;
            _Actif.AddBlockControl(this, _Centre);
            _Actif.ControlBlock.BringToFront();
            _Actif.OnEvParametre(Parametre);
            // The block sets which action button it wants, and the save button is hidden when it
            // answers Aucun.
            EventArgBoutonAction e = new EventArgBoutonAction(BoutonAction.Aucun);
            _Actif.OnEvBoutonAction(e);
            _Enregistrer.Visible = e.BoutonAction != BoutonAction.Aucun;
            _Actif.OnEvReAffectation();
        }

        public void OnEvReAffectation()
        {
            _Actif?.OnEvReAffectation();
        }

        // Enregistre tous les blocs ; la fenêtre se ferme validée quand tout est passé.
        public void Enregistre()
        {
            List<IBlockSaisie> blocs = Blocs.ToList();
            // Any stops at the first block that fails its check, so later blocks are not checked.
            if (blocs.Any(b => !b.CheckData()))
                return;
            List<object[]> options = new List<object[]>();
            foreach (IBlockSaisie b in blocs)
            {
                object[] o;
                // A true answer cancels the whole save, and the blocks before it have already run
                // their pre-save step.
                if (b.AvantEnregistrement(out o))
                    return;
                // options[i] belongs to blocs[i] and is passed back to that same block in both
                // later steps.
                options.Add(o);
            }
            Traitment t = new Traitment { Title = "Enregistrement...", QuietTime = 300 };
            t.OnDo((Traitment Source, TemplateObjet.ProgressStats Stats) =>
            {
                Stats.ChangeToStep(0, blocs.Count);
                for (int i = 0; i < blocs.Count; i++)
                {
                    blocs[i].ActionEnregistrement(Source, options[i]);
                    Stats.CurrentNbMade++;
                }
            }).OnEnd((Traitment Source, Exception Error, ref bool Handled) =>
            {
                // On error, no post-save step runs and the form stays open.
                if (Error != null)
                    return;
                for (int i = 0; i < blocs.Count; i++)
                    blocs[i].ApresEnregistrement(options[i]);
                if (_Fenetre != null)
                {
                    // The form closes with OK only after every post-save step has run.
                    _Fenetre.DialogResult = DialogResult.OK;
                    _Fenetre.Kill();
                }
            }).BeginExecute(FindForm());
        }
    }
}
