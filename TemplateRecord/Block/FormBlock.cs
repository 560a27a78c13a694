/// Control d'esaisie -> crée des controle et controle leur enregitrement
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using RepMetier;
using AvForm;
using System.Threading;
using System.ComponentModel;
using LienSGBDM;
using LoadResources;
using DesignProgress;
using TemplateObjet;
using RenviNex.Replication;
using RepClient;
using RepCommon;
using RenviNex;
using logger;
using Listes;
using TemplateRecord.Block;

namespace TemplateRecord.Block
{
	/// <summary>
	/// Form that hosts a BlockSaisies and creates, loads, clones or deletes its business object T
	/// through subscriber events. Most of that work runs inside a Traitment. Through IGetMetier it
	/// lets its blocks read the current object.
	/// </summary>
	public class FormBlock<T>:VForm ,IBrowseRecordFormTemplateContainer ,IBrowseRecordFormTemplate ,IGetMetier where T:CMetier
	{
		
		
		#region  création métier 
		
		
		protected T _Metier;
		/// <summary>
		/// Set true by SetNo with a non-empty value and by DeleteRecord, and reset to false after a
		/// clone; GetIfRecordValidated returns it.
		/// </summary>
		protected bool _EngOk;
		/// <summary>
		/// Reference of the current record; null or an empty string makes LoadData create a new
		/// object instead of reading one.
		/// </summary>
		protected object _No_Interne;
		protected BlockParametre _BlockParametre;
	   	/// <summary>
	   	/// Browse context from SetBrowseContext, also copied into BlockSaisies.Data.
	   	/// </summary>
	   	protected internal object Data ;

		public List<long> TagSelect  
		{
				get{return _TagSelect;} //Pour reveiller les champs liste sur réaffectation
		}
		/// <summary>
		/// Created with the form, so TagSelect never returns null.
		/// </summary>
		private List<long> _TagSelect = new List<long>(); 
		
		/// <summary>
		/// The handler fills Metier, and the form reads it back once the event returns.
		/// </summary>
		public class EventArgMetier: EventArgs
		{
			public T Metier;
			
			public EventArgMetier()
			{
			}
			public EventArgMetier(T Metier)
			{
				this.Metier = Metier;
			}
		}
		
		/// <summary>
		/// Carries a ContexteMetier built around the running Traitment, so the handler works inside
		/// that treatment.
		/// </summary>
		public class EventArtMetierTraitement: EventArgMetier
		{
			public readonly ContexteMetier ContexteMetier;
			
			public EventArtMetierTraitement(ContexteMetier ContexteMetier)
			{
				this.ContexteMetier = ContexteMetier ;
			}
		}

        public class EventArtMetierLoad : EventArtMetierTraitement
        {
            public string No_Reference = "";
            /// <summary>
            /// Receives Reference.ToString() from LoadData.
            /// </summary>
            public EventArtMetierLoad(ContexteMetier ContexteMetier, string No_Reference)
                :base(ContexteMetier)
            {
                this.No_Reference = No_Reference;
            }
        }

        


        [Description("Création de l'object métier en directe. Il n'est pas appelé si EvCreationMetierTraitement est défini")]
		[Browsable(true)]
		[Category("FromBlock")]
		public event EventHandler< EventArgMetier> EvCreationMetierDirect;
		  
		
		[Description("Création de l'object métier dans traitement")]
		[Browsable(true)]
		[Category("FromBlock")]
        public event EventHandler<EventArtMetierTraitement> EvCreationMetierTraitement;

        [Description("Lecture de l'object métier")]
        [Browsable(true)]
        [Category("FromBlock")]
        public event EventHandler<EventArtMetierLoad> EvLoadMetier;

        [Description("Lecture de l'object métier")]
        [Browsable(true)]
        [Category("FromBlock")]
        public event EventHandler<EventArtMetierLoad> EvCloneMetier;

        [Description("L'object metier est initialiser")]
        [Browsable(true)]
        [Category("FromBlock")]
        public event EventHandler<EventArgData> EvMetierInit;

        public FormBlock()
        {
            //initialisation des controls
            InitializeComponent();

            // Registers a plugin name string for this form.
            AddNameForAddPlugin("fichestock.parammodelemodif");

            
        }
        #region  Implementation de IBrowseRecordFormTemplateContainer 
        /// <summary>
        /// A FormBlock cannot go back, and it acts as its own contained template.
        /// </summary>
        public virtual bool GetCanGetBack()
        {
            return false;
        }

        public virtual IBrowseRecordFormTemplate GetContain()
        {
            return this;
        }
        #endregion
        #region  Implementation de IBrowseRecordFormTemplate 
        public virtual void InitGetBack()
        {
        }

        public virtual void SetCanGetBack(bool Value)
        {
        }
        public virtual void SetTitle(string Title)
        {
            this.Text = Title;
        }

        #endregion
        #region  Implementation de IBrowseRecordFormTemplateWindow 
        /// <summary>
        /// Returns the same instance rather than a new window, after setting its owner.
        /// </summary>
        public  virtual VForm CreateRecordWindow(Form Parent)
        {
            this.Owner = Parent;
            return this;
        }
        /// <summary>
        /// Runs the deletion as a single-step treatment on a worker, with a progress window owned
        /// by the form's owner. WhenFinishCall runs only if the treatment completes without error.
        /// _EngOk is set as soon as the treatment starts, not when it completes.
        /// </summary>
        public virtual void DeleteRecord(object[] reference, object[] Quarantaine, EventHandler WhenFinishCall)
        {

            AvForm.VForm winWit = GetWindow() ;
            winWit.ConstructPluginsAddons("");
            Traitment treatment = new Traitment() { QuietTime = 300
                                                          , Title = LoadPack.Translate("Isolation d'un enregistrement...") } ;
	       	treatment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Mise à jour de la quarantaine")
	       	                                         , LoadPack.Translate("Le logiciel demande au service de réplication d'appliquer vos modifications, merci de bien vouloir patienter.")
	       	                                         , false)) ;
	       	// DeletingData receives the running treatment, so the business object it creates
	       	// shares that treatment's context.
	       	treatment.TraitmentProc += delegate(Traitment Source, ProgressStats  stats ) 
                                           { 
                                                stats.ChangeToStep(0, 3); 
                                                stats.CurrentNbMade += 1; 
                                                DeletingData(Source, reference, Quarantaine) ; 
                                            } ;

            treatment.TraitmentComplete += delegate(Traitment Source, Exception Error, ref Boolean ExHandled)
            { if (Error == null)
                     if (WhenFinishCall != null) WhenFinishCall(this, EventArgs.Empty);
            };
            treatment.BeginExecute(winWit.Owner);
            _EngOk = true;
        }
        /// <summary>
        /// Obtains a fresh business object, builds one delete instruction per reference and sends
        /// all of them to the replicator in a single call.
        /// </summary>
        protected virtual void DeletingData(Traitment DeleteTraitment, object[] reference, object[] Quarantaine)
        {
            Instructions Instructions = new Instructions();
            EventArgMetier em;
            // Here the direct creation event is tried first; the treatment event is used only when
            // no direct handler is attached.
            if (EvCreationMetierDirect != null)
                EvCreationMetierDirect(this, em = new EventArgMetier());
            else
            {
                EventArtMetierTraitement metiertraitement = new EventArtMetierTraitement(new ContexteFrontEnd(DeleteTraitment));
                EvCreationMetierTraitement(this, metiertraitement);
                em = metiertraitement;
            }
            _Metier = em.Metier;

            // Quarantaine is read by index alongside reference, so it must be at least as long.
            // With reference {12, 15} and Quarantaine {"0", 1}, record 12 is deleted without
            // quarantine and record 15 is put in quarantine, since any value other than "0" counts
            // as in quarantine.
            for (int i = 0; i < reference.Length; i++)
            {
                Instructions.Add(_Metier.InstructionDelete(Convert.ToString(reference[i]), Convert.ToString(Quarantaine[i]) == "0" ? TypeQuarantaine.NoInQuarantine : TypeQuarantaine.InQuarantine));
            }
            // Uses the object's replication priorities and No_Magasins, which is null unless a
            // subclass overrides it.
            RepMessage Reponse = SGBDM.SendToReplicateur(DeleteTraitment, _Metier.GetRepPriorities(), Instructions, No_Magasins);
            // Any reply other than TraitementOk is turned into a RepException that carries the
            // reply.
            if (Reponse.AnswerCode != RepMessage.CodeRéponse.TraitementOk) throw new RepException(Reponse);

        }
        public virtual object GetActiveReference()
        {
           return _No_Interne;
        }
        public virtual bool GetIfRecordValidated()
        {
            return _EngOk;
        }
        public virtual bool GetIfWantToBeRecalled()
        {
            return false;
        }

        public virtual VForm GetWindow()
        {
            return this;
        }
        /// <summary>
        /// Runs EvCreationMetierTraitement on the treatment's worker and finishes in the completion
        /// handler. On success the object is checked for null, the window is shown, and then
        /// AppelFin runs. On error AppelFin runs first and then the window is killed, so AppelFin
        /// still sees a live window.
        /// </summary>
        private void AppelEvCreationMetierTraitement( Traitment.TraitmentCompleteEventHandler AppelFin = null)
        {
            VForm ParentWin = GetWindow();
            Traitment treatment = new Traitment();
            // Built before the treatment starts, so both delegates share the same argument object
            // and the completion handler can read what the worker stored.
            EventArtMetierTraitement metiertraitement = new EventArtMetierTraitement(new ContexteFrontEnd(treatment));
            
            treatment.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
            {
                EvCreationMetierTraitement(this, metiertraitement);
            };

            treatment.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                if (Error == null)
                {
                    _Metier = metiertraitement.Metier;
                    if (_Metier == null) throw new UEG_Exception(16777383,new Object[]{LoadPack.Translate("L'object métier n'est pas défini en création par traitement")});

                    ParentWin.ShowOwned();

                    if (AppelFin != null) AppelFin(Source, Error, ref ExceptionHandled);
                }
                else
                {
                    if (AppelFin != null) AppelFin(Source, Error, ref ExceptionHandled);
                    
                    if (ParentWin != null) ParentWin.Kill();
                }
            };

            treatment.BeginExecute(ParentWin.Owner);

        }

        /// <summary>
        /// Runs synchronously on the caller's thread. A null Metier from the handler throws before
        /// the window is shown or AppelFin is called.
        /// </summary>
        private void AppelEvCreationMetierDirect(ThreadStart AppelFin = null)
        {
            VForm ParentWin = GetWindow();

            EventArgMetier metierdirect = new EventArgMetier();
            
            EvCreationMetierDirect(this, metierdirect);
            _Metier = metierdirect.Metier;

                    if (_Metier == null) throw new UEG_Exception(16777383,new Object[]{LoadPack.Translate("L'object métier n'est pas défini en création direct")});

                    ParentWin.ShowOwned();

                    if (AppelFin != null) AppelFin() ;

           

        }


        /// <summary>
        /// An empty or null reference means creation: the treatment event is preferred over the
        /// direct one, and the method throws if neither is attached. Otherwise EvLoadMetier, or
        /// EvCloneMetier when Clone is true, runs inside a treatment. The window is shown on
        /// success and killed on error.
        /// </summary>
        public virtual void LoadData(object Reference, bool Clone = false ,string NamePluginsAddons = "")
		{
            _No_Interne = Reference;
            VForm ParentWin = GetWindow();
            ParentWin.ConstructPluginsAddons("");

            // Checks null before calling ToString, so a null reference does not throw here.
            if (_No_Interne == null || _No_Interne.ToString() == "")
            {
                if (EvCreationMetierTraitement != null)
                {
                    AppelEvCreationMetierTraitement();
                    return;
                }
                else if (EvCreationMetierDirect != null)
                {
                    AppelEvCreationMetierDirect();
                    return;
                }
                else
                {
                    throw new UEG_Exception(16777383,new Object[]{LoadPack.Translate("Aucun événement de création de defini")});
                }
            }

            if (!Clone)
            {
                if (EvLoadMetier != null)
                {
                Traitment traitement = new Traitment();
                EventArtMetierLoad loadmetier = new EventArtMetierLoad(new ContexteFrontEnd(traitement), Reference.ToString());

                traitement.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
                {
                    EvLoadMetier.Invoke(this, loadmetier);
                };

                traitement.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
                {

                    if (Error == null)
                    {
                        _Metier = loadmetier.Metier;
                        if (_Metier == null) throw new UEG_Exception(16777383,new Object[]{LoadPack.Translate("L'object métier n'est pas défini lecture par traitement")});

                        ParentWin.ShowOwned();

                    }
                    else
                    {
                        if (ParentWin != null) ParentWin.Kill();
                    }
                };

                traitement.BeginExecute(ParentWin.Owner);
                }
                else
                {
                    throw new UEG_Exception(16777383, new Object[] { LoadPack.Translate("Aucun événement de lecture de defini") });
                }
            }
            
            else if (Clone)
            {
                if (EvCloneMetier != null)
                {
                Traitment traitement = new Traitment();
                EventArtMetierLoad loadmetier = new EventArtMetierLoad(new ContexteFrontEnd(traitement), Reference.ToString());

                traitement.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
                {
                    EvCloneMetier.Invoke(this, loadmetier);
                };

                traitement.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
                {

                    if (Error == null)
                    {
                        _Metier = loadmetier.Metier;
                        if (_Metier == null) throw new UEG_Exception(16777383, new Object[] { LoadPack.Translate("L'object métier n'est pas défini cloner par traitement") });

                        // The clone keeps the loaded data but drops its reference and validated
                        // flag, so the form reports it as a record that has not been saved yet.
                        _No_Interne = "";
                        _EngOk = false;

                        ParentWin.ShowOwned();

                    }
                    else
                    {
                        if (ParentWin != null) ParentWin.Kill();
                    }
                };

                traitement.BeginExecute(ParentWin.Owner);
                }
                else
                {
                    throw new UEG_Exception(16777383, new Object[] { LoadPack.Translate("Aucun événement de clonage de defini") });
                }
            }
        }

        /// <summary>
        /// Null by default; DeletingData passes it to the replicator unchanged.
        /// </summary>
        public virtual string[] No_Magasins
        {
            get { return null; }
        }
		public virtual void SetAgainFlag(bool Value)
		{
		}

        /// <summary>
        /// BlockSaisies.Data is what OnEvMetierInit later passes to EvMetierInit handlers.
        /// </summary>
        public virtual void SetBrowseContext(object Data)
        {
            this.Data = Data;
            BlockSaisies.Data = Data;
        }
        /// <summary>
        /// An empty string is ignored, leaving the previous reference and flag in place.
        /// </summary>
        public virtual void SetNo(string No_Interne)
        {
            if (No_Interne != "")
            {
                _EngOk = true;
                _No_Interne = No_Interne;
            }
        }
		public virtual void SetNo(long No_Interne)
        {
            // Zero is ignored; 42 is stored as "42" and marks the record validated.
            if (No_Interne != 0)
            {
                _EngOk = true;
                _No_Interne = No_Interne.ToString();
            }
        }
		#endregion

		#endregion
		// Block des steps
		public void SetBlockParametre(BlockParametre BlockParametre)
		{
			_BlockParametre = BlockParametre;
		    if (_BlockParametre == null) throw new UEG_Exception(16777383, new Object[] { LoadPack.Translate("L'object BlockParametre n'est pas défini") } );
			
		}
		/// <summary>
		/// Holds the same lock as SetDefaultBlock, so the default blocks cannot change while the
		/// panels are built. The finally block raises EvMetierInit, ends the update with the
		/// default blocks and triggers reaffectation even if building a panel throws.
		/// </summary>
		protected virtual void BlockParametre(BlockParametre BlockParametre)
		{
			lock(_MutexDefautBlock )
			  {
                Text = _BlockParametre.TitreEnCreation; // Sert si va créer le métier en mode direct : dans le ws le formulaire souvent non visible
                
                BlockSaisies.BeginUpdate() ;
                try
                {

                    // Linking the form as IGetMetier is what lets blocks such as ActionSimple get
                    // the business object in OnEvMetierInit.
                    BlockSaisies.Lien((VForm)this);
                    BlockSaisies.Lien((IGetMetier)this);
                    
                    BlockSaisies.SetTitre(BlockParametre.TitreAction) ;
                    foreach (BlockParametre.ParametreIBlock  o  in _BlockParametre.ListBlock)
                    {
                        BlockSaisies.AddPanel(o);
                    }
                    
                    BlockSaisies.SetBlockListe(BlockParametre.BlockListe);

                }
                finally
                {
                    OnEvMetierInit();
                    BlockSaisies.EndUpdate(_DefautBLocks);
					BlockSaisies.OnEvReAffectation();
				}

            }
		}

        void OnEvMetierInit()
        {
            if (EvMetierInit != null) EvMetierInit(this, new EventArgData(BlockSaisies.Data));
        }
        /// <summary>
        /// Null until a create, load or clone has completed.
        /// </summary>
        public CMetier Metier
        {
            get { return _Metier; }
        }

        /// <summary>
        /// Asynchronous. EvMetierInit is raised in the completion callback before AppelFin, on
        /// success and on error alike. Only the treatment event is accepted here; a direct handler
        /// alone causes the throw.
        /// </summary>
        public void NewMetier(Traitment.TraitmentCompleteEventHandler AppelFin = null)
        {
            if (EvCreationMetierTraitement != null)
            {
                AppelEvCreationMetierTraitement((Traitment Source2, Exception Error2, ref bool ExceptionHandled2)=> {
                    OnEvMetierInit();
                    if (AppelFin != null)  AppelFin(Source2, Error2,ref ExceptionHandled2);
                });
            }
            else
                throw new UEG_Exception(16777383, new Object[] { LoadPack.Translate("Aucun événement de création de defini") });
        }

        /// <summary>
        /// Synchronous. AppelFin runs inside AppelEvCreationMetierDirect, so it runs before
        /// EvMetierInit, the reverse of the treatment overload.
        /// </summary>
        public void NewMetier(ThreadStart AppelFin = null)
		{
            if (EvCreationMetierDirect != null)
            {
                AppelEvCreationMetierDirect(AppelFin) ;
                OnEvMetierInit();
            }
            else
                throw new UEG_Exception(16777383,new Object[]{LoadPack.Translate("Aucun événement de création de defini")});
        }
        #region "Block"

        private object _MutexDefautBlock = new object();
        /// <summary>
        /// Passed to BlockSaisies.EndUpdate when the panels are built; it stays null unless
        /// SetDefaultBlock was called.
        /// </summary>
        BlockParametre.ParametreIBlock[] _DefautBLocks;
        #endregion "Block"
		private void FormBlock_Load(object sender, EventArgs e)
		{
           // Builds the panels from the stored parameter when the form first loads.
           BlockParametre(_BlockParametre);
		}
		
        /// <summary>
        /// Only takes effect if called before the form loads, because the value is read once while
        /// the panels are built.
        /// </summary>
        public void SetDefaultBlock(params BlockParametre.ParametreIBlock[] ParametreIBlock)
        {
			lock(_MutexDefautBlock )
            _DefautBLocks= ParametreIBlock;
		}
		/// <summary>
		/// Offers the key to each configured block in order, then to the form-level list block, and
		/// only then to the base form. The first block that handles the key stops the routing.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			
			foreach (BlockParametre.ParametreIBlock  o  in _BlockParametre.ListBlock)
			{
				if (AppelEnfin(o,ref  msg, keyData))
					return true;
			}
			
			if (_BlockParametre.BlockListe != null && _BlockParametre.BlockListe.Block != null)
			{ //Les list ne doivent pas contenir le focus ,si ils le possede alors ils le gère default
				if (_BlockParametre.BlockListe.Block.Visible && !_BlockParametre.BlockListe.Block.ContainsFocus )
				{
					if (_BlockParametre.BlockListe.Block.OnProcessCmdKeyInterne(ref msg, keyData)) return true ;
				}
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
		
		/// <summary>
		/// Depth-first over one entry: its list block first, then its main block, then each option
		/// entry recursively. A block is offered the key only when it is visible and does not hold
		/// the focus, since a focused control already receives the key itself.
		/// </summary>
		private bool AppelEnfin(BlockParametre.ParametreIBlock IBlock, ref Message msg, Keys keyData)
		{
			bool ret = false;
			
			if (IBlock.BlockListe != null)
			{ //Les list ne doivent pas contenir le focus ,si ils le possede alors ils le gère default
				if (IBlock.BlockListe.Block.Visible && !IBlock.BlockListe.Block.ContainsFocus )
				{
						if (IBlock.BlockListe.Block.OnProcessCmdKeyInterne(ref msg, keyData)) return true ;
				}
			}
			if (IBlock.Block.Visible && !IBlock.Block.ContainsFocus  )
			{
				if (IBlock.Block.OnProcessCmdKeyInterne(ref msg, keyData)) return true ;
			}
			foreach (BlockParametre.ParametreIBlock  o in IBlock.OptionBlock)
			{
				if (AppelEnfin(o, ref msg, keyData))
					return true;
			}
			
			return ret;
		}
		/// <summary>
		/// True when the second split panel is shown; InitializeComponent starts it collapsed.
		/// </summary>
		public bool PanelOnOff
		{
			get
			{
				return !vSplitContainerInfo.Panel2Collapsed;
			}
			set
			{
				vSplitContainerInfo.Panel2Collapsed = !value;
			}
		}

        /// <summary>
        /// Puts BlockSaisies in the first panel of a horizontal split, keeps the second panel
        /// collapsed, and hooks Load to FormBlock_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.vSplitContainerInfo = new ZalvarenControl.Block.VSplitContainerMetro();
            this.BlockSaisies = new TemplateRecord.Block.BlockSaisies();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerInfo)).BeginInit();
            this.vSplitContainerInfo.Panel1.SuspendLayout();
            this.vSplitContainerInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // vSplitContainerInfo
            // 
            this.vSplitContainerInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSplitContainerInfo.Inverser = true;
            this.vSplitContainerInfo.Location = new System.Drawing.Point(0, 0);
            this.vSplitContainerInfo.Name = "vSplitContainerInfo";
            this.vSplitContainerInfo.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // vSplitContainerInfo.Panel1
            // 
            this.vSplitContainerInfo.Panel1.Controls.Add(this.BlockSaisies);
            this.vToolTip.SetToolTip(this.vSplitContainerInfo.Panel1, "");
            // 
            // vSplitContainerInfo.Panel2
            // 
            this.vToolTip.SetToolTip(this.vSplitContainerInfo.Panel2, "");
            this.vSplitContainerInfo.Panel2Collapsed = true;
            this.vSplitContainerInfo.Size = new System.Drawing.Size(1008, 730);
            this.vSplitContainerInfo.SplitterDistance = 365;
            this.vSplitContainerInfo.TabIndex = 1;
            this.vSplitContainerInfo.TabStop = false;
            this.vToolTip.SetToolTip(this.vSplitContainerInfo, "");
            // 
            // BlockSaisies
            // 
            this.BlockSaisies.BackColor = System.Drawing.SystemColors.Control;
            this.BlockSaisies.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BlockSaisies.Location = new System.Drawing.Point(0, 0);
            this.BlockSaisies.Name = "BlockSaisies";
            this.BlockSaisies.Size = new System.Drawing.Size(1008, 730);
            this.BlockSaisies.TabIndex = 0;
            this.vToolTip.SetToolTip(this.BlockSaisies, "");
            // 
            // FormBlock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 730);
            this.Controls.Add(this.vSplitContainerInfo);
            this.Metro = true;
            this.MinimumSize = new System.Drawing.Size(1024, 700);
            this.Name = "FormBlock";
            this.Text = "FromBlock";
            this.vToolTip.SetToolTip(this, "");
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FormBlock_Load);
            this.vSplitContainerInfo.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerInfo)).EndInit();
            this.vSplitContainerInfo.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        protected BlockSaisies BlockSaisies;
        protected ZalvarenControl.Block.VSplitContainerMetro vSplitContainerInfo;

        /// <summary>
        /// Disposes the designer container only when disposing explicitly and the container exists,
        /// then lets the base form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
    }


}
