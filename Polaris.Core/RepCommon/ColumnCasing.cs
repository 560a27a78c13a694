namespace RepCommon
{
    // Mise en forme d'une colonne de liste : valeur telle quelle ou date.
    public enum ColumnCasing
    {
        None,
        Date
    }
}
