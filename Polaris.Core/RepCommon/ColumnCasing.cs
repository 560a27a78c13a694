namespace RepCommon
{
    // Mise en forme d'une colonne de liste : valeur telle quelle, date, nombre, montant, ou mise en forme propre (Custom).
    public enum ColumnCasing
    {
        None,
        Date,
        Text,
        Integer,
        UInteger,
        Decimal,
        Double,
        Simple,
        Monetaire,
        Custom,
        Normal,
        Upper,
        UpperFirst,
    }
}
