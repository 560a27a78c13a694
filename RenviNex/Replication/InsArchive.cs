/*
 * Builds a signed zip archive of sale, invoice, duplicate and grand-total records for one NUR over
 * a day, a month or a twelve-month window, and copies it under the zone's Archives folder.
 * _WriteSql calls GenerationDeArchive, which runs a queue of AR_ writers; each reads rows through
 * SQLReader and writes at most one CSV entry. GenerationDeArchive then adds the documentation
 * page, any signature-check errors and the matching audit-nf525 logs. All those bytes pass through
 * one SHA-256 CryptoStream layered on the zip. Once that stream closes, the final hash is signed
 * into a Signature.txt entry that the hash leaves out, and the static verifiers rebuild the hash
 * from the other entries in zip order.
 */
using ICSharpCode.SharpZipLib.Zip;
using logger;
using NetworkLayer.Utilitaires;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace RenviNex.Replication
{
    /// <summary>
    /// Instruction whose Remplacer run generates the archive; the public fields are its parameters.
    /// The AR_ writers share the delegateAR signature so GenerationDeArchive can queue them, and
    /// the order of that queue is the order in which their bytes enter the hash.
    /// </summary>
    public class InsArchive : Instruction
    {
        #region DÉCLARATION

        /// <summary>
        /// Processing date of the archive. It is nullable so the parameterless constructor can
        /// leave it unset, but _WriteSql reads DateRef.Value for a Remplacer instruction, and that
        /// read throws InvalidOperationException while the field is still null.
        /// </summary>
        public DateTime? DateRef;
        public string Code;

        /// <summary>
        /// Period an archive covers. The chosen member fixes the window in CalculDate, the
        /// entry-name pattern in NameFile, the target folder and audit event in _WriteSql, and how
        /// many grand-total writers GenerationDeArchive queues. A value outside the three named
        /// members gets CalculDate's single-day default, an empty entry name from NameFile and no
        /// copy in _WriteSql's switch.
        /// </summary>
        public enum TypeGeneneration
        {
            JourDate = 1,
            MoisDate = 3,
            AnneDate = 5
        }

        /// <summary>
        /// Boolean view of TGen for older callers. Setting true selects JourDate and false selects
        /// MoisDate, so AnneDate can never be reached through it. Reading it yields false for both
        /// MoisDate and AnneDate, so reading the value and writing it back turns an annual
        /// instruction into a monthly one.
        /// </summary>
        [Obsolete]
        public bool Jour
        {
            get
            {
                return TGen == TypeGeneneration.JourDate;
            }
            set
            {
                if (value)
                    TGen = TypeGeneneration.JourDate;
                else
                    TGen = TypeGeneneration.MoisDate;
            }
        }
        /// <summary>
        /// Defaults to MoisDate, so an instance built with the parameterless constructor archives a
        /// month unless TGen or Jour is set afterwards.
        /// </summary>
        public TypeGeneneration TGen = TypeGeneneration.MoisDate;
        #endregion

        #region CONSTRUCTEURS
        public InsArchive()
        { }

        /// <summary>
        /// Sets the three values that _WriteSql and GenerationDeArchive depend on in one step,
        /// including AnneDate, which the flag-based constructor cannot select.
        /// </summary>
        public InsArchive(DateTime DateRef, string Code, TypeGeneneration typeGeneneration)
        {
            this.DateRef = DateRef;
            this.Code = Code;
            TGen = typeGeneneration;
        }

        #pragma warning disable 618
        [Obsolete]
        public InsArchive(DateTime DateRef, string Code, bool Jour)
        {
            this.DateRef = DateRef;
            this.Code = Code;
            this.Jour = Jour;
        }
        #pragma warning restore 618
        #endregion

        #region MÉTHODES
        /// <summary>
        /// This instruction has no SQL text of its own, so any caller asking for it gets an
        /// exception; all the work is done in _WriteSql instead.
        /// </summary>
        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Runs the instruction. For Remplacer it builds the archive, copies the temporary zip to a
        /// per-period file under ZonePath/Archives and writes a fiscal audit entry; for any other
        /// instruction type it only closes the instruction. In both cases the instruction ends as
        /// Fermer and one NoReturn is added, unless generation or copying throws first, in which
        /// case neither happens.
        /// </summary>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            // The return object is created before the type test, so it is added for every
            // instruction type and not only for Remplacer.
            var Retour = new NoReturn(this, Table);
            if (TypeInstruction == TypeInstruction.Remplacer)
            {
                // Throws InvalidOperationException when DateRef was never set, before any file is
                // created.
                DateTime DateTraitement = DateRef.Value;
                string _Code = Code;

                var ContexteMetier = GetContexteMetier(Operation);
                // GenerationDeArchive leaves the finished zip in a temporary file and returns its
                // path. The branches below copy that file, so the temporary file itself stays
                // where GetNewTmpFilename placed it.
                string fichier = GenerationDeArchive(ContexteMetier, DateTraitement, TGen);

                switch (TGen)
                {
                    case TypeGeneneration.JourDate:
                        {
                            // CreateDirectory does nothing when the folder already exists, and
                            // File.Copy is told to overwrite, so rerunning the same day replaces
                            // the earlier archive. For day 15 of month MM in year YYYY with NUR 7,
                            // the target is Archives/Journee/ArchiveYYYYMM15-NUR7.zip.
                            Directory.CreateDirectory(Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "Archives/Journee"));
                            File.Copy(fichier, Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "Archives/Journee", $"Archive{DateTraitement:yyyyMMdd}-NUR{ContexteMetier.NUR}.zip"), true);
                            ContexteMetier.Logs.NF525.Audit20_ArchivageFiscalPeriode(LoadResources.LoadPack.StringFormat("Période journalière {0:yyyyMMdd} pour le NUR {1}", DateTraitement, ContexteMetier.NUR));
                            break;
                        }
                    case TypeGeneneration.MoisDate:
                        {
                            // Monthly archives are keyed by year and month only. Every processing
                            // date inside the same month therefore targets the same file, and the
                            // latest run wins.
                            Directory.CreateDirectory(Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "Archives/Mois"));
                            File.Copy(fichier, Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "Archives/Mois", $"Archive{DateTraitement:yyyyMM}-NUR{ContexteMetier.NUR}.zip"), true);
                            ContexteMetier.Logs.NF525.Audit20_ArchivageFiscalPeriode(LoadResources.LoadPack.StringFormat("Période mensuel {0:yyyyMM} pour le NUR {1}", DateTraitement, ContexteMetier.NUR));
                            break;
                        }
                    case TypeGeneneration.AnneDate:
                        {
                            string typedate;
                            DateTime dateb, datef;
                            // The annual file name needs the window bounds, so CalculDate is rerun
                            // here with the same inputs GenerationDeArchive used. For a date in
                            // month 06 of year Y, dateb falls in month 07 of Y-1 and datef at the
                            // end of month 06 of Y, so with NUR 7 the file is
                            // Archive(Y-1)07-(Y)06-NUR7.zip.
                            CalculDate(TGen, DateTraitement, out typedate, out dateb, out datef);
                            Directory.CreateDirectory(Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "Archives/Annee"));
                            File.Copy(fichier, Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "Archives/Annee", $"Archive{dateb:yyyyMM}-{datef:yyyyMM}-NUR{ContexteMetier.NUR}.zip"), true);
                            // Annual archives log the exercise-level audit event rather than the
                            // period one. The format arguments are passed as dateb, NUR, datef, so
                            // placeholder {2} is the end of the window and {1} is the NUR.
                            ContexteMetier.Logs.NF525.Audit30_ArchivageFiscalExercice(LoadResources.LoadPack.StringFormat("Période annuelle {0:yyyyMM} au {2:yyyyMM} pour le NUR {1}", dateb, ContexteMetier.NUR, datef));
                            break;
                        }
                }
            }
            // Reached for every instruction type; these lines are skipped only when an exception
            // escapes from generation or copying above.
            TypeInstruction = TypeInstruction.Fermer;
            NoReturns.Add(Retour);
        }

        /// <summary>
        /// Reserved entry name. The verifiers treat the entry with exactly this name as the
        /// signature and hash every other entry, so no data file or audit log added to the zip may
        /// carry this name.
        /// </summary>
        const string NomSignature = "Signature.txt";

        /// <summary>
        /// Writes the signature entry straight to the zip rather than through the hashing stream,
        /// so the signature never feeds into the hash it signs. It must run only after the
        /// CryptoStream that uses HashAlgorithm has been disposed, because only then is the hash
        /// finalized; HashAlgorithm.Hash throws before that. Only one line is written, and the
        /// verifiers keep the last line they read.
        /// </summary>
        private void SigneArchive(ZipOutputStream zip, HashAlgorithm HashAlgorithm)
        {
            zip.PutNextEntry(new ZipEntry(NomSignature));
            using (StreamWriter far = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                far.WriteLine(Crypte.SignerHash(HashAlgorithm.Hash));
                far.Close();
            }
        }

        /// <summary>
        /// Adds an Erreur.log entry only when the writers reported something; an empty list adds no
        /// entry at all. The text goes through the hashing stream, so the error list is covered by
        /// the archive signature like the data files. Each message is also sent once to the
        /// integrity-default audit log.
        /// </summary>
        private void SauvegardeErreur(ZipOutputStream zip, CryptoStream sha256stream, List<string> ListErreur)
        {
            if (ListErreur.Count > 0)
            {
                zip.PutNextEntry(new ZipEntry("Erreur.log"));

                using (StreamWriter far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512))
                {
                    foreach (string s in ListErreur)
                    {
                        far.WriteLine(s);
                        logger.ULog.AppLog.NF525.Audit90_DefautIntegrite(s);
                    }

                    far.Close();
                }
            }
        }

        /// <summary>
        /// Copies the embedded documentation page into the archive through the hashing stream. The
        /// resource is looked up by its full manifest name in the piu-Ventes assembly. If either is
        /// missing, Assembly.Load or the StreamReader constructor throws, and the whole archive
        /// fails.
        /// </summary>
        private void SauvegardeDoc(ZipOutputStream zip, CryptoStream sha256stream)
        {
            using (StreamReader far = new StreamReader(Assembly.Load("piu-Ventes").GetManifestResourceStream("evroBex.Documentation de l'archive.html")))
            {
                zip.PutNextEntry(new ZipEntry("Documentation de l'archive.html"));

                using (StreamWriter writer = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512))
                {
                    // Copying line by line rewrites every line ending as the writer's newline and
                    // adds one after the last line, so the entry may differ byte for byte from the
                    // resource. The hash covers the rewritten bytes, which are what the verifiers
                    // read back.
                    while (!far.EndOfStream)
                    {
                        writer.WriteLine(far.ReadLine());
                    }

                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Copies one existing text file into the zip under the folder cheminzip, through the
        /// hashing stream. It uses the same line-by-line copy as SauvegardeDoc, so line endings are
        /// normalized and the hash covers the rewritten text.
        /// </summary>
        private void AddFile(string Fichier, string cheminzip, ZipOutputStream zip, CryptoStream sha256stream)
        {
            // FileShare.ReadWrite lets the copy open a log file that another writer still holds
            // open for writing.
            using (StreamReader far = new StreamReader(File.Open(Fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                zip.PutNextEntry(new ZipEntry(cheminzip.TrimEnd(new char[] { '/', '\\' }) + "/" + new FileInfo(Fichier).Name));

                using (StreamWriter writer = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512))
                {
                    while (!far.EndOfStream)
                    {
                        writer.WriteLine(far.ReadLine());
                    }

                    writer.Close();
                }
            }
        }



        /// <summary>
        /// Maps a payment amount and its lowercased type code to the category label in the payments
        /// file. The sign of rg picks the table: negative amounts go to the outgoing table, while
        /// zero and positive amounts go to the incoming one. The eleven account codes give 'Comptes
        /// clients' either way. For example, rg -5 with 'es' on a sale gives 'Rendu monnaies', rg
        /// -5 with 'cb' gives 'Remboursement', and rg 0 with 'fc' gives 'Frais de caisse'. Matching
        /// is case-sensitive, which is why AR_R13_614 lowercases the code first.
        /// </summary>
        string GetTypeReglement(decimal rg, string type_reg, RepCommon.TypeDebit typedebit)
        {
            if (rg < 0)
                switch (type_reg)
                {
                    // Only 'es' depends on the sale type: it gives change returned on a Vente and
                    // a cash withdrawal for every other TypeDebit.
                    case "es":
                        if (typedebit == RepCommon.TypeDebit.Vente)
                            return "Rendu monnaies";
                        else
                            return "Sortie de caisse";
                    case "ep":
                    case "epa":
                    case "ea":
                    case "ec":
                    case "eh":
                    case "rp":
                    case "ra":
                    case "rc":
                    case "rh":
                    case "rpp":
                    case "cpp":
                        return "Comptes clients";
                    default:
                        return "Remboursement";
                }
            else
                switch (type_reg)
                {
                    case "fc":
                        return "Frais de caisse";
                    case "ep":
                    case "epa":
                    case "ea":
                    case "ec":
                    case "eh":
                    case "rp":
                    case "ra":
                    case "rc":
                    case "rh":
                    case "rpp":
                    case "cpp":
                        return "Comptes clients";
                    default:
                        return "Encaissement";
                }
        }

        /// <summary>
        /// Creates the archive in a new temporary file and returns its path. Order matters. The AR_
        /// writers run first and collect signature failures into ListeErreurs. The documentation
        /// follows, then Erreur.log, which must come after every writer, then the audit logs, all
        /// written through sha256stream. The signature is added last, once that stream is closed.
        /// The hash covers entry contents only, in the order written, and this is the order in
        /// which the verifiers read the entries back.
        /// </summary>
        public string GenerationDeArchive(ContexteReplicateur ContexteMetier, DateTime DateTraitement, TypeGeneneration typeGeneneration)
        {
            using (var log = ContexteMetier.UseLog("Archivages"))
            {
                string NameFile = ContexteMetier.Daemon.GetNewTmpFilename();
                // The local FileStream is named File, so inside this method File refers to it and
                // not to System.IO.File. The finally below closes it even when a writer throws; in
                // that case a partial temporary file remains and no path is returned.
                FileStream File = new FileStream(NameFile, FileMode.Create);
                try
                {
                    using (ZipOutputStream zip = new ZipOutputStream(File))
                    {
                        // One hash instance serves the whole archive, and every byte written
                        // through sha256stream updates it.
                        HashAlgorithm HashAlgorithm = new SHA256Managed();
                        HashAlgorithm.Initialize();
                        List<string> ListeErreurs = new List<string>();

                        // Writing to this CryptoStream feeds the bytes to SHA-256 and passes the
                        // same bytes on to the zip's current entry. Each writer calls
                        // zip.PutNextEntry directly and then writes through this stream, so its
                        // content lands in the right entry while still being hashed. Disposing the
                        // stream at the end of the block finalizes the hash.
                        using (CryptoStream sha256stream = new CryptoStream(new NonClosingStream(zip), HashAlgorithm, CryptoStreamMode.Write))
                        {
                            // These are the writers common to every period: the seven R13 ticket
                            // writers, then the five R12 and R1213 invoice and duplicate writers.
                            // Their list order is the order of their entries in the zip and in the
                            // hash.
                            List<delegateAR> ListeFichier = new List<delegateAR>();
                            ListeFichier.Add(AR_R13_611);
                            ListeFichier.Add(AR_R13_612);
                            ListeFichier.Add(AR_R13_613T);
                            ListeFichier.Add(AR_R13_613G);
                            ListeFichier.Add(AR_R13_613F);
                            ListeFichier.Add(AR_R13_614);
                            ListeFichier.Add(AR_R13_63T);

                            ListeFichier.Add(AR_R12_61);
                            ListeFichier.Add(AR_R12_615);
                            ListeFichier.Add(AR_R12_616_TVA);
                            ListeFichier.Add(AR_R12_616_ACQ);
                            ListeFichier.Add(AR_R1213_62);

                            // Grand totals accumulate by period. A day adds the daily writers; a
                            // month adds the daily and monthly ones; a twelve-month window adds
                            // daily, monthly and exercise ones, for 14, 16 and 18 writers in
                            // total. A value outside the enum adds none of them.
                            switch (typeGeneneration)
                            {
                                case TypeGeneneration.JourDate:
                                    {
                                        ListeFichier.Add(AR_R13_63J);
                                        ListeFichier.Add(AR_R12_63J);
                                        break;

                                    }
                                case TypeGeneneration.MoisDate:
                                    {
                                        ListeFichier.Add(AR_R13_63J);
                                        ListeFichier.Add(AR_R12_63J);

                                        ListeFichier.Add(AR_R13_63M);
                                        ListeFichier.Add(AR_R12_63M);

                                        break;
                                    }
                                case TypeGeneneration.AnneDate:
                                    {
                                        ListeFichier.Add(AR_R13_63J);
                                        ListeFichier.Add(AR_R12_63J);

                                        ListeFichier.Add(AR_R13_63M);
                                        ListeFichier.Add(AR_R12_63M);

                                        ListeFichier.Add(AR_R13_63E);
                                        ListeFichier.Add(AR_R12_63E);
                                        break;
                                    }

                            }

                            // Each writer receives the instance's TGen rather than the
                            // typeGeneneration argument; when called from _WriteSql the two are
                            // the same value. Only AR_R13_63T logs and swallows its own
                            // exceptions, so an exception from any other writer stops the whole
                            // archive.
                            foreach (delegateAR generezip in ListeFichier)
                            {
                                generezip(ContexteMetier, DateTraitement, ListeErreurs, zip, sha256stream, TGen);
                            }

                            // sauvegarde la documentation
                            SauvegardeDoc(zip, sha256stream);

                            // sauvegarder les erreurs
                            SauvegardeErreur(zip, sha256stream, ListeErreurs);

                            // Audit logs are read from two folder levels under
                            // ZonePath/audit-nf525: each first-level folder, then each folder
                            // inside it. Directory.GetDirectories throws
                            // DirectoryNotFoundException when audit-nf525 does not exist, so that
                            // folder is required.
                            foreach (var dossier in Directory.GetDirectories(Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "audit-nf525")))
                            {
                                var alldossier = new DirectoryInfo(dossier).Name;
                                foreach (var journal in Directory.GetDirectories(dossier))
                                {
                                    // The file pattern narrows the logs to this NUR and period. A
                                    // day needs the exact name 'audit-nf525-YYYYMMDD-NUR7.log', a
                                    // month takes any name starting with the year and month, and
                                    // an annual archive takes any name starting with the year. The
                                    // annual pattern uses the calendar year of DateTraitement, not
                                    // the twelve-month window that CalculDate gives the data
                                    // files.
                                    string pattern = "";
                                    switch (typeGeneneration)
                                    {
                                        case TypeGeneneration.JourDate:
                                            pattern = $"audit-nf525-{DateTraitement:yyyyMMdd}-NUR{ContexteMetier.NUR}.log";
                                            break;
                                        case TypeGeneneration.MoisDate:
                                            pattern = $"audit-nf525-{DateTraitement:yyyyMM}*-NUR{ContexteMetier.NUR}.log";
                                            break;
                                        case TypeGeneneration.AnneDate:
                                            pattern = $"audit-nf525-{DateTraitement:yyyy}*-NUR{ContexteMetier.NUR}.log";
                                            break;
                                    }

                                    foreach (var fichier in Directory.GetFiles(journal, pattern))
                                    {
                                        AddFile(fichier, "audit-nf525/" + alldossier, zip, sha256stream);
                                    }
                                }
                            }
                        }
                        // Runs after the using block above has disposed sha256stream, which is
                        // what finalizes HashAlgorithm. Moving this call inside that block would
                        // read an unfinished hash.
                        SigneArchive(zip, HashAlgorithm);
                    }
                }
                finally
                {
                    // Closes the temporary file whether or not the archive completed.
                    File.Close();
                }
                // Callers receive the temporary path, and _WriteSql copies from it.
                return NameFile;
            }
        }

        /// <summary>
        /// Common shape of all AR_ writers. Signes collects readable signature-failure messages
        /// that end up in Erreur.log. The zip is used only to open entries, and sha256stream only
        /// to write their content.
        /// </summary>
        delegate void delegateAR(ContexteReplicateur ContexteMetier, DateTime DateTraitement,
               List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration);


        /// <summary>
        /// Writes the ticket-header file: one line per sale for this NUR in the window, with entity
        /// details, users, register, time, operation type, flags and stored signature. It then
        /// checks that signature against a freshly rebuilt signing chain. The pattern shared by
        /// every AR_ writer starts here: one query, a lazily opened entry, and a tab-joined row
        /// turned into comma-separated text. A finally closes the writer so its buffered text
        /// reaches the hash before the next writer opens its entry.
        /// </summary>
        private void AR_R13_611(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            // Remembers the NUR of the entry currently open. It is compared with the low 14 bits
            // of each row id to decide when a new entry is needed.
            long _nur = 0;
            string nom;
            StreamWriter far = null;
            try
            {
                nom = "";
                // typedate is always 'datecreate', and dateb..datef is the period window; the
                // query below includes both ends.
                CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                // Separate connection, used only by GetChaineVenteASigner inside the row callback,
                // so those lookups do not go through SQLReader while it is still delivering rows.
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    // Row ids carry the NUR in their low 14 bits (mask 16383) and a sequence above
                    // them (>> 14): id 16384*5+3 belongs to NUR 3 with sequence 5. The filter
                    // keeps only this NUR and opened sales in the window, and the sort puts rows
                    // in sequence order. The select-list order must match the ++indice reads below
                    // one for one, so inserting a column shifts every later field.
                    ContexteMetier.SQLReader(string.Format(@"SELECT l.no_ligvte, l.version, l.ticket,
re.raisonsociale, re.nom, re.adresse1, re.adresse2, re.adresse3, re.code_postal, re.ville, re.pays, re.siret, re.code_naf, re.tva_intra, ru.code_user, ru.nom || ' ' || ru.prenom, rp.code_user, rp.nom, e.caisse, l.heure, l.typevente, l.annulation, l.n_ligne, l.modeecole, COALESCE(l.tiketmail, false), COALESCE(l.tiketclient, false), COALESCE(l.nomlogiciel, ''), l.no_ligvteann,  l.signature
                        FROM ligvte AS l
                        LEFT JOIN rev_entite AS re USING(no_rev_entite)
                        LEFT JOIN rev_user AS ru USING(no_rev_user)
                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = l.no_rev_profil)
                        LEFT JOIN entvte AS e USING(no_entvte)
                        WHERE e.{3} >= '{0}' and e.{3} <= '{1}' and l.no_ligvte & 16383 = {2} and e.ouverture is not null
                         ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR, typedate
                        ), (data) =>
                        {
                            long NoLigVte = data.DataReader.GetInt64(0);

                            // Opens the entry on the first row, and again whenever the NUR in the
                            // row id changes; since the query keeps a single NUR, this happens
                            // once per run. When no row matches, no entry is created and the file
                            // is simply absent from the archive.
                            if (far == null || _nur != (NoLigVte & 16383))
                            {
                                _nur = (NoLigVte & 16383);
                                // Flushes the previous writer's buffered text into the hash while
                                // the old entry is still current. PutNextEntry then closes that
                                // zip entry itself.
                                far?.Close();

                                nom = NameFile("R13-611", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                // Each entry gets a new writer over sha256stream, so its text is
                                // hashed and then passed to the entry that PutNextEntry just
                                // opened.
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            // indice tracks the column just read. Column 0 was read above, so each
                            // ++indice moves to the next selected column, ending with the
                            // signature at column 28.
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();

                            sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
                            sb.Append("\t");
                            var ticket = Signature.FormatNF525DocumentTicket(NoLigVte);
                            sb.Append(ticket);
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525Version(data.DataReader.GetInt64(++indice)));// version
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // ticket
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // raisonsociale
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // nom
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // adresse1
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // adresse2
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // adresse3
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // code_postal
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // ville
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // pays
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // siret
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // code_naf
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // tva_intra
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // code_user
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // nom prenom
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); // code_user profil
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // nom profil
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // caisse
                            sb.Append("\t");
                            // Constant field written on every line. It takes no column, so indice
                            // does not move.
                            sb.Append("1");
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice))); // heure
                            sb.Append("\t");
                            // typevente and annulation are read together because the operation
                            // label comes from both: GetTypeOperation takes the TypeDebit cast
                            // from typevente and the cancellation flag.
                            var TypeDebit = (RepCommon.TypeDebit)data.DataReader.GetInt64(++indice);// typevente
                            var ticketAnnule = data.DataReader.GetBoolean(++indice);// annulation
                            sb.Append(Signature.GetTypeOperation(TypeDebit, ticketAnnule));
                            sb.Append("\t");
                            sb.Append("Ticket"); // source
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // n_ligne
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetBoolean(++indice) ? "MODE ECOLE" : "Normal"); // mode ecole
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetBoolean(++indice) ? "vrai" : "faux"); // ticket mail
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetBoolean(++indice) ? "vrai" : "faux"); // client
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // nomlogiciel
                            sb.Append("\t");
                            // no_ligvteann is nullable. When it is null the field stays empty but
                            // the tab is still written, so every line keeps the same number of
                            // fields.
                            if (!data.DataReader.IsDBNull(++indice)) sb.Append(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(indice))); // annule
                            sb.Append("\t");

                            // Commas inside data would break the CSV, so they become ';' before
                            // the signature is appended, and then every tab becomes a comma:
                            // 'A,B', a tab and 'C' turn into 'A;B,C'. The stored signature is
                            // itself tab-separated, so its parts become extra columns, while any
                            // commas inside it are left as they are.
                            sb.Replace(',', ';');
                            var signature = data.DataReader.GetString(++indice); // Signature
                            sb.Append(signature);
                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());

                            // The stored signature must hold at least three tab-separated parts,
                            // otherwise Split('\t')[2] throws. The third part is what
                            // Crypte.Verifier checks against the chain rebuilt from the database
                            // for this sale. A failure is recorded in Signes with the entry name
                            // and ticket; the line itself has already been written.
                            if (!Crypte.Verifier(Signature.GetChaineVenteASigner(contextread, NoLigVte), signature.Split('\t')[2]))
                            {
                                Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, ticket));
                            }
                        }
                    );
                }
            }
            finally
            {
                // Closing here flushes the last buffered lines even when the callback throws. far
                // is still null when no row matched.
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the ticket-line file: one line per sale detail, joined to its sale, product
        /// label, users, entity and register. It keeps the window, NUR filter and entry handling of
        /// AR_R13_611, but has no signature to check, so Signes is never touched.
        /// </summary>
        private void AR_R13_612(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nnur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                ContexteMetier.SQLReader(string.Format(@"SELECT d.no_detvte, d.no_ligvte, d.code_ligne, d.code, d.no_classification, l.exterieur, lp.libelle, d.qt_vte, d.code_tva, d.taxe1, 'A', d.pv, d.pvuht, d.pv, d.remise + d.remiseartttc, d.pvtht, d.pvtttc, lp.tailleenvente, lp.unite, l.typevente, l.annulation, rp.code_user, d.heure, re.code_entite, e.caisse, ru.code_user
                        FROM detvte as d
                        LEFT JOIN rev_user AS ru USING(no_rev_user)
                        LEFT JOIN libelleproduit as lp USING(no_libelleproduit)
                        LEFT JOIN ligvte AS l USING(no_ligvte)
                        LEFT JOIN rev_entite AS re USING(no_rev_entite)                       
                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = l.no_rev_profil)
                        LEFT JOIN entvte AS e USING(no_entvte)
                        WHERE e.{3} >= '{0}' and e.{3} <= '{1}' and l.no_ligvte & 16383 = {2} and e.ouverture is not null
                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14, d.code_ligne ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR, typedate
                ), (data) =>
                {
                    // Column 0 here is the detail id, not the sale id, so the entry switch and the
                    // first field use the detail id's low bits and number. The query itself
                    // filters on the sale id's NUR.
                    long NoLigVte = data.DataReader.GetInt64(0);


                    if (far == null || _nnur != (NoLigVte & 16383))
                    {
                        _nnur = NoLigVte & 16383;
                        far?.Close();

                        nom = NameFile("R13-612", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                        zip.PutNextEntry(new ZipEntry(nom));
                        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                    }
                    int indice = 0;

                    StringBuilder sb = new StringBuilder();
                    sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
                    sb.Append("\t");
                    sb.Append(Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(++indice)));
                    sb.Append("\t");
                    sb.Append(data.DataReader.GetString(++indice));
                    // The reference field comes next and reads column 3 or column 4, never both.
                    // When code is not null, GetString(indice++) reads column 3 and leaves indice
                    // at 4. Otherwise GetInt64(++indice) reads no_classification at column 4
                    // behind an 'RFS' prefix. Either way indice is 4 afterwards, so the exterieur
                    // read lands on column 5.
                    sb.Append("\t");

                    // reference
                    if (!data.DataReader.IsDBNull(++indice))
                        sb.Append(data.DataReader.GetString(indice++).Trim());
                    else
                        sb.Append("RFS" + Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice)));
                    sb.Append("\t");

                    // exterieur
                    if (data.DataReader.GetBoolean(++indice))
                        sb.Append("Ex");
                    else
                        sb.Append("In");
                    sb.Append("\t");

                    sb.Append(data.DataReader.GetString(++indice));
                    sb.Append("\t");

                    // The quantity is kept in a local because the metric conversion further down
                    // needs it again.
                    int quantite = data.DataReader.GetInt32(++indice);
                    sb.Append(quantite);
                    sb.Append("\t");

                    sb.Append(data.DataReader.GetString(++indice));
                    sb.Append("\t");

                    sb.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    // Column 10 is the constant 'A' from the select list.
                    sb.Append(data.DataReader.GetString(++indice));
                    sb.Append("\t");

                    // Six amounts follow in columns 11 to 16, in select order: pv, pvuht, pv
                    // again, the two discounts summed by the query, pvtht and pvtttc.
                    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    sb.AppendFormat(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                    sb.Append("\t");

                    // Columns 17 and 18 give the sale size and the metric system; the system is
                    // cast straight from its stored integer.
                    int unit = data.DataReader.GetInt32(++indice);
                    RepCommon.SystemeMetrique metrique = (RepCommon.SystemeMetrique)data.DataReader.GetInt32(++indice);
                    // Without a metric system, two empty fields are written so later columns stay
                    // aligned. Otherwise the quantity converted with the sale size is written,
                    // followed by the unit symbol.
                    if (metrique == RepCommon.SystemeMetrique.AUCUN)
                    {
                        sb.Append("\t");
                        sb.Append("\t");
                    }
                    else
                    {
                        sb.Append(ConvertionMetrique.Qte(metrique, Convert.ToDecimal(quantite), unit));
                        sb.Append("\t");
                        sb.Append(ConvertionMetrique.SymboleMetrique(metrique));
                        sb.Append("\t");
                    }

                    var TypeDebit = (RepCommon.TypeDebit)data.DataReader.GetInt64(++indice);// typevente
                    var ticketAnnule = data.DataReader.GetBoolean(++indice);// annulation
                    sb.Append(Signature.GetTypeOperation(TypeDebit, ticketAnnule));
                    sb.Append("\t");
                    sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); //vendeur
                    sb.Append("\t");
                    sb.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice))); // heure
                    sb.Append("\t");
                    sb.Append(data.DataReader.GetString(++indice));
                    sb.Append("\t");
                    sb.Append(data.DataReader.GetString(++indice));
                    sb.Append("\t");
                    sb.Append(data.DataReader.GetString(++indice));

                    // Same comma and tab conversion as the header file, but with no signature
                    // appended and no trailing separator after the last field.
                    sb.Replace(',', ';').Replace('\t', ',');
                    far.WriteLine(sb.ToString());

                }
                );
            }
            finally
            {
                far?.Close();
            }

        }

        /// <summary>
        /// Writes the per-sale VAT breakdown from tvavte, reading the eight selected columns in
        /// order. Entries are keyed by the VAT row's own id and sorted by sale, then VAT line. No
        /// signature is checked.
        /// </summary>
        private void AR_R13_613T(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                ContexteMetier.SQLReader(string.Format(@"SELECT ta.no_tvavte, ta.no_ligvte, ta.pvtht, ta.code_tva, ta.taxe1, ta.tva, ta.remisettc + ta.remiseartttc, ta.pvtttc  
                        FROM tvavte as ta
                        LEFT JOIN ligvte AS l USING(no_ligvte)  
                        LEFT JOIN rev_entite AS re USING(no_rev_entite)                        
                        LEFT JOIN entvte AS e USING(no_entvte)
                        WHERE e.{3} >= '{0}' and e.{3} <= '{1}' and l.no_ligvte & 16383 = {2} and e.ouverture is not null
                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14, ta.code_ligne ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR, typedate), (data) =>
{
    long NoLigVte = data.DataReader.GetInt64(0);

    if (far == null || _nur != (NoLigVte & 16383))
    {
        _nur = NoLigVte & 16383;
        far?.Close();

        nom = NameFile("R13-613T", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    int indice = 0;

    StringBuilder sb = new StringBuilder();
    sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(data.DataReader.GetString(++indice));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));

    sb.Replace(',', ';').Replace('\t', ',');
    far.WriteLine(sb.ToString());

}
);
            }
            finally
            {
                far?.Close();
            }

        }

        /// <summary>
        /// Writes one totals line per sale: the id, the id again, the HT total, the TTC total and
        /// the ticket-level discount. The query turns a null discount into 0.
        /// </summary>
        private void AR_R13_613G(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {

            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                ContexteMetier.SQLReader(string.Format(@"SELECT l.no_ligvte, l.no_ligvte, l.pvtht, l.pvtttc, COALESCE(l.remisettc, 0)
                        FROM ligvte AS l
                        LEFT JOIN rev_entite AS re USING(no_rev_entite)
                        LEFT JOIN entvte AS e USING(no_entvte)
                        WHERE e.{3} >= '{0}' and e.{3} <= '{1}' and l.no_ligvte & 16383 = {2} and e.ouverture is not null
                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR, typedate), (data) =>
{
    long NoLigVte = data.DataReader.GetInt64(0);

    if (far == null || _nur != (NoLigVte & 16383))
    {
        _nur = NoLigVte & 16383;
        far?.Close();

        nom = NameFile("R13-613G", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    int indice = 0;

    StringBuilder sb = new StringBuilder();
    sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
    sb.Append("\t");
    // Column 1 repeats the sale id already written from NoLigVte, so it is skipped without being
    // read, and the next read is column 2.
    indice++;
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));


    sb.Replace(',', ';').Replace('\t', ',');
    far.WriteLine(sb.ToString());

}
);
            }
            finally
            {
                far?.Close();
            }

        }


        /// <summary>
        /// Writes one line per sale with its card account id and the two point values. The ticket
        /// field is derived from the sale id itself, not from a column, so the three reads cover
        /// columns 1 to 3.
        /// </summary>
        private void AR_R13_613F(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {

            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                ContexteMetier.SQLReader(string.Format(@"SELECT l.no_ligvte,  l.no_carte_compte, l.n_point, l.soldepoint
                        FROM ligvte AS l
                        LEFT JOIN rev_entite AS re USING(no_rev_entite)
                        LEFT JOIN entvte AS e USING(no_entvte)
                        WHERE e.{3} >= '{0}' and e.{3} <= '{1}' and l.no_ligvte & 16383 = {2} and e.ouverture is not null
                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR, typedate), (data) =>
{
    long NoLigVte = data.DataReader.GetInt64(0);

    if (far == null || _nur != (NoLigVte & 16383))
    {
        _nur = NoLigVte & 16383;
        far?.Close();

        nom = NameFile("R13-613F", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    int indice = 0;

    StringBuilder sb = new StringBuilder();
    sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentTicket(NoLigVte));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice)));
    sb.Append("\t");
    sb.Append(data.DataReader.GetInt32(++indice));
    sb.Append("\t");
    sb.Append(data.DataReader.GetInt32(++indice));

    sb.Replace(',', ';').Replace('\t', ',');
    far.WriteLine(sb.ToString());
}
);
            }
            finally
            {
                far?.Close();
            }

        }


        /// <summary>
        /// Writes the payments file: one line per payment of each opened sale in the window,
        /// skipping payment types whose flag has bit 4096 set. The category comes from
        /// GetTypeReglement, and the label is replaced for change returned, so label changes touch
        /// both places.
        /// </summary>
        private void AR_R13_614(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {

            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                // Format arguments are numbered differently from the other writers: {2} is the
                // 4096 flag bit, {3} the NUR and {4} the date column. 'flag & 4096 <> 4096' keeps
                // rows where that bit is clear, so a flag of 4097 is excluded and a flag of 1 is
                // kept. Rows are sorted by sale, then by the payment id's NUR and sequence.
                ContexteMetier.SQLReader(string.Format(@"SELECT mr.no_modreg, mr.no_ligvte, mr.rg, rr.type_reg, rr.libelle, l.typevente, mo.code_int_a, mr.taux, rr.libelledevise, mr.valeurdevise, l.annulation, rp.code_user, l.heure, l.no_carte_compte 
                        FROM modreg as mr
                        LEFT JOIN rev_reglement as rr USING(no_rev_reglement)
						LEFT JOIN monnaies as mo on(mo.no_monnaies = rr.no_monnaies) 
                        LEFT JOIN ligvte AS l USING(no_ligvte)
                        LEFT JOIN rev_entite AS re USING(no_rev_entite)
                        LEFT JOIN rev_user AS ru USING(no_rev_user)
                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = l.no_rev_profil)
                        LEFT JOIN entvte AS e USING(no_entvte)
                        WHERE e.{4} >= '{0}' and e.{4} <= '{1}' AND rr.flag & {2} <> {2} and l.no_ligvte & 16383 = {3} and e.ouverture is not null
                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14, mr.no_modreg & 16383, mr.no_modreg >> 14", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), 4096, ContexteMetier.NUR, typedate), (data) =>
{
    long NoLigVte = data.DataReader.GetInt64(0);

    if (far == null || _nur != (NoLigVte & 16383))
    {
        _nur = NoLigVte & 16383;
        far?.Close();

        nom = NameFile("R13-614", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    int indice = 0;

    StringBuilder sb = new StringBuilder();
    sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(++indice)));
    sb.Append("\t");
    // Columns 2 to 5 (rg, type_reg, libelle, typevente) are read into locals first, because the
    // category, the label override and the operation type further down all need them.
    var regte = data.DataReader.GetDecimal(++indice);
    var type_reg = data.DataReader.GetString(++indice).ToLower();
    var libelle = data.DataReader.GetString(++indice);
    var ocm = data.DataReader.GetInt64(++indice);
    var typedebit = (RepCommon.TypeDebit)ocm;//typevente
    sb.Append(GetTypeReglement(regte, type_reg, typedebit));
    sb.Append("\t");
    sb.Append(type_reg);
    sb.Append("\t");
    // A negative 'es' amount is change returned and is labelled 'rendu monnaies' whatever the
    // configured label; every other payment keeps its own libelle.
    if (regte < 0 && type_reg == "es")
        sb.Append("rendu monnaies");
    else
        sb.Append(libelle);
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(regte));
    sb.Append("\t");
    // Constant field with no column read behind it.
    sb.Append("1");
    sb.Append("\t");
    sb.Append(data.DataReader.GetString(++indice));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentTaux(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(data.DataReader.GetString(++indice));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    var ticketAnnule = data.DataReader.GetBoolean(++indice);// annulation
    sb.Append(Signature.GetTypeOperation((typedebit), ticketAnnule));
    sb.Append("\t");
    sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); //vendeur
    sb.Append("\t");
    sb.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice))); // heure
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice)));

    sb.Replace(',', ';').Replace('\t', ',');
    far.WriteLine(sb.ToString());
}
);
            }
            finally
            {
                far?.Close();
            }

        }

        /// <summary>
        /// Writes the duplicate-print file and checks each duplicate's stored signature. The window
        /// applies to the print time itself rather than to a sale date column, and the NUR comes
        /// from the duplicate id. Sale duplicates and invoice duplicates both appear, told apart by
        /// whether no_ligvte is set.
        /// </summary>
        private void AR_R1213_62(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    // The range is half-open: heure >= dateb and heure < datef + 1 day, so prints
                    // at any time on the last day are included. For a monthly run ending on day
                    // 30, the upper bound is the first day of the next month, which is excluded.
                    ContexteMetier.SQLReader(string.Format(@"SELECT du.no_duplicata, du.no_ligvte, f.codefsoc, f.annee, f.codefacture, du.ticket, du.type_impression, ru.code_user, du.heure, COALESCE(du.version, 0), COALESCE(du.motif, ''), du.signature
                        FROM duplicata as du
                        LEFT JOIN rev_user AS ru USING(no_rev_user)
                        LEFT JOIN facture AS f USING(no_facture)                    
                        WHERE du.heure >= '{0}' and du.heure < '{1}' and du.no_duplicata & 16383 = {2}
                        ORDER BY du.no_duplicata & 16383, du.no_duplicata >> 14 ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef.AddDays(1)), ContexteMetier.NUR
                        ), (data) =>
                        {
                            long NoLigVte = data.DataReader.GetInt64(0);

                            if (far == null || _nur != (NoLigVte & 16383))
                            {
                                _nur = (NoLigVte & 16383);
                                far?.Close();

                                nom = NameFile("R1213-62", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();

                            sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
                            sb.Append("\t");
                            // Column 1 is the sale id. When it is set, the sale ticket is
                            // formatted and indice jumps by 3 to column 4, skipping the invoice
                            // columns 2 to 4. When it is null, the duplicate belongs to an
                            // invoice, and the reference is codefsoc + annee + number from columns
                            // 2, 3 and 4. Either way the next read is column 5.
                            var ticket = "";

                            // est ce une facture ?
                            if (!data.DataReader.IsDBNull(++indice))
                            {
                                ticket = Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(indice));
                                indice += 3;
                            }
                            else
                            {
                                var codefsoc = data.DataReader.GetString(++indice);
                                var annee = data.DataReader.GetString(++indice);
                                ticket = codefsoc + annee + Signature.FormatNF525DocumentNoInterne2(data.DataReader.GetInt64(++indice));
                            }
                            sb.Append(ticket);
                            sb.Append("\t");
                            // Column 5 is the duplicate's ticket number, written as a plain
                            // integer.
                            sb.Append(data.DataReader.GetInt64(++indice));

                            sb.Append("\t");
                            // type_impression is cast to TypeDocumment and written by enum name; a
                            // number with no matching member is written as digits by ToString.
                            sb.Append(((RepCommon.TypeDocumment)data.DataReader.GetInt32(++indice)).ToString()); // document
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); // code user
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice))); // heure
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525Version(data.DataReader.GetInt64(++indice))); // version 
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice)); // motif
                            sb.Append("\t");

                            // Same order as the header file: commas in the data are replaced, the
                            // signature is appended, then tabs become commas.
                            sb.Replace(',', ';');
                            var signature = data.DataReader.GetString(++indice); // Signature
                            sb.Append(signature);
                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());

                            // Verification rebuilds the duplicate's signing chain on contextread
                            // from its id. A mismatch is logged with the reference built above.
                            if (!Crypte.Verifier(Signature.GetChaineDuplicataASigner(contextread, NoLigVte), signature.Split('\t')[2]))
                            {
                                Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, ticket));
                            }
                        }
                    );
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the invoice header file and checks each stored invoice signature: one line per
        /// invoice created in the window for this NUR, built from 59 selected columns read in
        /// order. Besides invoice fields, each line flattens the linked sales or stock movements,
        /// their dates, and the reference of the invoice whose no_last_facture points to this one.
        /// It also carries the issuing entity and the billed customer.
        /// </summary>
        private void AR_R12_61(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    // Two correlated subqueries return arrays: the linked document ids ordered by
                    // id, and the distinct document dates. Unlike the sale writers, rows are
                    // sorted by invoice code (codefsoc, annee, codefacture), and the window
                    // applies to datecreation with both ends included.
                    ContexteMetier.SQLReader(string.Format(@"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, COALESCE(f.sens, 0), f.type, f.t_annulation or f.no_last_facture is not null, f.datecreation, f.heure,     
                        (SELECT ARRAY_ACCUM(no_doc) FROM ((SELECT no_ligvte as no_doc FROM ligvtefacture as lf WHERE lf.no_facture = f.no_facture
                                UNION
                         SELECT no_mvtmagasin as no_doc FROM mvtmagasinfacture as lf WHERE lf.no_facture = f.no_facture) ORDER BY no_doc) as doc),
                        (SELECT ARRAY_ACCUM(distinct date_doc) FROM ((SELECT date_vte as date_doc, lf.no_ligvte as no_doc  FROM ligvtefacture as lf LEFT JOIN ligvte USING(no_ligvte) LEFT JOIN entvte USING(no_entvte) WHERE lf.no_facture = f.no_facture
                        UNION
                         SELECT datevaleur as date_doc, lf.no_mvtmagasin as no_doc FROM mvtmagasinfacture as lf LEFT JOIN mvtmagasin USING(no_mvtmagasin) WHERE lf.no_facture = f.no_facture) ORDER BY no_doc) as doc),
                         of.codefsoc, of.annee, of.codefacture, rp.code_user, 
                        re.no_rev_entite, re.nom, re.raisonsociale, re.adresse1, re.adresse2, re.adresse3, re.code_postal, re.ville, re.pays,
                        COALESCE(re.formejuridique, ''), COALESCE(re.capitalsocial, ''), COALESCE(re.tva_intra,''), COALESCE(re.siret,''), COALESCE(re.rcs,''), COALESCE(re.villedugreffe,''), COALESCE(re.rm,''), COALESCE(re.code_naf,''),
                         f.ac_raisonsociale != '', f.no_rev_client, f.no_membre,  f.ac_nom,  f.ac_raisonsociale, f.ac_adresse1, f.ac_adresse2,  f.ac_adresse3,  f.ac_code_poste,  f.ac_ville, COALESCE(f.ac_pays, ''), COALESCE(f.ac_tva_intra, ''), COALESCE(f.ac_siret, ''), COALESCE(f.ac_rcs, ''), 
                           f.ecotaxeht, f.pvtht, COALESCE(f.remisettc, 0), COALESCE(f.frais, 0), COALESCE(f.tva, 0), f.pvtttc, COALESCE(f.acompte, 0), COALESCE(f.montantnet ,0), f.version, f.nomlogiciel, COALESCE(f.typeversion, 0), f.dateexigibilite, f.signature
                        FROM facture as f
                        LEFT JOIN rev_entite AS re USING(no_rev_entite) 
                        LEFT JOIN rev_entite AS rc ON(rc.no_rev_entite = f.no_rev_client) 
                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = f.no_rev_profil)
                        LEFT JOIN facture AS of ON(of.no_last_facture = f.no_facture)
                       
                        WHERE f.datecreation >= '{0}' and f.datecreation <= '{1}' and f.no_facture & 16383 = {2}
                        ORDER BY f.codefsoc, f.annee, f.codefacture ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR
                        ), (data) =>
                        {
                            long NoLigVte = data.DataReader.GetInt64(0);

                            if (far == null || _nur != (NoLigVte & 16383))
                            {
                                _nur = (NoLigVte & 16383);
                                far?.Close();

                                nom = NameFile("R12-61", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();
                            string NoFacture = Signature.FormatNF525DocumentNoInterne(NoLigVte);
                            sb.Append(NoFacture);
                            sb.Append("\t");
                            var codefsoc = data.DataReader.GetString(++indice);
                            var annee = data.DataReader.GetString(++indice);
                            var ticket = codefsoc + annee + Signature.FormatNF525DocumentNoInterne2(data.DataReader.GetInt64(++indice));
                            sb.Append(ticket);
                            sb.Append("\t");

                            // A sens of -1 gives 'Avoir' and 1 gives 'Facture'. Anything else
                            // gives 'Autre', including the 0 the query substitutes for null.
                            int sens = data.DataReader.GetInt32(++indice);
                            string source = "Autre";
                            if (sens == -1)
                                source = "Avoir";
                            else if (sens == 1)
                                source = "Facture";
                            sb.Append(source);
                            sb.Append("\t");
                            string typedoc = "";
                            string lettredoc = "";
                            // type picks the label and the one-letter prefix used for linked
                            // documents: 0 gives Ticket/T, 1 Destockage/D and 2 Interne/I. Any
                            // other value leaves both empty, so the field is blank and linked ids
                            // get no prefix.
                            int type = data.DataReader.GetInt32(++indice);
                            switch (type)
                            {
                                case 0:
                                    typedoc = "Ticket";
                                    lettredoc = "T";
                                    break;
                                case 1:
                                    typedoc = "Destockage";
                                    lettredoc = "D";
                                    break;
                                case 2:
                                    typedoc = "Interne";
                                    lettredoc = "I";
                                    break;
                            }
                            sb.Append(typedoc);
                            sb.Append("\t");

                            // Column 6 is true when the invoice is cancelled or has been replaced
                            // by a later one, and is written as 'Annuler' or 'Normal'.
                            var aligner = data.DataReader.GetBoolean(++indice);// annulation/avoir
                            sb.Append(aligner ? "Annuler" : "Normal");
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDate(data.DataReader.GetDateTime(++indice))); // date facture
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice))); // heure
                            sb.Append("\t");

                            // des documents lié => bl ou ticket
                            long[] ListeNoDoc = (long[])data.DataReader.GetValue(++indice);
                            // Linked ids get the document letter, are joined with '|', and the
                            // trailing '|' is cut: ids 12 and 15 on a ticket invoice give
                            // 'T<12>|T<15>' in NoInterne format. An empty array leaves the field
                            // empty.
                            String docz = "";
                            foreach (var no in ListeNoDoc)
                                docz += lettredoc + Signature.FormatNF525DocumentNoInterne(Convert.ToInt64(no)) + "|";
                            if (docz != "")
                                docz = docz.Substring(0, docz.Length - 1);
                            sb.Append(docz);
                            sb.Append("\t");

                            // Dates are joined the same way. They come from a DISTINCT aggregate,
                            // so two documents of the same day give one date, and the list need
                            // not line up one to one with the ids.
                            DateTime[] ListeDateTicket = (DateTime[])data.DataReader.GetValue(++indice);
                            docz = "";
                            foreach (var dt in ListeDateTicket)
                                docz += Signature.FormatNF525DocumentDate(Convert.ToDateTime(dt)) + "|";
                            if (docz != "")
                                docz = docz.Substring(0, docz.Length - 1);
                            sb.Append(docz);
                            sb.Append("\t");

                            // The replaced-invoice reference comes from columns 11 to 13. When
                            // of.codefsoc is null, the field stays empty and indice jumps by 2 to
                            // 13, so both branches leave the next read on column 14.
                            if (!data.DataReader.IsDBNull(++indice))
                            {
                                var codefsoc_of = data.DataReader.GetString(indice);
                                var annee_of = data.DataReader.GetString(++indice);
                                var ticket_of = codefsoc_of + annee_of + Signature.FormatNF525DocumentNoInterne2(data.DataReader.GetInt64(++indice));
                                sb.Append(ticket_of);
                            }
                            else
                            {
                                sb.Append("");
                                indice += 2;
                            }
                            sb.Append("\t");

                            sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); // code user
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); // no entite
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  // nom
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // raison_sociale
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // adresse1
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // adresse2
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // adresse3
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // code postal
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // ville
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // pays
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // forme juridique
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // capitalsocial
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // tva intra
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // siret
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // rcs
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // ville du greffe
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // registre des metiers
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // code_naf
                            sb.Append("\t");
                            // The customer is 'PROFESSIONNEL' unless the invoice is ticket-based
                            // and column 32 is false. A destockage or internal invoice is
                            // therefore always professional, and a ticket invoice is professional
                            // only when ac_raisonsociale is non-empty.
                            var particulier = "PARTICULIER";
                            var client_fac = data.DataReader.GetBoolean(++indice);
                            if (lettredoc != "T" || client_fac)
                                particulier = "PROFESSIONNEL";
                            sb.AppendFormat(particulier); // pro
                            sb.Append("\t");

                            // Column 33 decides the customer id. When no_rev_client is set, it is
                            // written with an 'I' prefix, and GetInt64(indice++) leaves indice at
                            // 34. Otherwise no_membre at column 34 is written with a 'C' prefix.
                            // Both paths continue from column 35, ac_nom.
                            if (!data.DataReader.IsDBNull(++indice))
                                sb.AppendFormat("I" + Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(indice++)));// no_membre interne entreprise
                            else
                                sb.AppendFormat("C" + Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice)));// no_membre client facturé
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_nom
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_raisonsociale
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_adresse1
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_adresse2
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_adresse3
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_code_poste 
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_ville
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //ac_pays
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //tva_intra
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //siret
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice));  //rcs
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); // eco-taxe ht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); // ht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); // remise
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); // frais
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); // tva
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); // ttc
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //acompte
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //nets a payer
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525Version(data.DataReader.GetInt64(++indice))); // version 
                            sb.Append("\t");

                            sb.Append(data.DataReader.GetString(++indice)); // nom logiciel
                            sb.Append("\t");

                            // A typeversion of 1 is written as 'Non'. Every other value, including
                            // the 0 from the COALESCE, is written as 'Oui'.
                            sb.Append(data.DataReader.GetInt32(++indice) == 1 ? "Non" : "Oui"); // type version
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDate(data.DataReader.GetDateTime(++indice))); // date exigibilité facture
                            sb.Append("\t");


                            sb.Replace(',', ';');
                            var signature = data.DataReader.GetString(++indice); // Signature
                            sb.Append(signature);
                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());

                            // The error text carries both the internal invoice number and the
                            // invoice code, so a failure can be traced from either one.
                            if (!Crypte.Verifier(Signature.GetChaineFactureASigner(contextread, NoLigVte), signature.Split('\t')[2]))
                            {
                                Signes.Add(string.Format("Fichier {0} Facture {1} : erreur de signature", nom, NoFacture + " - " + ticket));
                            }
                        }
                    );
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes one line per invoice line, sorted by invoice code, then line number. Each invoice
        /// reaches its lines through facturelien and facturelig with LEFT JOINs. No signature is
        /// checked here.
        /// </summary>
        private void AR_R12_615(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    ContexteMetier.SQLReader(string.Format(@"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, fl.no_facturelig, fl.nligne, COALESCE(fl.code_modele, ''), COALESCE(fl.niveau1, ''), COALESCE(fl.niveau2, ''), COALESCE(fl.niveau3, ''), COALESCE(fl.niveau4, ''), COALESCE(fl.taille, '') ,COALESCE(fl.libelleproduit, ''), fl.qt_vte, COALESCE(fl.unite, ''), fl.pvuht, fl.pvtht, fl.code_tva, fl.taxe1, fl.pvuttc, fl.tva, fl.pvtttc, fl.dateliv, COALESCE(fl.code, ''),fl.ecotaxe, fl.ecotaxeht, fl.remiseht, fl.remisettc
                        FROM facture as f
                        LEFT JOIN rev_entite AS re USING(no_rev_entite) 
                        LEFT JOIN rev_entite AS rc ON(rc.no_rev_entite = f.no_rev_client) 
                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = f.no_rev_profil)
                        LEFT JOIN facturelien as flien USING(no_facture)                        
                        LEFT JOIN facturelig as fl USING(no_facturelien)
                        WHERE f.datecreation >= '{0}' and f.datecreation <= '{1}' and f.no_facture & 16383 = {2}
                        ORDER BY f.codefsoc, f.annee, f.codefacture, fl.nligne ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR
                        ), (data) =>
                        {
                            long NoLigVte = data.DataReader.GetInt64(0);

                            if (far == null || _nur != (NoLigVte & 16383))
                            {
                                _nur = (NoLigVte & 16383);
                                far?.Close();

                                nom = NameFile("R12-615", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();
                            sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
                            sb.Append("\t");
                            var codefsoc = data.DataReader.GetString(++indice);
                            var annee = data.DataReader.GetString(++indice);
                            var ticketfacture = codefsoc + annee + Signature.FormatNF525DocumentNoInterne2(data.DataReader.GetInt64(++indice));
                            sb.Append(ticketfacture);
                            sb.Append("\t");

                            sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice))); // no_facturelig
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetInt32(++indice).ToString()); // nligne
                            sb.Append("\t");
                            string libelle = "";
                            // Columns 6 to 11 (model code, four levels, size) are merged into one
                            // label: each step trims the text so far, then adds a space and the
                            // next part. With parts A, '' and C the steps give ' A', 'A ' and 'A
                            // C', so empty middle parts leave no double spaces. An empty last part
                            // leaves one trailing space.
                            for (int i = 0; i < 6; i++)
                            {
                                libelle = libelle.Trim() + " " + data.DataReader.GetString(++indice);
                            }
                            sb.AppendFormat(libelle); // libelle
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // libelleproduit
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetInt32(++indice).ToString()); // qte
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); // unite
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));// unitaire ht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));// total ht
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetInt32(++indice).ToString());//code_tva
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(++indice)));//taxe
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //unitaire ttc
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //tva
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //total ttc
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentDate(data.DataReader.GetDateTime(++indice))); //date_livraison
                            sb.Append("\t");
                            sb.AppendFormat(data.DataReader.GetString(++indice)); //code
                            sb.Append("\t");
                            // ecotaxe is a flag written as 'oui' or 'non'; the amount itself comes
                            // in the next field.
                            sb.AppendFormat(data.DataReader.GetBoolean(++indice) ? "oui" : "non");//ecotaxe
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //ecotaxe ht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //remiseht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice))); //remisettc
                            sb.Append("\t");

                            sb.Replace(',', ';');
                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());
                        }
                    );
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the invoice VAT breakdown from tvafacture: one line per VAT row, sorted by
        /// invoice code, then VAT line, with the two discount amounts summed by the query. No
        /// signature is checked.
        /// </summary>
        private void AR_R12_616_TVA(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {

                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    ContexteMetier.SQLReader(string.Format(@"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, tf.pvtht,tf.tva,tf.code_tva,tf.taxe1,tf.ecotaxeht,tf.remisettc + tf.remiseartttc 
                        FROM facture as f
                        LEFT JOIN tvafacture AS tf USING(no_facture)
                       
                        WHERE f.datecreation >= '{0}' and f.datecreation <= '{1}' and f.no_facture & 16383 = {2}
                        ORDER BY f.codefsoc, f.annee, f.codefacture,tf.code_ligne  ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR
                        ), (data) =>
                        {
                            long NoLigVte = data.DataReader.GetInt64(0);

                            if (far == null || _nur != (NoLigVte & 16383))
                            {
                                _nur = (NoLigVte & 16383);
                                far?.Close();

                                nom = NameFile("R12-616-TVA", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();
                            sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
                            sb.Append("\t");
                            var codefsoc = data.DataReader.GetString(++indice);
                            var annee = data.DataReader.GetString(++indice);
                            var ticketfacture = codefsoc + annee + Signature.FormatNF525DocumentNoInterne2(data.DataReader.GetInt64(++indice));
                            sb.Append(ticketfacture);
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));//pvtht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));//tva
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetInt32(++indice).ToString());//code_tva
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(++indice)));//taxe1
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));//ecotaxeht
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));//remisettc
                            sb.Append("\t");

                            sb.Replace(',', ';');
                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());
                        }
                    );
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the payments recorded on invoices. The filter on no_facturemodreg drops the rows
        /// the LEFT JOINs produce for invoices without a payment, so only real payments appear,
        /// sorted by invoice code, link and payment id.
        /// </summary>
        private void AR_R12_616_ACQ(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    ContexteMetier.SQLReader(string.Format(@"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, 
                        fmr.no_modreg, fmr.type_reg, fmr.libelle, fmr.rg FROM facture as f
                        LEFT JOIN facturelien AS fl USING(no_facture)
                        LEFT JOIN facturemodreg AS fmr USING(no_facturelien)
                       
                        WHERE f.datecreation >= '{0}' and f.datecreation <= '{1}' and f.no_facture & 16383 = {2} and no_facturemodreg is not null
                        ORDER BY f.codefsoc, f.annee, f.codefacture,fl.no_facturelien, fmr.no_modreg  ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR
                        ), (data) =>
                        {
                            long NoLigVte = data.DataReader.GetInt64(0);

                            if (far == null || _nur != (NoLigVte & 16383))
                            {
                                _nur = (NoLigVte & 16383);
                                far?.Close();

                                nom = NameFile("R12-616-ACQ", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();
                            sb.Append(Signature.FormatNF525DocumentNoInterne(NoLigVte));
                            sb.Append("\t");
                            var codefsoc = data.DataReader.GetString(++indice);
                            var annee = data.DataReader.GetString(++indice);
                            var ticketfacture = codefsoc + annee + Signature.FormatNF525DocumentNoInterne2(data.DataReader.GetInt64(++indice));
                            sb.Append(ticketfacture);
                            sb.Append("\t");
                            sb.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice)));//fmr.no_modreg
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice));//fmr.type_reg
                            sb.Append("\t");
                            sb.Append(data.DataReader.GetString(++indice));//fmr.libelle
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));//fmr.rg
                            sb.Append("\t");

                            sb.Replace(',', ';');
                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());
                        }
                    );
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the ticket grand-total file: one line per grandticket row whose sale falls in the
        /// window, with each stored signature checked. Unlike the sale writers, its query has no
        /// ouverture condition. It is the only writer that catches its own exceptions: a failure is
        /// logged as a warning, the lines already written stay in the entry, and the archive
        /// carries on.
        /// </summary>
        private void AR_R13_63T(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    ContexteMetier.SQLReader(string.Format(@"SELECT e.no_ligvte, e.montantpartaux, e.heurecloture, e.gt, e.gtr, e.gtp, l.modeecole, e.signature, e.no_ligvte
                        FROM grandticket AS e
                        LEFT JOIN ligvte as l USING(no_ligvte)
                        LEFT JOIN entvte AS ee USING(no_entvte)
                         WHERE ee.{3} >= '{0}' and ee.{3} <= '{1}' and l.no_ligvte & 16383 = {2}
                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14 ", StringSQL.FormatSQLDate(dateb), StringSQL.FormatSQLDate(datef), ContexteMetier.NUR, typedate), (data) =>
{
    // The entry is opened on the first row only. All rows share the query's single NUR, so _nur is
    // just set and never compared.
    if (far == null)
    {
        _nur = ContexteMetier.NUR;
        far?.Close();

        nom = NameFile("R13-63T", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    // Starts at -1 because column 0 is read through ++indice below, whereas the other writers read
    // column 0 before counting.
    int indice = -1;

    StringBuilder sb = new StringBuilder();
    var ticket = Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++indice));

    // A grand ticket without heurecloture (column 2) is reported as a signature error and left out
    // of the file. The entry is already open at that point, so a window in which every row lacks
    // the value yields an empty entry.
    if (data.DataReader.IsDBNull(2))
    {
        Signes.Add(string.Format("Fichier {0} grandticket ticket : {1} : erreur de signature", nom, ticket));
        return;
    }

    sb.Append(ticket);
    sb.Append("\t");
    if (!data.DataReader.IsDBNull(++indice))
        sb.Append(data.DataReader.GetString(indice));
    else
        sb.Append("null");
    sb.Append("\t");
    if (!data.DataReader.IsDBNull(++indice))
        sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(indice)));
    else
        sb.Append("null");
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(data.DataReader.GetBoolean(++indice) ? "MODE ECOLE" : "Normal");
    sb.Append("\t");
    // Commas are replaced twice: before the signature, as in the other files, and again after it,
    // so here commas inside the signature also become ';'.
    sb.Replace(',', ';');
    var signature = data.DataReader.GetString(++indice); // Signature
    sb.Append(signature);
    sb.Replace(',', ';');
    sb.Replace('\t', ',');
    far.WriteLine(sb.ToString());

    // Column 8 repeats the sale id and is the key for rebuilding the grand-ticket signing chain.
    if (!Crypte.Verifier(Signature.GetChaineGrandTicketASigner(contextread,
        data.DataReader.GetInt64(++indice)),
        signature.Split('\t')[2]))
    {
        Signes.Add(string.Format("Fichier {0} grandticket {1} : erreur de signature", nom, ticket));
    }
}
);
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed after logging. The archive is still finished and
                // signed with whatever this writer wrote, and nothing is added to Signes for the
                // failure.
                ContexteMetier.Logs.Warning(e);
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the daily grand-total file for sales and checks each signature against the chain
        /// rebuilt for that day. Rows come from grandtotal and are selected by their code rather
        /// than by a date column.
        /// </summary>
        private void AR_R13_63J( ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip,  CryptoStream sha256stream,  TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    // code_grandtotal starts with the day as yyyyMMdd. Compared as text between
                    // dateb and datef followed by 9999, the range keeps every code for the days in
                    // the window. For a single day D the range is 'D' to 'D9999', so D plus a
                    // numeric suffix is kept, while the next day's code, larger in its day digits,
                    // is left out. The dates are formatted directly here, not through
                    // FormatSQLDate.
                    ContexteMetier.SQLReader(string.Format(@"SELECT e.code_grandtotal, e.montantpartaux, e.heurecloture, e.gt, e.gtr, e.gtp, e.signature
                        FROM grandtotal AS e
                        WHERE upper(e.code_grandtotal) >= '{0:yyyyMMdd}' and upper(e.code_grandtotal) <= '{1:yyyyMMdd}9999' and e.no_grandtotal & 16383 = {2}
                        ORDER BY e.no_grandtotal & 16383, e.no_grandtotal >> 14 ", dateb, datef, ContexteMetier.NUR), (data) =>
{
    long CodeGrandTotal = data.DataReader.GetInt64(0);
    if (far == null)
    {
        _nur = ContexteMetier.NUR;
        far?.Close();

        nom = NameFile("R13-63J", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    int indice = 0;

    StringBuilder sb = new StringBuilder();
    // Column 0 is read without moving indice, so the following ++indice reads start at column 1.
    var ticket = Signature.FormatNF525DocumentGrandTotalTicket(data.DataReader.GetInt64(indice));

    // Same rule as the grand-ticket file: a row without heurecloture is reported and skipped after
    // the entry is already open.
    if (data.DataReader.IsDBNull(2))
    {
        Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, ticket));
        return;
    }
    sb.Append(ticket);
    sb.Append("\t");
    if (!data.DataReader.IsDBNull(++indice))
        sb.Append(data.DataReader.GetString(indice));
    else
        sb.Append("null");
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Replace(',', ';');
    var signature = data.DataReader.GetString(++indice); // Signature
    sb.Append(signature);

    sb.Replace(',', ';');
    sb.Replace('\t', ',');
    far.WriteLine(sb.ToString());
    var codegrandtotal = CodeGrandTotal.ToString();
    // The code's first eight digits give the day: digits 0 to 3 are the year, 4 to 5 the month and
    // 6 to 7 the day.
    DateTime DateGrandTotal = new DateTime(Convert.ToInt32(codegrandtotal.Substring(0, 4)), Convert.ToInt32(codegrandtotal.Substring(4, 2)), Convert.ToInt32(codegrandtotal.Substring(6, 2)));
    // The daily chain is rebuilt with the same column suffix the query used: empty here, '_fac' in
    // AR_R12_63J.
    if (!Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(contextread, DateGrandTotal,
        contextread.NUR, "", null),
        signature.Split('\t')[2]))
    {
        Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, ticket));
    }
}
);
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the monthly grand-total file for sales from grandtotalperiode. Placeholder {3} is
        /// a column suffix, empty here and '_fac' in AR_R12_63M, so both writers share one query
        /// text over different columns.
        /// </summary>
        private void AR_R13_63M(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    // Codes are compared as text from 'yyyyMM' to 'yyyyMM9999'. A monthly run
                    // covers one month. An annual window from month 07 of Y-1 to month 06 of Y
                    // keeps every code that starts with one of those twelve months.
                    ContexteMetier.SQLReader(string.Format(@"SELECT e.code_grandtotalperiode, e.montantpartaux{3}, e.heurecloture, e.gt{3}, e.gtr{3}, e.gtp{3}, e.signature{3}
                        FROM  grandtotalperiode AS e
                        WHERE upper(e.code_grandtotalperiode) >= '{0:yyyyMM}' and upper(e.code_grandtotalperiode) <= '{1:yyyyMM}9999'  and e.no_grandtotalperiode & 16383 = {2} ORDER BY e.code_grandtotalperiode & 16383, e.code_grandtotalperiode >> 14", dateb, datef, ContexteMetier.NUR, ""), (data) =>
                        {
                            data.DataReader.GetInt64(0);
                            if (far == null)
                            {
                                far?.Close();

                                nom = NameFile("R13-63M", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();
                            // The period code is read as Int32, so it must fit that type. Its text
                            // starts with yyyyMM, and those first six digits rebuild the first day
                            // of the month for the signing chain.
                            string periode = data.DataReader.GetInt32(indice).ToString();
                            sb.Append(periode);
                            sb.Append("\t");
                            if (!data.DataReader.IsDBNull(++indice))
                                sb.Append(data.DataReader.GetString(indice));
                            else
                                sb.Append("null");
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice)));
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                            sb.Append("\t");
                            sb.Replace(',', ';');
                            var signature = data.DataReader.GetString(++indice); // Signature
                            sb.Append(signature);

                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());
                            if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeASigner(contextread, new DateTime(Convert.ToInt32(periode.Substring(0, 4)), Convert.ToInt32(periode.Substring(4, 2)), 1),
                                contextread.NUR, ""),
                                signature.Split('\t')[2]))
                            {
                                Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, periode));
                            }
                        }
                    );

                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Writes the exercise grand-total file for sales. It acts only for AnneDate and for values
        /// outside the enum; day and month runs return at once without opening an entry.
        /// </summary>
        private void AR_R13_63E(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            StreamWriter far = null;
            switch (typeGeneneration)
            {
                case TypeGeneneration.JourDate:
                case TypeGeneneration.MoisDate:
                    return;
                case TypeGeneneration.AnneDate:
                default:
                    try
                    {
                        string nom = "";
                        using (var contextread = ContexteMetier.GetNewConnexion())
                        {
                            // The exercise row is found by exact code: DateTraitement's six yyyyMM
                            // digits followed by the NUR digits, parsed as Int32, so NUR 7 gives a
                            // seven-digit code. The text must fit in Int32, so a five-digit NUR
                            // makes Convert.ToInt32 throw OverflowException. Unlike the other
                            // grand-total writers, this query does not test the NUR through the
                            // id's low bits.
                            ContexteMetier.SQLReader(string.Format(@"SELECT e.code_grandtotalperiodeExercice, e.montantpartaux{1}, e.heurecloture, e.gt{1}, e.gtr{1}, e.gtp{1}, e.signature{1}
                        FROM  grandtotalperiodeExercice AS e
                        WHERE e.code_grandtotalperiodeExercice = {0} ", Convert.ToInt32(string.Format("{0:yyyyMM}{1}", DateTraitement, ContexteMetier.NUR)), ""), (data) =>
                                    {
                                        data.DataReader.GetInt64(0);
                                        if (far == null)
                                        {
                                            far?.Close();

                                            nom = NameFile("R13-63E", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                            zip.PutNextEntry(new ZipEntry(nom));
                                            far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                                        }
                                        int indice = 0;
                                        StringBuilder sb = new StringBuilder();
                                        string periode = data.DataReader.GetInt32(indice).ToString();
                                        sb.Append(periode);
                                        sb.Append("\t");
                                        if (!data.DataReader.IsDBNull(++indice))
                                            sb.Append(data.DataReader.GetString(indice));
                                        else
                                            sb.Append("null");
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice)));
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                                        sb.Append("\t");
                                        sb.Replace(',', ';');
                                        var signature = data.DataReader.GetString(++indice); // Signature
                                        sb.Append(signature);

                                        sb.Replace('\t', ',');
                                        far.WriteLine(sb.ToString());
                                        // The exercise chain is rebuilt from DateTraitement rather
                                        // than from the period code read in the row.
                                        if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeExerciceASigner(contextread, DateTraitement,
                                            contextread.NUR, ""),
                                            signature.Split('\t')[2]))
                                        {
                                            Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, periode));
                                        }
                                    }
                                );

                        }
                    }
                    finally
                    {
                        far?.Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// Invoice counterpart of AR_R13_63J: it reads the same grandtotal rows and day range, but
        /// uses the _fac columns and keeps only rows with version 10 or above.
        /// </summary>
        private void AR_R12_63J(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            long _nur = 0;
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    ContexteMetier.SQLReader(string.Format(@"SELECT e.code_grandtotal, e.montantpartaux_fac, e.heurecloture, e.gt_fac, e.gtr_fac, e.gtp_fac, e.signature_fac
                        FROM grandtotal AS e
                        WHERE upper(e.code_grandtotal) >= '{0:yyyyMMdd}' and upper(e.code_grandtotal) <= '{1:yyyyMMdd}9999' and e.no_grandtotal & 16383 = {2} and version >= 10 
                        ORDER BY e.no_grandtotal & 16383, e.no_grandtotal >> 14 ", dateb, datef, ContexteMetier.NUR), (data) =>
{
    long CodeGrandTotal = data.DataReader.GetInt64(0);
    if (far == null)
    {
        _nur = ContexteMetier.NUR;
        far?.Close();

        nom = NameFile("R12-63J", typeGeneneration, DateTraitement, ContexteMetier.NUR);
        zip.PutNextEntry(new ZipEntry(nom));
        far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
    }
    int indice = 0;

    StringBuilder sb = new StringBuilder();
    var ticket = Signature.FormatNF525DocumentGrandTotalTicket(data.DataReader.GetInt64(indice));
    if (data.DataReader.IsDBNull(2))
    {
        Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, ticket));
        return;
    }

    sb.Append(ticket);
    sb.Append("\t");
    if (!data.DataReader.IsDBNull(++indice))
        sb.Append(data.DataReader.GetString(indice));
    else
        sb.Append("null");
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
    sb.Append("\t");
    sb.Replace(',', ';');
    var signature = data.DataReader.GetString(++indice); // Signature
    // An empty stored signature is replaced by two tabs, giving three empty parts. The line gets
    // three empty trailing fields, and Split('\t')[2] yields an empty string for Verifier instead
    // of throwing.
    if (signature == null || signature == "")
        signature = "\t\t";
    sb.Append(signature);

    sb.Replace('\t', ',');
    far.WriteLine(sb.ToString());
    var codegrandtotal = CodeGrandTotal.ToString();
    DateTime DateGrandTotal = new DateTime(Convert.ToInt32(codegrandtotal.Substring(0, 4)), Convert.ToInt32(codegrandtotal.Substring(4, 2)), Convert.ToInt32(codegrandtotal.Substring(6, 2)));
    if (!Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(contextread, DateGrandTotal,
        contextread.NUR, "_fac", null),
        signature.Split('\t')[2]))
    {
        Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, ticket));
    }
}
);
                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Invoice counterpart of AR_R13_63M: it reads the same grandtotalperiode range with suffix
        /// '_fac', keeps only version 10 or above, and applies the same empty-signature
        /// substitution as AR_R12_63J.
        /// </summary>
        private void AR_R12_63M(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
        {
            StreamWriter far = null;
            try
            {
                string nom = "";
                using (var contextread = ContexteMetier.GetNewConnexion())
                {
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    ContexteMetier.SQLReader(string.Format(@"SELECT e.code_grandtotalperiode, e.montantpartaux{3}, e.heurecloture, e.gt{3}, e.gtr{3}, e.gtp{3}, e.signature{3}
                        FROM  grandtotalperiode AS e
                        WHERE upper(e.code_grandtotalperiode) >= '{0:yyyyMM}' and upper(e.code_grandtotalperiode) <= '{1:yyyyMM}9999'  and e.no_grandtotalperiode & 16383 = {2} and version >= 10  ORDER BY e.code_grandtotalperiode & 16383, e.code_grandtotalperiode >> 14", dateb, datef, ContexteMetier.NUR, "_fac"), (data) =>
                        {
                            data.DataReader.GetInt64(0);
                            if (far == null)
                            {
                                far?.Close();

                                nom = NameFile("R12-63M", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                zip.PutNextEntry(new ZipEntry(nom));
                                far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                            }
                            int indice = 0;
                            StringBuilder sb = new StringBuilder();
                            string periode = data.DataReader.GetInt32(indice).ToString();
                            sb.Append(periode);
                            sb.Append("\t");
                            if (!data.DataReader.IsDBNull(++indice))
                                sb.Append(data.DataReader.GetString(indice));
                            else
                                sb.Append("null");
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice)));
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                            sb.Append("\t");
                            sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                            sb.Append("\t");
                            sb.Replace(',', ';');
                            var signature = data.DataReader.GetString(++indice); // Signature
                            if (signature == null || signature == "")
                                signature = "\t\t";
                            sb.Append(signature);

                            sb.Replace('\t', ',');
                            far.WriteLine(sb.ToString());
                            if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeASigner(contextread, new DateTime(Convert.ToInt32(periode.Substring(0, 4)), Convert.ToInt32(periode.Substring(4, 2)), 1),
                                contextread.NUR, "_fac"),
                                signature.Split('\t')[2]))
                            {
                                Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, periode));
                            }
                        }
                    );

                }
            }
            finally
            {
                far?.Close();
            }
        }

        /// <summary>
        /// Invoice counterpart of AR_R13_63E: it finds the exercise row by the same exact code,
        /// reads the '_fac' columns, keeps only version 10 or above and applies the empty-signature
        /// substitution.
        /// </summary>
        private void AR_R12_63E(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip,  CryptoStream sha256stream,  TypeGeneneration typeGeneneration)
        {
            StreamWriter far = null;
            switch (typeGeneneration)
            {
                case TypeGeneneration.JourDate:
                case TypeGeneneration.MoisDate:
                    return;
                case TypeGeneneration.AnneDate:
                default:
                    try
                    {
                        string nom = "";
                        using (var contextread = ContexteMetier.GetNewConnexion())
                        {
                            ContexteMetier.SQLReader(string.Format(@"SELECT e.code_grandtotalperiodeExercice, e.montantpartaux{1}, e.heurecloture, e.gt{1}, e.gtr{1}, e.gtp{1}, e.signature{1}
                        FROM  grandtotalperiodeExercice AS e
                        WHERE e.code_grandtotalperiodeExercice = {0} and version >= 10 ", Convert.ToInt32(string.Format("{0:yyyyMM}{1}", DateTraitement, ContexteMetier.NUR)), "_fac"), (data) =>
                                    {
                                        data.DataReader.GetInt64(0);
                                        if (far == null)
                                        {
                                            far?.Close();

                                            nom = NameFile("R12-63E", typeGeneneration, DateTraitement, ContexteMetier.NUR);
                                            zip.PutNextEntry(new ZipEntry(nom));
                                            far = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
                                        }
                                        int indice = 0;
                                        StringBuilder sb = new StringBuilder();
                                        string periode = data.DataReader.GetInt32(indice).ToString();
                                        sb.Append(periode);
                                        sb.Append("\t");
                                        if (!data.DataReader.IsDBNull(++indice))
                                            sb.Append(data.DataReader.GetString(indice));
                                        else
                                            sb.Append("null");
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++indice)));
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                                        sb.Append("\t");
                                        sb.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++indice)));
                                        sb.Append("\t");
                                        sb.Replace(',', ';');
                                        var signature = data.DataReader.GetString(++indice); // Signature
                                        if (signature == null || signature == "")
                                            signature = "\t\t";
                                        sb.Append(signature);

                                        sb.Replace('\t', ',');
                                        far.WriteLine(sb.ToString());
                                        if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeExerciceASigner(contextread, DateTraitement,
                                            contextread.NUR, "_fac"),
                                            signature.Split('\t')[2]))
                                        {
                                            Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, periode));
                                        }
                                    }
                                );

                        }
                    }
                    finally
                    {
                        far?.Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds an entry name from the writer's tag, the period and the NUR. A day gives
        /// AR-R13-611-J-DS-YYYYMMDD-NUR7.csv and a month gives AR-R13-611-M-DS-YYYYMM-NUR7.csv. An
        /// annual run gives AR-R13-611-E-DS-&lt;start yyyyMM&gt;-&lt;end yyyyMM&gt;-NUR7.csv, using
        /// the CalculDate window. A value outside the enum returns an empty string.
        /// </summary>
        private string NameFile(string nom, TypeGeneneration typeGeneneration, DateTime DateTraitement, int nur)
        {
            string fichier = "";
            switch (typeGeneneration)
            {
                case TypeGeneneration.JourDate:
                    {
                        fichier = string.Format("AR-{2}-J-DS-{0:yyyyMMdd}-NUR{1}.csv", DateTraitement, nur, nom);
                        break;
                    }
                case TypeGeneneration.MoisDate:
                    {
                        fichier = string.Format("AR-{2}-M{3}-{0:yyyyMM}-NUR{1}.csv", DateTraitement, nur, nom, "-DS");
                        break;
                    }
                case TypeGeneneration.AnneDate:
                    CalculDate(typeGeneneration, DateTraitement, out string typedate, out DateTime dateb, out DateTime datef);
                    fichier = string.Format("AR-{2}-E{3}-{0:yyyyMM}-{4:yyyyMM}-NUR{1}.csv", dateb, nur, nom, "-DS", datef);
                    break;
            }
            return fichier;
        }


        /// <summary>
        /// Computes the date column name and the inclusive window [dateb, datef] shared by the
        /// queries, NameFile and _WriteSql. typedate is 'datecreate' in every branch.
        /// </summary>
        private void CalculDate(TypeGeneneration typeGeneneration, DateTime DateTraitement, out string typedate, out DateTime dateb, out DateTime datef)
        {
            switch (typeGeneneration)
            {
                case TypeGeneneration.MoisDate:
                    {
                        typedate = "datecreate";
                        // AddDays(1 - Day) moves to the first of the month: day 15 becomes day 1
                        // by adding -14. Adding a month and removing a day then gives the last
                        // day, which is 28, 29, 30 or 31 as the month requires. The time of day in
                        // DateTraitement is kept on both bounds.
                        dateb = DateTraitement.AddDays(1 - DateTraitement.Day);
                        datef = dateb.AddMonths(1).AddDays(-1);
                        break;
                    }
                case TypeGeneneration.AnneDate:
                    {
                        typedate = "datecreate";
                        dateb = DateTraitement.AddDays(1 - DateTraitement.Day);
                        datef = dateb.AddMonths(1).AddDays(-1);
                        // Same month bounds, then the start moves back 11 months, giving twelve
                        // whole months that end with DateTraitement's month: a date in month 03 of
                        // Y gives month 04 of Y-1 up to the end of month 03 of Y.
                        dateb = dateb.AddMonths(-11);
                        break;
                    }
                default:
                    {
                        // JourDate, and any value outside the enum, use the single day as both
                        // bounds.
                        typedate = "datecreate";
                        dateb = DateTraitement;
                        datef = DateTraitement;
                        break;
                    }
            }
        }


        /// <summary>
        /// Checks a generated archive by rebuilding its hash. Every entry except Signature.txt is
        /// streamed into SHA-256 in stored order, which is the order GenerationDeArchive wrote them
        /// through sha256stream. The method returns Crypte.VerifierHash's result and throws when no
        /// signature line is found.
        /// </summary>
        public static bool VerificationGrandTotalPeriode(string nameFile)
        {
            string Signature = null;
            SHA256Managed SHA256cs = new SHA256Managed();
            // Stream.Null discards the bytes, since only the hash computed along the way matters.
            // Disposing this CryptoStream at the end of its block finalizes SHA256cs.Hash, which
            // is read only after that.
            using (CryptoStream Crypto = new CryptoStream(Stream.Null, SHA256cs, CryptoStreamMode.Write))
            {
                using (FileStream File = new FileStream(nameFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (ZipInputStream zip = new ZipInputStream(File))
                    {
                        ZipEntry entry = null;
                        while ((entry = zip.GetNextEntry()) != null)
                        {
                            if (entry.Name == NomSignature)
                            {
                                using (var signature = new StreamReader(new NonClosingStream(zip), Encoding.UTF8))
                                {
                                    while (!signature.EndOfStream)
                                    {
                                        // Keeps the last line read. SigneArchive writes a single
                                        // line, so that line is the signature; an empty
                                        // Signature.txt leaves Signature null.
                                        Signature = signature.ReadLine();
                                    }
                                }
                            }
                            else
                            {
                                // Copies only the current entry's content, up to the end of that
                                // entry, so the bytes match what passed through sha256stream when
                                // the archive was written.
                                zip.CopyTo(Crypto);
                            }
                        }
                    }
                }
            }
            // A missing signature entry, or one without any line, raises an error instead of
            // returning false.
            if (Signature == null)
            {
                throw new Exception("Aucune signature détectée dans l'archive");
            }
            else
            {
                return Crypte.VerifierHash(SHA256cs.Hash, Signature);
            }
        }

        /// <summary>
        /// Same procedure as VerificationGrandTotalPeriode, step for step, so both give the same
        /// answer for any archive made by GenerationDeArchive.
        /// </summary>
        public static bool VerificationGrandTotalPeriodeExercice(string nameFile)
        {
            string Signature = null;
            SHA256Managed SHA256cs = new SHA256Managed();
            using (CryptoStream Crypto = new CryptoStream(Stream.Null, SHA256cs, CryptoStreamMode.Write))
            {
                using (FileStream File = new FileStream(nameFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (ZipInputStream zip = new ZipInputStream(File))
                    {
                        ZipEntry entry = null;
                        while ((entry = zip.GetNextEntry()) != null)
                        {
                            if (entry.Name == NomSignature)
                            {
                                using (var signature = new StreamReader(new NonClosingStream(zip), Encoding.UTF8))
                                {
                                    while (!signature.EndOfStream)
                                    {
                                        Signature = signature.ReadLine();
                                    }
                                }
                            }
                            else
                            {
                                zip.CopyTo(Crypto);
                            }
                        }
                    }
                }
            }
            if (Signature == null)
            {
                throw new Exception("Aucune signature détectée dans l'archive");
            }
            else
            {
                return Crypte.VerifierHash(SHA256cs.Hash, Signature);
            }
        }

        /// <summary>
        /// Wraps a cumulative total that exceeds 999999999999.9999 by subtracting that bound until
        /// the total no longer exceeds it. 1000000000000.5 becomes 0.5001, and a value equal to the
        /// bound, below it or negative is returned unchanged. The loop runs once per multiple of
        /// the bound, so three times the bound plus 1 takes three passes.
        /// </summary>
        public static decimal MaxGTP(decimal gtp)
        {
            while ((gtp > 999999999999.9999M)) gtp -= 999999999999.9999M;
            return gtp;
        }

        #endregion

    }
}
