// Mise en forme des valeurs pour les littéraux SQL PostgreSQL (standard_conforming_strings) et lecture en retour.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RepCommon
{
    public static class StringSQL
    {
        public enum SqlCommonError
        {
            NONE = 0,
            UNIQUE_VIOLATION,
            FOREIGN_KEY_VIOLATION,
            NOT_NULL_VIOLATION,
            DEADLOCK,
            OTHER,
        }

        // Classe une erreur PostgreSQL d'après son code SQLSTATE.
        public static SqlCommonError ReturnSqlCommonError(string SqlState)
        {
            // null is treated as "" and gives NONE, matching DataZalvaren.CodeErreur for errors
            // that do not come from the server. Any state not listed gives OTHER.
            switch (SqlState ?? "")
            {
                case "": return SqlCommonError.NONE;
                case "23505": return SqlCommonError.UNIQUE_VIOLATION;
                case "23503": return SqlCommonError.FOREIGN_KEY_VIOLATION;
                case "23502": return SqlCommonError.NOT_NULL_VIOLATION;
                case "40P01": return SqlCommonError.DEADLOCK;
                default: return SqlCommonError.OTHER;
            }
        }

        private const string FormatDate = "yyyy-MM-dd";
        private const string FormatDateTime = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// FromSQLDateTime tries these in order. The F digits make the fraction optional, and the T
        /// forms read ISO-style text.
        /// </summary>
        private static readonly string[] FormatsLus =
            { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" };

        // Contenu d'un littéral '...' : les apostrophes sont doublées.
        public static string AddSlash(this string Value)
        {
            // Only apostrophes are doubled and backslashes are left alone, which fits literals
            // read with standard_conforming_strings. Null gives "".
            return Value == null ? "" : Value.Replace("'", "''");
        }

        // Codage réversible d'un texte stocké tel quel dans un littéral et sur une seule ligne :
        // \ -> \\, ' -> \q, retour chariot -> \r, saut de ligne -> \n.
        public static string EncodeSlash(this string Value)
        {
            // Null and empty both encode to "", so they cannot be told apart after a round trip.
            if (Value == null)
                return "";
            StringBuilder sb = new StringBuilder(Value.Length + 16);
            foreach (char c in Value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    // Apostrophes and line breaks become letters after a backslash, so the result
                    // contains neither. For example, l'an followed by a newline becomes l\qan\n.
                    case '\'': sb.Append("\\q"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        public static string DecoSlash(this string Value)
        {
            if (Value == null)
                return "";
            StringBuilder sb = new StringBuilder(Value.Length);
            for (int i = 0; i < Value.Length; i++)
            {
                char c = Value[i];
                // A lone backslash at the very end has nothing to escape, so it is copied as is.
                if (c != '\\' || i + 1 == Value.Length)
                {
                    sb.Append(c);
                    continue;
                }
                switch (Value[++i])
                {
                    case 'q': sb.Append('\''); break;
                    case 'r': sb.Append('\r'); break;
                    case 'n': sb.Append('\n'); break;
                    // An unknown escape yields the character that follows it, which is how \\
                    // turns back into a single backslash. Decoding EncodeSlash output therefore
                    // restores the original text.
                    default: sb.Append(Value[i]); break;
                }
            }
            return sb.ToString();
        }

        public static string FormatSQLDate(DateTime Date)
        {
            return Date.ToString(FormatDate, CultureInfo.InvariantCulture);
        }

        public static string FormatSQLDateTime(this DateTime Date)
        {
            return Date.ToString(FormatDateTime, CultureInfo.InvariantCulture);
        }

        // Date et heure converties en temps universel.
        public static string FormatSQLUDateTime(DateTime Date)
        {
            // ToUniversalTime treats an Unspecified Kind as local time.
            return FormatSQLDateTime(Date.Kind == DateTimeKind.Utc ? Date : Date.ToUniversalTime());
        }

        public static DateTime FromSQLDateTime(this string Value)
        {
            if (string.IsNullOrWhiteSpace(Value))
                return DateTime.MinValue;
            DateTime Date;
            if (DateTime.TryParseExact(Value.Trim(), FormatsLus, CultureInfo.InvariantCulture, DateTimeStyles.None, out Date))
                return Date;
            // This is the fallback when no exact format matches, and it throws FormatException on
            // unreadable text.
            return DateTime.Parse(Value, CultureInfo.InvariantCulture);
        }

        // Lit une date enregistrée en temps universel et la rend en heure locale.
        public static DateTime FromSQLUDateTime(string Value)
        {
            DateTime Date = FromSQLDateTime(Value);
            if (Date == DateTime.MinValue)
                return Date;
            return DateTime.SpecifyKind(Date, DateTimeKind.Utc).ToLocalTime();
        }

        public static string FormatSQLDecimal(decimal Value)
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public static string FormatSQLDouble(double Value)
        {
            // "R" writes enough digits for the text to parse back to the same double.
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static decimal SQLToDecimal(string Value)
        {
            // NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1.5E3" gives
            // 1500.
            return decimal.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // Liste pour IN(...) ou ARRAY[...] : les nombres tels quels, tout autre texte entre apostrophes.
        // Une liste vide donne NULL, qui ne correspond à rien.
        public static string GenerationIN(IEnumerable Values)
        {
            string Liste = string.Join(", ", Values.Cast<object>().Select(v =>
            {
                string s = Convert.ToString(v, CultureInfo.InvariantCulture);
                // Anything that parses as a decimal is written bare, so 42, "42" and "007" are all
                // unquoted. Other text is quoted, so O'Neil becomes 'O''Neil'. A null value
                // converts to "" and becomes ''.
                return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d) ? s : "'" + AddSlash(s) + "'";
            }));
            // IN(NULL) matches no row, so an empty list selects nothing instead of producing
            // invalid SQL.
            return Liste == "" ? "NULL" : Liste;
        }

        public static string GenerationINCote(IEnumerable Values)
        {
            // Every value is quoted, for text columns where digit-only values such as "007" must
            // stay strings.
            string Liste = string.Join(", ", Values.Cast<object>().Select(v => "'" + AddSlash(Convert.ToString(v, CultureInfo.InvariantCulture)) + "'"));
            return Liste == "" ? "NULL" : Liste;
        }

        // Nom de la colonne qui porte la traduction d'un champ dans une langue : libelle -> libelle_en.
        public static string LangTransformField(CultureInfo Culture, string Field)
        {
            // The culture's two-letter language name is appended, so any English culture turns
            // libelle into libelle_en.
            return Field + "_" + Culture.TwoLetterISOLanguageName;
        }
    }
}
