namespace RepCommon
{
    // État de mise à jour d'une ligne (colonne maj) : One = à jour et utilisable.
    public enum OpMaj
    {
        /// <summary>
        /// The numeric value 1 is what the maj column holds for this state.
        /// </summary>
        One = 1,
    }
}
