/*
 * A base record control that loads one row with a SQL SELECT, builds replication instructions from
 * its fields, and sends creations, updates and deletions to the replicator. LoadingData runs the
 * query, its reader callback fills a trimmed string array, and DataLoaded passes that array to
 * ReceiptSQLData before taking a snapshot of the current instructions. ContainHasBeenModified and
 * PrepareSaving compare against that snapshot in _SameDataDetector to detect unchanged data and
 * skip saving. Derived classes supply the actual Instruction objects, and loaded window add-ons
 * implementing IRecordInstructionsPlugin receive the data or instruction lists at each stage.
 */
using System;
using System.Windows.Forms;

using DesignProgress;
using LienSGBDM;
using TemplateObjet;

using System.ComponentModel;

using RenviNex;
using RenviNex.Replication;
using RepGestionSQL;
using RepClient;
using Listes;
using Browse;

using Parametre;
using logger;

using AvForm;
using ZalvarenControl;


namespace TemplateRecord
{
    //L'objet  record sql
    public class RecordSQLObject : RecordObjectControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Column compared with the record's reference in the WHERE clause that LoadingData builds.
        /// </summary>
        private string _IdTable = "";
        [global::System.ComponentModel.Description("Champ SQL de référence")]
        [global::System.ComponentModel.Category("SQL")]
        [global::System.ComponentModel.Browsable(true)]
        public string IdTable { get { return _IdTable; } set { _IdTable = value; } }

        /// <summary>
        /// Text placed after SELECT, so it must include FROM and the table. For example, with "a, b
        /// FROM T", IdTable "Id" and reference O'Neil, the query becomes SELECT a, b FROM T WHERE
        /// Id = 'O''Neil'.
        /// </summary>
        private string _SqlSelect = "";
        [global::System.ComponentModel.Description("Requête de sélection SQL")]
        [global::System.ComponentModel.Category("SQL")]
        [global::System.ComponentModel.Browsable(true)]
        public string SqlSelect { get { return _SqlSelect; } set { _SqlSelect = value; } }


        public RecordSQLObject()
        {
            InitializeComponent();
        }


        [Description("Evènement généré lorsque une nouvelle donnée enregistré correctement en création ou modification")]
        [Category("Comportement")]
        [Browsable(true)]
        public event EventHandler AfterEnregistrement;
        [Description("Evènement généré lorsque une nouvelle donnée a été créée correctement sur le réplicateur")]
        [Category("Comportement")]
        [Browsable(true)]
        public event EventHandler<EventArgsNoReturns> AfterCreation;
        [Description("Evènement généré lorsque les donnée ont été chargées correctement depuis la base")]
        [Category("Comportement")]
        [Browsable(true)]
        public event EventHandler AfterDataLoad;



        /// <summary>
        /// Instructions captured at the last load, at creation opening or after a successful write.
        /// While it is null, modification checks fall back to the base class.
        /// </summary>
        protected Instructions _SameDataDetector = null;
        /// <summary>
        /// Rebuilds the instructions from the current fields and reports a change when they differ
        /// from the snapshot; if they match, the base class still decides. Any failure kills the
        /// window and is rethrown wrapped as 0x100002D.
        /// </summary>
        public override bool ContainHasBeenModified()
        {
            if (_SameDataDetector != null)
            {
                try
                {
                    PrepareData();
                    Instructions TestInstructions = GetInstructions();
                    if (!_SameDataDetector.IsSame(TestInstructions))
                        return true;
                }
                catch (Exception ex)
                {
                    GetWindow().Kill();
                    throw new UEG_Exception(ex, 0x100002D);
                }
            }

            return base.ContainHasBeenModified();
        }

        /// <summary>
        /// Hook for derived classes to copy loaded values into their fields, in SELECT column
        /// order. It gets null if the loaded data is not a string array.
        /// </summary>
        protected virtual void ReceiptSQLData(string[] SqlDatas)
        {
        }

        protected override void OnOpeningCreation()
        {
            base.OnOpeningCreation(); 
            // Snapshot taken right after opening, so a new record left untouched counts as
            // unmodified.
            SnapData(); 
        }

        protected void SnapData()
        {
            // PrepareData runs before GetInstructions here, as in the other comparisons, so both
            // sides of IsSame are built the same way.
            PrepareData();
            _SameDataDetector = GetInstructions();
        }

        protected override object LoadingData(Traitment ReadingTraitment)
        {
            base.LoadingData(ReadingTraitment);
            SQLReader Lecteur = new SQLReader("SELECT " + _SqlSelect + " WHERE " + _IdTable + " = '" + Convert.ToString(_Reference).Replace("'", "''") + "'");
            Lecteur.ThrowErrors = true;
            Lecteur.DatasReady += new SQLReader.DataReadyEventHandler(LoadingData_DatasReady);
            // ContextData is read right after Execute, so this relies on DatasReady having stored
            // the row by then; plugins and the return value share that same array.
            Lecteur.Execute(ReadingTraitment);
            foreach (object ad in this.GetWindow().LoadedAddons)
            {
                if (ad is IRecordInstructionsPlugin)
                {
                    (ad as IRecordInstructionsPlugin).OnInstructionsDataLoading(this, ReadingTraitment, _Reference, Lecteur.ContextData as object[]);
                }
            }
            return Lecteur.ContextData;
        }

        /// <summary>
        /// Only the first row is read; no row, or a row with zero columns, raises 0x200000E. Each
        /// value goes through ToString and Trim, so a database null becomes an empty string.
        /// </summary>
        void LoadingData_DatasReady(SQLReader Reader, SQLReaderResult ReaderResult)
        {
            if (ReaderResult.DataReader.Read())
            {
                String[] Result = new String[ReaderResult.DataReader.FieldCount];
                // The array is attached before it is filled, so the reader's context holds the
                // same instance the loop writes into.
                Reader.ContextData = Result;
                if (Result.Length != 0)
                {
                    for (Int32 i = 0; i < Result.Length; i++)
                    {
                        Result[i] = ReaderResult.DataReader.GetValue(i).ToString().Trim();
                    }
                    return;
                }
                throw new UEG_Exception(0x200000E);
            }
            throw new UEG_Exception(0x200000E);
        }



        /// <summary>
        /// Order matters: fields are filled and listeners notified before SnapData, so the snapshot
        /// matches the loaded state and an unedited record reports no change.
        /// </summary>
        protected override void DataLoaded(object LoadedData)
        {
            base.DataLoaded(LoadedData);
            ReceiptSQLData(LoadedData as String[]);
            if (AfterDataLoad != null)
                AfterDataLoad(this, EventArgs.Empty);
            SnapData();
        }

        /// <summary>
        /// reference and Quarantaine are parallel arrays indexed together, so Quarantaine needs at
        /// least as many entries. All deletions go out in one batch and one send.
        /// </summary>
        protected override void DeletingData(Traitment DeleteTraitment, object[] reference, object [] Quarantaine)
        {
            Instructions LesInstructions = new Instructions();
            for (int i = 0; i < reference.Length; i++)
                LesInstructions.Add(InstructionsDelete(Convert.ToString(reference[i]), Convert.ToString(Quarantaine[i])));
            foreach (object ad in this.GetWindow().LoadedAddons)
            {
                if (ad is IRecordInstructionsPlugin)
                {
                    (ad as IRecordInstructionsPlugin).OnInstructionsDelete(this, DeleteTraitment, reference, LesInstructions);
                }
            }
            //envoi des données
            RepMessage AnswerMessage = SGBDM.SendToReplicateur(DeleteTraitment,GetOpPriority(),LesInstructions,No_Magasins);

            // Any answer other than TraitementOk becomes a RepException that carries the reply.
            if ( AnswerMessage.AnswerCode != RepMessage.CodeRéponse.TraitementOk  )
                throw new  RenviNex.RepException( AnswerMessage );
        }

        /// <summary>
        /// Builds the add set or the update set depending on IsInCreation, then passes the same
        /// list to each plugin with the matching callback.
        /// </summary>
        public Instructions GetInstructions()
        {
            Instructions lesInstructions = new Instructions();
            if (this.IsInCreation)
            {
                lesInstructions.Add(InstructionsAdd());
            }
            else
            {
                // _Reference is cast with as, so a reference that is not a string reaches
                // InstructionUpdate as null.
                lesInstructions.Add(InstructionsUpdate(_Reference as string));
            }
            foreach (object ad in this.GetWindow().LoadedAddons)
            {
                if (ad is IRecordInstructionsPlugin)
                {
                    if (IsInCreation)
                    {
                        (ad as IRecordInstructionsPlugin).OnInstructionsCreate(this, lesInstructions);
                    }
                    else
                    {
                        (ad as IRecordInstructionsPlugin).OnInstructionsUpdate(this, _Reference, lesInstructions);
                    }
                }
            }
            return lesInstructions;
        }
        /// <summary>
        /// Wraps the single Instruction from InstructionAdd; override this method instead to emit
        /// several instructions.
        /// </summary>
        protected virtual Instructions InstructionsAdd()
        {
            Instructions lesInstructions = new Instructions();
            lesInstructions.Add(InstructionAdd());
            return lesInstructions;
        }
        protected virtual Instructions InstructionsUpdate(string  reference)
        {
            Instructions lesInstructions = new Instructions();
            lesInstructions.Add(InstructionUpdate(reference));
            return lesInstructions;
        }
        protected virtual Instructions InstructionsDelete(string reference,string Quarantaine)
        {
            Instructions lesInstructions = new Instructions();
            lesInstructions.Add(InstructionDelete(reference,Quarantaine));
            return lesInstructions;
        }
        /// <summary>
        /// These defaults throw 0x100001B with the method's name, so a derived class must override
        /// each one its window actually uses.
        /// </summary>
        protected virtual Instruction InstructionAdd()
        {
            throw new UEG_Exception(0x100001B, new Object[] { "InstructionAdd" });
        }
        protected virtual Instruction InstructionUpdate(string reference)
        {
            throw new UEG_Exception(0x100001B, new Object[] { "InstructionUpdate" });
        }
        protected virtual Instruction InstructionDelete(string reference, String Quarantaine)
        {
            throw new UEG_Exception(0x100001B, new Object[] { "InstructionDelete" });
        }

        /// <summary>
        /// When the rebuilt instructions equal the snapshot, nothing changed: the save is
        /// cancelled, the window is closed if CloseWindowAfterSave is set, and the instructions are
        /// still returned. On failure the save is cancelled and the window killed before the
        /// exception is rethrown.
        /// </summary>
        protected override object PrepareSaving(ref bool Cancel)
        {
            try
            {
                Instructions lesInstructions = GetInstructions();
                if (lesInstructions != null && lesInstructions.IsSame(_SameDataDetector))//instructions n'a pas été modifié 
                {
                    Cancel = true;
                    if (CloseWindowAfterSave)
                        GetWindow().Close();
                }
                return lesInstructions;
            }
            catch (Exception ex)
            {
                Cancel = true;
                GetWindow().Kill();
                throw new UEG_Exception(ex, 0x100002D);
            }
        }

        protected override void WritingData(Traitment WritingTraitment, object Data)
        {
            // In design mode nothing is sent and no events or callbacks follow.
            if (!Parametre.Params.DesignMode)
            {
                //envoi des données
                Instructions lesInstructions = Data as Instructions;

                RepMessage AnswerMessage = SGBDM.SendToReplicateur(WritingTraitment,GetOpPriority(),lesInstructions,No_Magasins);

                if (AnswerMessage.AnswerCode != RepMessage.CodeRéponse.TraitementOk)
                    throw new RenviNex.RepException(AnswerMessage);

                // The reply's StrErr is parsed as NoReturns XML, which is then used for the
                // internal number and passed to plugins and events.
                NoReturns nor = SerializableXml<NoReturns>.LoadFromXML(AnswerMessage.StrErr);

                if (this.IsInCreation)
                {//chargement du Numéro interne si il y a un NumInterne
                    String PreventiveRef = nor.ReturnNo_Interne(GetSQLTableName());
                    // An empty result keeps the locally chosen reference.
                    if (PreventiveRef.Length != 0)
                    {
                        _Reference = PreventiveRef;//changement de la référence puisque c'est le master qui a choisis le Numéro Interne.
                    }
                }
                OnDataWrited(WritingTraitment);
                foreach (object ad in this.GetWindow().LoadedAddons)
                {
                    if (ad is IRecordInstructionsPlugin)
                    {
                        (ad as IRecordInstructionsPlugin).OnInstructionsPosted(this, WritingTraitment, _Reference, nor);
                    }
                }
                // The snapshot is updated only after a successful send, so saving again without
                // edits is cancelled in PrepareSaving.
                _SameDataDetector = Data as Instructions;//Prévenir l'objet que la donnée a été enregistré pour éviter tout envoi multiple.

                // The events are queued on the main window's thread with BeginInvoke, so handlers
                // run asynchronously and can touch UI controls.
                WindowsManager.Manager.MainWindow.BeginInvoke(new TNoReturns(FinTraitement), new Object[] { nor });
            }
        }

        // definition d'un delegué 
        private delegate void TNoReturns(NoReturns noReturns);


        protected virtual void OnDataWrited(Traitment WritingTraitment)
        {

        }

        /// <summary>
        /// AfterEnregistrement fires on every completed save. AfterCreation fires only while the
        /// record is in creation, and _CreationMode is then cleared.
        /// </summary>
        void FinTraitement(NoReturns noReturns)
        {
            if (AfterEnregistrement != null)
                AfterEnregistrement(this, new EventArgsNoReturns(noReturns));
            if (this.IsInCreation)
            {
                _CreationMode = false;//plus en crétion du coup CloseWindowAfterSave
                if (AfterCreation != null)
                    AfterCreation(this, new EventArgsNoReturns(noReturns));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RecordSQLObject";
            this.Size = new System.Drawing.Size(157, 56);
            this.ResumeLayout(false);
        }
    }
}
