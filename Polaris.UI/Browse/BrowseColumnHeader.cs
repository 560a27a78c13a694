using RepCommon;

namespace Browse
{
    // Colonne de Browse : champs SQL lus (ChampSQL, séparés par des virgules), leur mise en forme, total en pied (AutoGt).
    public class BrowseColumnHeader : Listes.BColumnHeader, IDonneeTransform
    {
        public bool AutoGt { get; set; }
        public string ChampSQL { get; set; } = "";
        public ColumnCasing FormatChamp { get; set; }
        public ProcedureFormatage.PTransform procStyle { get; set; }
        public System.Drawing.ContentAlignment ColAlign { get; set; }

        public void ForceFormat(FormatHeaderType Type, string Alias)
        {
            FormatChamp = ColumnCasing.Custom;
            procStyle = Type != FormatHeaderType.Telephone ? (ProcedureFormatage.PTransform)null : (p, c, v) =>
            {
                string t = System.Convert.ToString(v.Length > 0 ? v[0] : null);
                return System.Text.RegularExpressions.Regex.Replace(t, "(\\d{2})(?=\\d)", "$1 ");
            };
        }
    }
}
