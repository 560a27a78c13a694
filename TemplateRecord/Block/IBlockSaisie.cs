using System;
using System.Windows.Forms;
using RepMetier;
using TemplateObjet;

namespace TemplateRecord.Block
{
    // Boutons qu'un bloc demande à la fenêtre quand il est affiché.
    [Flags]
    public enum BoutonAction
    {
        Aucun = 0,
        Edition = 1,
        Action1 = 2
    }

    // Fenêtre qui porte l'objet métier des blocs.
    public interface IGetMetier
    {
        CMetier Metier { get; }
        void SetNo(long No_Interne);
    }

    // Bloc de saisie hébergé par BlockSaisies : son contrôle, ses évènements et ses étapes d'enregistrement.
    public interface IBlockSaisie
    {
        bool Visible { get; }
        bool ContainsFocus { get; }
        /// <summary>
        /// Returns true when the key is consumed. FormBlock calls it only while the block is
        /// visible and does not hold the focus.
        /// </summary>
        bool OnProcessCmdKeyInterne(ref Message msg, Keys keyData);

        Control ControlBlock { get; }
        void AddBlockControl(BlockSaisies Parent, Control Control);
        void RemoveBlockControl(BlockSaisies Parent, Control Control);
        void SetTaille(Control Control, int Correction);

        event EventHandler EvReAffectation;
        event EventHandler EvActionBouton;
        event EventHandler<EventArgData> EvMetierInit;
        event EventHandler<EventArgParametreIBlock> EvParametre;
        event EventHandler<EventArgBoutonAction> EvBoutonAction;
        event EventHandler EvRemouvePanel;
        void OnEvReAffectation();
        bool OnEvActionBouton();
        void OnEvMetierInit(BlockSaisies Parent);
        void OnEvParametre(BlockParametre.ParametreIBlock pb);
        void OnEvBoutonAction(EventArgBoutonAction EventArgBoutonAction);

        // Vrai si les données du bloc sont bonnes.
        bool CheckData();
        // Vrai si l'enregistrement est annulé.
        bool AvantEnregistrement(out object[] Options);
        bool ActionEnregistrement(ProgressTraitment ProgressTraitment, object[] Options);
        bool ApresEnregistrement(object[] Options);
    }

    public interface IBlockSaisie<T> : IBlockSaisie
    {
        T Metier { get; }
    }

    public interface IBlockListe : IBlockSaisie
    {
    }
}
