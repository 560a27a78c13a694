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
    }
}
