/*
 * Setting ButtonTemplate compares the current text with the previous template's label and rewrites
 * the text only when it is empty or still equal to that label.
 */
namespace ZalvarenControl.Templates
{
    // Bouton type : le modèle donne son libellé, sauf si un autre libellé lui a été donné.
    public class VButtonTemplate : VButton
    {
        private VButtonTemplateType _ButtonTemplate;

        public VButtonTemplateType ButtonTemplate
        {
            get { return _ButtonTemplate; }
            set
            {
                // Captured before the change so that a custom text can be told apart. Valider to
                // Annuler turns "&Valider" into "&Annuler", but a text set to "OK" is kept.
                string ancien = Libelle(_ButtonTemplate);
                _ButtonTemplate = value;
                if (Text == "" || Text == ancien)
                    Text = Libelle(value);
            }
        }

        /// <summary>
        /// The &amp; marks the mnemonic letter; Default and any unlisted value give an empty label.
        /// </summary>
        private static string Libelle(VButtonTemplateType Type)
        {
            switch (Type)
            {
                case VButtonTemplateType.Selection: return "&Sélectionner";
                case VButtonTemplateType.Confirm:
                case VButtonTemplateType.Valider: return "&Valider";
                case VButtonTemplateType.Annuler: return "&Annuler";
                case VButtonTemplateType.Fermer:
                case VButtonTemplateType.BfVerrCan: return "&Fermer";
                case VButtonTemplateType.Modifier: return "&Modifier";
                case VButtonTemplateType.Supprimer: return "&Supprimer";
                default: return "";
            }
        }
    }
}
