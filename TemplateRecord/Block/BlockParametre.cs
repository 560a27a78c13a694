/*
 * Plain configuration objects that describe a data-entry window: its titles in creation and
 * modification, a help document, an action title, a list block and an ordered list of blocks. Each
 * ParametreIBlock ties an IBlockSaisie to its button's title, information text, icon and flags. It
 * can hold nested option blocks and its own list block. It also keeps a link to the VChoixBouton
 * created for it, so code can trigger that button later.
 */
using System.Collections.Generic;

namespace TemplateRecord.Block
{
    public class BlockParametre
    {
        public class ParametreIBlock
        {
            public IBlockSaisie Block;
            public string TitreBouton = "";
            public string Information = "";
            public string ImageFromIconPack = "";
            public bool OneEng = true;
            public int IconSize = 0;
            public bool Actif = true;
            public bool DoubelVolet = false;
            public bool IconOnly = true;
            public ParametreIBlock BlockListe;
            public object Tag;

            /// <summary>
            /// Assigned only inside the assembly; while it is null, PerformClick does nothing.
            /// </summary>
            internal ZalvarenControl.Block.VChoixBouton _ChoixBouton = null;
            /// <summary>
            /// Clicks only when a button is attached and visible; otherwise the call is silently
            /// ignored.
            /// </summary>
            public void PerformClick()
            {
                if (_ChoixBouton != null)
                    if (_ChoixBouton.Visible)
                        _ChoixBouton.PerformClick();
            }

            /// <summary>
            /// The reference is readonly, but entries can still be added or removed.
            /// </summary>
            public readonly List<ParametreIBlock> OptionBlock = new List<ParametreIBlock>();
            public ParametreIBlock()
            {
            }
            /// <summary>
            /// Optional arguments repeat the field initialisers' defaults, so both constructors
            /// give the same flags apart from Block and TitreBouton.
            /// </summary>
            public ParametreIBlock(IBlockSaisie Block, string TitreBouton, string Information = "", string ImageFromIconPack = "", int IconSize = 0, bool OneEng = true, bool Actif = true, bool DoubelVolet = false, bool IconOnly = true)
            {
                this.Block = Block;
                this.TitreBouton = TitreBouton;
                this.Information = Information;
                this.ImageFromIconPack = ImageFromIconPack;
                this.IconSize = IconSize;
                this.OneEng = OneEng;
                this.Actif = Actif;
                this.DoubelVolet = DoubelVolet;
                this.IconOnly = IconOnly;
            }
        }
        public readonly List<ParametreIBlock> ListBlock = new List<ParametreIBlock>();
        public string TitreEnCreation = "";
        public string TitreEnModification = "";
        /// <summary>
        /// Created empty and never replaced; callers fill in its fields instead.
        /// </summary>
        public readonly ParametreIBlock BlockListe = new ParametreIBlock();
        public string DocumentDAide = "";
        public string TitreAction = "";
    }
}
