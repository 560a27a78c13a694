namespace norroZo.IMail
{
    // Pièce jointe (table piece_jointe), liée à un message par piece_jointe_imessage.
    internal class Ref_PieceJointe : RepMetier.TRefTable
    {
        /// <summary>
        /// Passes the table name piece_jointe to the base table reference.
        /// </summary>
        public Ref_PieceJointe() : base("piece_jointe")
        {
        }
    }
}
