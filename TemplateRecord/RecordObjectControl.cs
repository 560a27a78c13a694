/*
 * Base user control for editing one record. Subclasses override the virtual hooks that read, show,
 * check, prepare, write and delete data, while this class runs those hooks in Traitment background
 * jobs with progress steps. LoadData treats a null or empty reference as creation and shows the
 * window at once; otherwise it reads the record and the add-on data in the background and shows
 * the window only when the read completes. SaveData validates, then runs a first job whose
 * completion prepares the data and starts a writing job, whose completion raises DataWrited and
 * closes or keeps the window. The control finds its window through FindForm and expects a VForm
 * that is also a template container.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using AvForm;
using System.Collections.Generic;
using PlugIns.Addons;
using System.Data;
using TemplateObjet;
using DesignProgress;
using logger;
using RepCommon.Constantes;


namespace TemplateRecord
{
    public class RecordObjectControl : ZalvarenControl.VUserControl, Listes.IBrowseRecordFormTemplate
    {
        /// <summary>
        /// Read by the RecordObjectContainer constructor to choose a fixed or sizable window.
        /// </summary>
        internal bool _IsResizable;
        /// <summary>
        /// Reset to false by each LoadData and set to true only when a write succeeds with a
        /// non-empty reference; GetIfRecordValidated reports it.
        /// </summary>
        protected bool _ValidatedRecord;
        private System.ComponentModel.IContainer components;
        protected LienSGBDM.UIs.FileSchema TableSchema;
        protected System.Windows.Forms.ToolTip vToolTip;
        private List<Int64> _TagSelect = new List<Int64>();
        private bool _CloseWindowAfterSave = true;
        protected bool _CreationMode = true;
        /// <summary>
        /// An empty string, like null, makes LoadData open in creation mode.
        /// </summary>
        protected object _Reference = "";

        public delegate void DataWritedEventHandler(RecordObjectControl Source, DataWritedEventArgs Args);

        /// <summary>
        /// Handlers of DataWrited can change CloseWindow, which starts from CloseWindowAfterSave,
        /// and can set KeepInCreation to false so the control leaves creation mode after the write.
        /// </summary>
        public class DataWritedEventArgs
        {
            public bool CloseWindow = true;
            public bool KeepInCreation = true;
        }

        [DescriptionAttribute("Cet évènement se déclenche une fois l\'écriture terminée"), BrowsableAttribute(true), CategoryAttribute("RecordObjectControl")]
        public event DataWritedEventHandler DataWrited;

        [DescriptionAttribute("Cet évènement se déclenche à la première ouverture de la fenêtre qui contient l\'instance de cet objet RecordObjectControl"), BrowsableAttribute(true), CategoryAttribute("RecordObjectControl")]
        public event EventHandler ContainerShown;

        #region Evènement
        [DescriptionAttribute("Evènement AvantSauvegardXml de la fenêtre mére"), BrowsableAttribute(true), CategoryAttribute("RecordObjectControl")]
        public event EventHandler AvantSauvegardXml;

        [DescriptionAttribute("Evènement ApresLectureXml de la fenêtre mére"), BrowsableAttribute(true), CategoryAttribute("RecordObjectControl")]
        public event EventHandler ApresLectureXml;
        #endregion

        public List<Int64> TagSelect
        {
            get { return _TagSelect; }
        }

        [DescriptionAttribute("Obtient ou définit si le parent doit être redimensionnable ou non"), CategoryAttribute("Comportement"), BrowsableAttribute(true)]
        public bool ParentResizable
        {
            get { return _IsResizable; }
            // Before the control sits in a form, only the flag is stored, and the
            // RecordObjectContainer constructor applies it later. Once a form exists, that form is
            // cast to RecordObjectContainer, so it must be one.
            set
            {
                Form Win = this.FindForm();
                _IsResizable = value;
                if (Win != null)
                {
                    if (_IsResizable)
                    {
                        Win.FormBorderStyle = FormBorderStyle.Sizable;
                        Win.MaximizeBox = true;
                        Win.MinimizeBox = true;
                    }
                    else
                    {
                        Win.FormBorderStyle = FormBorderStyle.FixedDialog;
                        Win.MaximizeBox = false;
                        Win.MinimizeBox = false;
                        // The control's own limits are pinned to its current size, so the window
                        // limits computed below fix the window at that size.
                        MinimumSize = this.Size;
                        MaximumSize = this.Size;
                    }
                    Rectangle r = ((RecordObjectContainer)Win).GetDockableElement();
                    // This is the same border and offset arithmetic as the container constructor,
                    // so toggling the flag later gives the same window limits as building the
                    // window with it.
                    int plusX = Win.Width - r.Width, plusY = Win.Height - r.Height;
                    if (MinimumSize.Width > 0)	// Si le minimum est à 0 kan redim la fenêtre on verra vraiment plus la fenêtre jusqu'à le taille de la fenêtre soit diff de 0
                        Win.MinimumSize = new Size(MinimumSize.Width + plusX + r.X, MinimumSize.Height + plusY + r.Y);
                    if (MaximumSize.Height > 0)
                        Win.MaximumSize = new Size(MaximumSize.Width + plusX + r.X, MaximumSize.Height + plusY + r.Y);
                }
            }
        }

        [DescriptionAttribute("Obtient ou définit le comportement à adopter après la sauvegarde : fermer ou pas la fenêtre"), CategoryAttribute("Comportement"), BrowsableAttribute(true)]
        public bool CloseWindowAfterSave
        {
            get { return _CloseWindowAfterSave; }
            set { _CloseWindowAfterSave = value; }
        }

        public bool IsInCreation
        {
            get { return _CreationMode; }
        }

        [Browsable(false)]
        public Listes.IBrowseRecordFormTemplateContainer MainContainer
        {
            get
            {
                // The form is preferred to the immediate parent, and anything else throws, so
                // LoadData, GetIfWantToBeRecalled and SetAgainFlag need the control hosted in a
                // container.
                Form Win = FindForm();
                if (Win is Listes.IBrowseRecordFormTemplateContainer)
                    return Win as Listes.IBrowseRecordFormTemplateContainer;
                else if (Parent is Listes.IBrowseRecordFormTemplateContainer)
                    return Parent as Listes.IBrowseRecordFormTemplateContainer;
                else
                    throw new ArgumentException("No IBrowseRecordFormTemplateContainer!!");
            }
        }

        public bool IsResizable
        {
            get
            {
                return _IsResizable;
            }
        }

        protected virtual String GetTitleOnCreate ()
        {
            return LoadResources.LoadPack.Translate("Création d\'enregistrement");
        }

        protected virtual String GetTitleOnUpdate()
        {
            return LoadResources.LoadPack.Translate("Mise à jour d\'enregistrement");
        }

        public RecordObjectControl()
            : base()
        {
            InitializeComponent();
            // GetSQLTableName is virtual and runs here during base construction, so an override
            // sees field initializers but not the subclass constructor body.
            if (!Parametre.Params.DesignMode)
                TableSchema.Table = GetSQLTableName();
            SetStyle(ControlStyles.ContainerControl, true);
            SetStyle(ControlStyles.Selectable, true);
        }

        public virtual void SetBrowseContext(Object Data)
        {
        }

        protected virtual void PrepareData()
        {
        }

        protected virtual void OnOpeningCreation()
        {
        }

        protected virtual void OnOpeningUpdate()
        {
        }

        public virtual bool ContainHasBeenModified()
       {
            return false;
        }

        protected virtual void SetControlWithFocus()
        {
        }

        protected virtual bool CheckData()
        {
            return true;
        }

        protected virtual Object PrepareSaving (ref bool Cancel)
        {
            return null;
        }

        protected virtual String GetSQLTableName ()
        {
            return "";
        }

        public virtual RecordObjectContainer GetNewRecordWindow()
        {
            // Rien a créer, c'est juste l'UC
            return new RecordStdObjectContainer(this);
        }

        //usage pour les dockableForms
        public virtual VForm CreateRecordWindow(Form Parent)
        {
            // Once the new window is built, the control sits inside it, so each GetWindow call
            // below returns that window. The window must also be a ThemeForm for the XML events to
            // be hooked.
            RecordObjectContainer WindowContaint = GetNewRecordWindow();
            WindowContaint.Owner = Parent;
            ((VForm)GetWindow()).Shown += new EventHandler(RecordObjectControl_Shown);
            ((ThemeForm)GetWindow()).AvantSauvegardXml += new EventHandler(RecordObjectControl_AvantSauvegardXml);
            ((ThemeForm)GetWindow()).ApresLectureXml += new EventHandler(RecordObjectControl_ApresLectureXml);
            ((VForm)GetWindow()).FormClosed += new FormClosedEventHandler(RecordObjectControl_FormClosed);
            return WindowContaint;
        }

        /// <summary>
        /// Each handler that CreateRecordWindow attached is removed on close. New delegate
        /// instances still match, because delegates compare by target and method.
        /// </summary>
        private void RecordObjectControl_FormClosed(object sender, FormClosedEventArgs e)
        {
            ((VForm)GetWindow()).Shown -= new EventHandler(RecordObjectControl_Shown);
            ((ThemeForm)GetWindow()).AvantSauvegardXml -= new EventHandler(RecordObjectControl_AvantSauvegardXml);
            ((ThemeForm)GetWindow()).ApresLectureXml -= new EventHandler(RecordObjectControl_ApresLectureXml);
            ((VForm)GetWindow()).FormClosed -= new FormClosedEventHandler(RecordObjectControl_FormClosed);
        }

        protected void RecordObjectControl_ApresLectureXml(object sender, EventArgs e)
        {
            // The window's XML events are passed on to this control's subscribers, with the window
            // as sender.
            if (ApresLectureXml != null)
                ApresLectureXml(GetWindow(), EventArgs.Empty);
        }

        protected void RecordObjectControl_AvantSauvegardXml(object sender, EventArgs e)
        {
            if (AvantSauvegardXml != null)
                AvantSauvegardXml(GetWindow(), EventArgs.Empty);
        }

        /// <summary>
        /// Reached from the window's Shown event, which WinForms raises only the first time a form
        /// is displayed; ContainerShown gets null event args, and then the focus hook runs.
        /// </summary>
        protected void OnFirstShow()
        {
            if (ContainerShown != null)
                ContainerShown(this, null);
            SetControlWithFocus();
        }

        public VForm GetWindow()
        {
            return FindForm() as VForm;
        }

        public event EventHandler EvApresLoad;
        protected virtual void OnUpdateOpened()
        {
            if (EvApresLoad != null) { EvApresLoad(this, EventArgs.Empty); }
        }
        public virtual void LoadData(Object Ref, bool Clone = false, string NamePluginsAddons = "")
        {
            VForm Win = GetWindow();
            // Add-ons must be built before LoadedAddons is read, both here and in the background
            // job.
            Win.ConstructPluginsAddons(NamePluginsAddons);
            Listes.IBrowseRecordFormTemplateContainer Container = MainContainer;

            _ValidatedRecord = false;
            _Reference = Ref;

            if (_Reference == null || _Reference.ToString() == "")
            {
                Container.SetTitle(GetTitleOnCreate());
                _CreationMode = true;
                // In creation mode the window is shown before OnOpeningCreation runs, so that hook
                // runs against a visible form.
                Win.ShowOwned();
                OnOpeningCreation();
                Container.InitGetBack();
            }
            else
            {
                _CreationMode = false;
                Container.InitGetBack();
                OnOpeningUpdate();
                Traitment ThreadLecture = new Traitment();
                ThreadLecture.Title = LoadResources.LoadPack.Translate("Chargement des données...");
                ThreadLecture.Stats.AddStep(new ProgressStep(LoadResources.LoadPack.Translate("Chargement principal"), LoadResources.LoadPack.Translate("Le logiciel charge les données principales depuis la base, merci de bien vouloir patienter."), false));
                if (Win.LoadedAddons.Length > 0)
                    ThreadLecture.Stats.AddStep(new ProgressStep(LoadResources.LoadPack.Translate("Chargements secondaires"), LoadResources.LoadPack.Translate("Le logiciel charge les données des extensions depuis la base, merci de bien vouloir patienter."), false));

                ThreadLecture.TraitmentProc += delegate (Traitment Source, ProgressStats stats)
                {
                    // Slot 0 holds the main data. Further slots are filled in add-on order, but
                    // only for add-ons that support messages, so trailing slots can stay null.
                    // With two add-ons of which only one supports messages, the list has length 3,
                    // slot 1 is filled and slot 2 stays null.
                    object[] List = new object[Win.LoadedAddons.Length + 1];
                    int Pos = 0;
                    Source.ContextData = List;
                    stats.ChangeToStep(0, 3);
                    stats.CurrentNbMade += 1;
                    if (Clone) List[Pos++] = LoadingDataClone(Source);
                    else List[Pos++] = LoadingData(Source);

                    if (Win.LoadedAddons.Length > 0)
                    {
                        stats.ChangeToStep(1, 3);
                        stats.CurrentNbMade += 1;
                        foreach (object Addon in Win.LoadedAddons)
                            if (Addon is IPluginSupportMessage)
                                List[Pos++] = (Addon as IPluginSupportMessage).GetPluginParentMessage(Source, this, PluginMessage.LOADDATA, _Reference);
                    }
                };
                ThreadLecture.TraitmentComplete += delegate (Traitment Source, Exception ex, ref bool ExHandled)
                {
                    // On error the window is killed, and any exception from Kill is ignored, so a
                    // failed read leaves nothing open.
                    VForm win = GetWindow();
                    if (ex != null)
                    {
                        try { if (win != null) win.Kill(); }
                        catch { };
                    }
                    else
                    {
                        object[] List = (object[])Source.ContextData;
                        // Slots are handed back to the supporting add-ons in the same order they
                        // were filled, starting after the main data in slot 0.
                        int Pos = 1;
                        DataLoaded(List[0]);
                        if (List.Length > 1)
                        {
                            foreach (object Addon in GetWindow().LoadedAddons)
                                if (Addon is IPluginSupportMessage)
                                    (Addon as IPluginSupportMessage).GetPluginParentMessage(Source, this, PluginMessage.LOADEDDATA, List[Pos++]);
                        }
                        // With OpenAfterLoad false, the data is loaded and passed to DataLoaded,
                        // but the title, validate button and window display are skipped.
                        if (_OpenAfterLoad)
                        {
                            MainContainer.SetTitle(GetTitleOnUpdate());
                            MainContainer.EnableValider();
                            PrepareData();
                            win.ShowOwned();
                            OnUpdateOpened();
                        }
                    }
                };
                ThreadLecture.BeginExecute(Win.Owner);
            }
        }

        private void RecordObjectControl_Shown(object sender, EventArgs e)
        {
            OnFirstShow();
        }

        public virtual void SaveData()
        {
            // If the check fails, the save stops quietly; nothing is written and no event is
            // raised.
            PrepareData();
            if (!CheckData())
                return;
            // The first job runs ThreadLecture_TraitmentProc, which does nothing by default, and
            // its completion starts the real write.
            Traitment ThreadLecture = new Traitment();
            ThreadLecture.QuietTime = 300;
            ThreadLecture.TraitmentProc += new Traitment.TraitmentEventHandler(ThreadLecture_TraitmentProc);
            ThreadLecture.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(ThreadLecture_TraitmentComplete);
            ThreadLecture.BeginExecute(GetWindow());
            
        }

        protected virtual void ThreadLecture_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            // An error from the first job ends the save here, and PrepareSaving can also cancel
            // it; the prepared object travels to the writing job through ContextData.
            if (Error == null)
            {
                bool Cancel = false;
                object Data = PrepareSaving(ref Cancel);
                if (!Cancel)
                {
                    Traitment traitmentEcriture = new Traitment();
                    traitmentEcriture.QuietTime = 300;
                    traitmentEcriture.Title = LoadResources.LoadPack.Translate("Enregistrement des modifications...");
                    traitmentEcriture.Stats.AddStep(new ProgressStep(LoadResources.LoadPack.Translate("Enregistrement"), LoadResources.LoadPack.Translate("Le logiciel envoie vos modifications vers le service de réplication.")
                                                                                                                                                        + LoadResources.LoadPack.Translate("Cette opération peut prendre jusqu'à quelques minutes, merci de bien vouloir patienter."), false));
                    traitmentEcriture.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(traitment_TraitmentComplete);
                    traitmentEcriture.ContextData = Data;
                    traitmentEcriture.TraitmentProc += new Traitment.TraitmentEventHandler(traitment_Traitment);
                    traitmentEcriture.BeginExecute(GetWindow());
                }
            }
        }

        protected virtual void ThreadLecture_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
        }

        void traitment_Traitment(Traitment Source, ProgressStats stats)
        {
            stats.ChangeToStep(0, 3);
            stats.CurrentNbMade += 1;
            WritingData(Source, Source.ContextData);
        }

        void traitment_TraitmentComplete(Traitment Source, Exception ex, ref bool ExHandled)
        {
            // A write counts as done only with a non-empty reference, so a save in creation mode
            // raises nothing unless _Reference has been set during the save.
            if (ex == null && _Reference != null && _Reference.ToString() != "")
            {
                _ValidatedRecord = true;
                DataWritedEventArgs e = new DataWritedEventArgs();
                e.CloseWindow = _CloseWindowAfterSave;
                if (DataWrited != null)
                    DataWrited(this, e);
                if (!e.KeepInCreation)
                    _CreationMode = false;
                if (e.CloseWindow)
                {
                    try
                    {
                        GetWindow().DialogResult = DialogResult.OK;
                        GetWindow().ForceClose = true;
                        GetWindow().Close();
                    }
                    catch (NullReferenceException)
                    {
                        logger.ULog.AppLog.Warning("Impossible de fermer une fenêtre inexistante !");
                        VForm win = GetWindow();
                        if (win != null) win.DialogResult = DialogResult.Abort;
                    }
                }
                else if (GetWindow() != null)
                    GetWindow().DialogResult = DialogResult.Ignore;
            }
        }

        /// <summary>
        /// Carries the delete arguments and the finish callback, through ContextData, to both the
        /// worker and the completion handler.
        /// </summary>
        protected class DeleteDataInfos
        {
            public readonly object[] Reference;
            public readonly object[] Quarantaine;
            public readonly EventHandler WhenFinishCall;
            public DeleteDataInfos(object[] Ref, Object[] Quarantine, EventHandler EndHandler)
            {
                Reference = Ref;
                Quarantaine = Quarantine;
                WhenFinishCall = EndHandler;
            }
        }

        /// <summary>
        /// WhenFinishCall must not be null, because the completion handler always invokes it, with
        /// this control as sender and null args.
        /// </summary>
        public void DeleteRecord(object[] reference, Object[] Quarantaine, EventHandler WhenFinishCall)
        {
            VForm vfThis = GetWindow();
            vfThis.ConstructPluginsAddons("");
            Traitment traitment = new Traitment();
            traitment.Title = LoadResources.LoadPack.Translate("Isolation d'un enregistrement...");
            traitment.Stats.AddStep(new ProgressStep(LoadResources.LoadPack.Translate("Mise à jour de la quarantaine"), LoadResources.LoadPack.Translate("Le logiciel demande au service de réplication d'appliquer vos modifications, merci de bien vouloir patienter."), false));
            traitment.ContextData = new DeleteDataInfos(reference, Quarantaine, WhenFinishCall);
            traitment.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(traitment_DeleteComplete);
            traitment.TraitmentProc += new Traitment.TraitmentEventHandler(traitment_Delete);
            traitment.BeginExecute(vfThis.Owner);
        }

        void traitment_Delete(Traitment Source, ProgressStats stats)
        {
            stats.ChangeToStep(0, 3);
            stats.CurrentNbMade += 1;
            DeletingData(Source, ((DeleteDataInfos)Source.ContextData).Reference, ((DeleteDataInfos)Source.ContextData).Quarantaine);
        }

        /// <summary>
        /// The callback runs whether or not the delete failed, because the exception argument is
        /// not checked.
        /// </summary>
        void traitment_DeleteComplete(Traitment Source, Exception ex, ref bool ExHandled)
        {
            ((DeleteDataInfos)Source.ContextData).WhenFinishCall(this, null);
        }

        protected virtual Object LoadingData(Traitment ReadingTraitment)
        {
            return null;
        }

        protected virtual Object LoadingDataClone(Traitment ReadingTraitment)
        {
            return null;
        }

        protected virtual void DataLoaded(Object LoadedData)
        {
        }

        protected virtual void WritingData(Traitment WritingTraitment, Object Data)
        {
        }

        protected virtual void DeletingData(Traitment DeleteTraitment, object[] reference, object[] Quarantaine)
        {
        }

        /// <summary>
        /// True only after a write has succeeded since the last LoadData.
        /// </summary>
        public bool GetIfRecordValidated()
        {
            return _ValidatedRecord;
        }

        public bool GetIfWantToBeRecalled()
        {
            return MainContainer.GetCanGetBack();
        }

        public Object GetActiveReference()
        {
            return _Reference;
        }

        public void SetAgainFlag(bool Value)
        {
            MainContainer.SetCanGetBack(Value);
        }

        protected virtual RepPriorities GetOpPriority()
        {
            return RepPriorities.NORMALE;
        }

        public virtual string[] No_Magasins
        {
            get { return null; }
        }

        private bool _OpenAfterLoad = true;
        public bool OpenAfterLoad
        {
            get
            { return _OpenAfterLoad; }
            set { _OpenAfterLoad = value; }
        }

        /// <summary>
        /// When the window reports this control as its focused child, focus moves to the focusable
        /// direct child with the lowest TabIndex. Because the comparison is strict, the first one
        /// in Controls order wins a tie. For example, with TabIndex 0 disabled, 1 and 2, the
        /// control with index 1 gets focus.
        /// </summary>
        private void RecordObjectControl_Enter(object sender, EventArgs e)
        {
            if (((VForm)FindForm()).GetChildFocus() == this)
            {
                Control LowestTabIndexControl = null;
                int LowestTabIndexValue = int.MaxValue;
                foreach (Control C in Controls)
                {
                    if (C.TabIndex < LowestTabIndexValue && C.CanFocus)
                    {
                        LowestTabIndexValue = C.TabIndex;
                        LowestTabIndexControl = C;
                    }
                }
                if (LowestTabIndexControl != null)
                {
                    LowestTabIndexControl.Focus();
                    LowestTabIndexControl.Select();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TableSchema = new LienSGBDM.UIs.FileSchema(this.components);
            this.vToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RecordObjectControl";
            this.Size = new System.Drawing.Size(179, 83);
            this.Enter += new System.EventHandler(this.RecordObjectControl_Enter);
            this.ResumeLayout(false);
        }

    }

}
