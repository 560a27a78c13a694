/*
 * Reads or writes one named value of the internaldatas table per call. Each statement runs through
 * its own SQLDirectReader, which borrows a connection from the pool. Names and values are escaped
 * with AddSlash before they go into the SQL text.
 */
using System;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL.SqlConsult
{
    // Lecture et écriture des valeurs nommées de la table internaldatas (data_name, data_value).
    public static class InternalDatas
    {
        public static string Lire(ProgressTraitment Traitment, ISqlConnectionsPoolPrimaire Pool, string Nom, string Defaut)
        {
            object Valeur = null;
            new SQLDirectReader(Pool, TypeQuery.Scalaire, "SELECT data_value FROM internaldatas WHERE data_name = '" + Nom.AddSlash() + "'")
                .OnData((Reader, SqlDataResult) => Valeur = SqlDataResult.ScalarResult)
                .Execute(Traitment);
            // A missing row and a NULL data_value both give Defaut; any other value is converted
            // to text.
            return Valeur == null || Valeur is DBNull ? Defaut : Convert.ToString(Valeur);
        }

        public static void Ecrire(ProgressTraitment Traitment, ISqlConnectionsPoolPrimaire Pool, string Nom, string Valeur)
        {
            // A null value is stored as SQL NULL, which Lire then reads back as Defaut.
            string Texte = Valeur == null ? "NULL" : "'" + Valeur.AddSlash() + "'";
            SQLDirectReader Update = new SQLDirectReader(Pool, TypeQuery.Update,
                "UPDATE internaldatas SET data_value = " + Texte + " WHERE data_name = '" + Nom.AddSlash() + "'");
            Update.DatasTraitment += SQLDirectReader.ReadNbModifDataTraitment;
            Update.Execute(Traitment);
            // Zero updated rows means the name is absent, so the row is inserted with the same
            // value; the count comes from ReadNbModifDataTraitment during the UPDATE.
            if ((int)Update.ContextReturnData == 0)
                new SQLDirectReader(Pool, TypeQuery.NonQuery,
                    "INSERT INTO internaldatas (data_name, data_value) VALUES ('" + Nom.AddSlash() + "', " + Texte + ")").Execute(Traitment);
        }
    }
}
