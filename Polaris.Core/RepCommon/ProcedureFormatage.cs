// Procédures de mise en forme des valeurs lues en base (colonnes de listes, documents NF525).
using System;
using System.Globalization;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    // Source des données mises en forme (colonne de liste...), passée aux procédures de mise en forme.
    public interface IDonneeTransform
    {
    }

    public static class ProcedureFormatage
    {
        public delegate string PTransform(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] RawData);

        // Libellé du membre d'une énumération dont la valeur est Data[0].
        public static class CEnum<T> where T : struct
        {
            public static string PEnum(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
            {
                if (Data == null || Data.Length == 0 || Data[0] == null || Data[0] is DBNull)
                    return "";
                return EnumDescription.ReturnDescription((Enum)Enum.ToObject(typeof(T), Data[0]));
            }
        }

        private static long Numero(object[] Data) => Convert.ToInt64(Data[0], CultureInfo.InvariantCulture);

        // Numéro interne d'un document : NUR (14 bits bas) suivi du rang sur 9 chiffres.
        public static string PFormatNF525DocumentNoInterne(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            long No = Numero(Data);
            return (No & ConstantesTechniques.MaskNoInterne).ToString(CultureInfo.InvariantCulture) + (No >> 14).ToString("000000000", CultureInfo.InvariantCulture);
        }

        // Même numéro à longueur fixe : NUR sur 5 chiffres puis rang sur 9 chiffres.
        public static string PFormatNF525DocumentNoInterne2(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            long No = Numero(Data);
            return (No & ConstantesTechniques.MaskNoInterne).ToString("00000", CultureInfo.InvariantCulture) + (No >> 14).ToString("000000000", CultureInfo.InvariantCulture);
        }

        // Groupe date heure : AAAAMMJJHHMMSS.
        public static string PFormatNF525DocumentGDH(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            return Convert.ToDateTime(Data[0], CultureInfo.InvariantCulture).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static string PFormatNF525DocumentDate(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            return Convert.ToDateTime(Data[0], CultureInfo.InvariantCulture).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        // Une version enregistrée en base tient dans un entier : 16 bits par élément, majeure en tête.
        public static Version VersionExtaction(long Valeur)
        {
            return new Version((int)((Valeur >> 48) & 0xFFFF), (int)((Valeur >> 32) & 0xFFFF), (int)((Valeur >> 16) & 0xFFFF), (int)(Valeur & 0xFFFF));
        }

        public static string PFormatVersion(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            return VersionExtaction(Numero(Data)).ToString();
        }

        // Code affiché d'un numéro interne (ticket, réservation...), relu par PCodeRevert.
        public static string PCode(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            return PFormatNF525DocumentNoInterne(UserParams, IDonneeTransform, Data);
        }

        public static long PCodeRevert(string Code)
        {
            Code = (Code ?? "").Trim();
            if (Code.Length < 10)
                throw new FormatException("Code invalide : " + Code);
            long Rang = long.Parse(Code.Substring(Code.Length - 9), CultureInfo.InvariantCulture);
            long Nur = long.Parse(Code.Substring(0, Code.Length - 9), CultureInfo.InvariantCulture);
            return (Rang << 14) + Nur;
        }

        // Magasin : Data = code, nom, ville.
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform IDonneeTransform, params object[] Data)
        {
            string Txt = Convert.ToString(Data[0], CultureInfo.InvariantCulture);
            if (Data.Length > 1 && Convert.ToString(Data[1]) != "")
                Txt += " - " + Convert.ToString(Data[1]);
            if (Data.Length > 2 && Convert.ToString(Data[2]) != "")
                Txt += " (" + Convert.ToString(Data[2]) + ")";
            return Txt;
        }
    }
}
