/*
 * A WinForms dialog that edits label-sheet printing options held in a ParamsEtiqEdit object.
 * Assigning Params copies its flags, sort order, message and target store into the controls;
 * reading Params writes the controls back into the same field, one PlancheOptions flag at a time.
 * The constructor loads the current user's parameters, and PrepaMode and TmpMode then adjust the
 * layout and the OK button. On OK, unless TmpMode is set, the choices are written to the user's
 * parameter store and saved in a background treatment, and the dialog closes with OK only if that
 * save reports no error.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using AvForm;

using DesignProgress;

using LoadResources;
using ZalvarenControl;

namespace CronDesigner.LocalControls
{
	public class EtqPrintOptions : VForm
	{
		private bool _PrepaMode;

		private bool _TmpMode;

		private IContainer components;

		/// <summary>
		/// Value last assigned through Params; the Params getter writes the current control states
		/// into it before returning it.
		/// </summary>
		private EditionsSpec.Etiquettes.ParamsEtiqEdit _Params;

		private VCheckBox vCheckBoxSP;

		private VCheckBox vCheckBoxNCB;

		private VCheckBox vCheckBoxSwapMoney;

		private VCheckBox vCheckBoxSecondPrix;

		private VCheckBox vCheckBoxEI;

		private VCheckBox vCheckBoxCutMarque;

		private VGroupBox vGroupBox1;

		private AvControl.ControlList ControlListTriEtiq;

		private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateOK;

		private ZalvarenControl.Templates.VButtonTemplate vButtonTemplateCancel;

		private VGroupBox vGroupBoxPrepa;

		private VLabel vLabel1;

		private VTextBox vTextBox1;

		private VCheckBox vCheckBoxSendTo;

		private AvTextBox.AvRechFile avRechFileSendToMag;

		private VCheckBox vCheckBoxMag;

		private VCheckBox vCheckBoxSoldePromo;

		private VCheckBox vCheckBoxPagination;

		private VCheckBox vCheckBoxEI2;

		private VGroupBox vGroupBox2;

		public bool PrepaMode
		{
			get
			{
				return _PrepaMode;
			}
			set
			{
				_PrepaMode = value;
				// Prep mode uses a fixed height of 550. Otherwise the height is derived from the
				// hidden vGroupBox2: with the designer values that is 166 + 70 + 80 = 316.
				if (_PrepaMode)
				{
					base.Height = 550;
					vGroupBoxPrepa.Visible = true;
				}
				else
				{
					vGroupBoxPrepa.Visible = false;
					base.Height = vGroupBox2.Top + vGroupBox2.Height + 80;
				}
			}
		}

		public bool TmpMode
		{
			get
			{
				return _TmpMode;
			}
			set
			{
				_TmpMode = value;
				// The Selection template pairs with the OK handler, which in this mode closes the
				// dialog without saving.
				if (_TmpMode)
				{
					vButtonTemplateOK.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Selection;
				}
				else
				{
					vButtonTemplateOK.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Confirm;
				}
				CoherenceUI();
			}
		}

		public EditionsSpec.Etiquettes.ParamsEtiqEdit Params
		{
			get
			{
				_Params.CutAtMarque = vCheckBoxCutMarque.Checked;
				_Params.CutAtMagasin = vCheckBoxMag.Checked;
				_Params.SoldePromotion = vCheckBoxSoldePromo.Checked;
				// Each flag is cleared and then set again only if its box is checked, so
				// unchecking a box removes a flag that came in set. Bits with no checkbox are
				// kept.
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.InterCalaire;
				if (vCheckBoxEI2.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.InterCalaire;
				}
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.OrdreBon;
				if (vCheckBoxEI.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.OrdreBon;
				}
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.InvertMoney;
				if (vCheckBoxSwapMoney.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.InvertMoney;
				}
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.NoCodeBarre;
				if (vCheckBoxNCB.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.NoCodeBarre;
				}
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.No2ndPrice;
				if (vCheckBoxSecondPrix.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.No2ndPrice;
				}
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.SaultPage;
				if (vCheckBoxSP.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.SaultPage;
				}
				// The logic is inverted: a checked pagination box means NoPageNumber is cleared.
				_Params.PlancheOptions &= ~RepCommon.PlancheEtiquettesOptions.NoPageNumber;
				if (!vCheckBoxPagination.Checked)
				{
					_Params.PlancheOptions |= RepCommon.PlancheEtiquettesOptions.NoPageNumber;
				}
				_Params.SetField(ControlListTriEtiq.Order);
				_Params.PrepaMsg = vTextBox1.Text;
				// A store code is kept only while the send-to box is checked; otherwise it is
				// null, which the setter reads back as unchecked.
				_Params.SendPrepaToSpecificMag = (vCheckBoxSendTo.Checked ? avRechFileSendToMag.Choix : null);
				return _Params;
			}
			set
			{
				_Params = value;
				vCheckBoxCutMarque.Checked = _Params.CutAtMarque;
				vCheckBoxMag.Checked = _Params.CutAtMagasin;
				vCheckBoxSoldePromo.Checked = _Params.SoldePromotion;
				// A box is checked only when its flag bit is present in PlancheOptions.
				vCheckBoxEI.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.OrdreBon) == RepCommon.PlancheEtiquettesOptions.OrdreBon;
				vCheckBoxEI2.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.InterCalaire) == RepCommon.PlancheEtiquettesOptions.InterCalaire;
				vCheckBoxSwapMoney.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.InvertMoney) == RepCommon.PlancheEtiquettesOptions.InvertMoney;
				vCheckBoxNCB.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.NoCodeBarre) == RepCommon.PlancheEtiquettesOptions.NoCodeBarre;
				vCheckBoxSecondPrix.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.No2ndPrice) == RepCommon.PlancheEtiquettesOptions.No2ndPrice;
				vCheckBoxSP.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.SaultPage) == RepCommon.PlancheEtiquettesOptions.SaultPage;
				vCheckBoxPagination.Checked = (_Params.PlancheOptions & RepCommon.PlancheEtiquettesOptions.NoPageNumber) != RepCommon.PlancheEtiquettesOptions.NoPageNumber;
				ControlListTriEtiq.Order = _Params.GetFields();
				vTextBox1.Lines = TemplateObjet.API.FormatString.TransformIntoLines(_Params.PrepaMsg);
				if (_Params.SendPrepaToSpecificMag != null)
				{
					vCheckBoxSendTo.Checked = true;
					avRechFileSendToMag.Choix = _Params.SendPrepaToSpecificMag;
				}
				else
				{
					vCheckBoxSendTo.Checked = false;
					// With no target store, the picker is reset to an empty string and its
					// checkbox is cleared.
					avRechFileSendToMag.Choix = "";
				}
				// Assigning Checked raises no CheckedChanged event when the value does not change,
				// so this call keeps the enabled states in line in every case.
				CoherenceUI();
			}
		}

		public EtqPrintOptions()
		{
			InitializeComponent();
			ControlListTriEtiq.Title = LoadResources.LoadPack.Translate("Tri des etiquettes");
			ControlListTriEtiq.SetDatas(EditionsSpec.Etiquettes.SortEtiquettesAttribute.TriNormal());
			ControlListTriEtiq.ActiveSorting();
			// The sort list gets its data before Params is assigned, because the setter writes
			// Order into that list. PrepaMode = false then hides the prep group and sizes the
			// form.
			Params = new EditionsSpec.Etiquettes.ParamsEtiqEdit(Parametre.CurrentUser.Params);
			PrepaMode = false;
		}

		private void vButtonTemplateCancel_Click(object sender, EventArgs e)
		{
			// The designer sets this button's DialogResult to Cancel, and nothing is written to
			// the user's parameters.
			base.Close();
		}

		private void vButtonTemplateOK_Click(object sender, EventArgs e)
		{
			// In TmpMode, OK only returns DialogResult.OK; the caller is expected to read Params
			// itself.
			if (_TmpMode)
			{
				base.DialogResult = DialogResult.OK;
				base.Close();
				return;
			}
			// Reading Params syncs _Params with the controls and supplies StringTri and
			// StringIntercalaire for the keys below. etq_conf_nopage stores the inverse of the
			// pagination box.
			EditionsSpec.Etiquettes.ParamsEtiqEdit myParams = Params;
			norroZo.Parametre.MetierParametre mParams = Parametre.CurrentUser.Params as norroZo.Parametre.MetierParametre;
			mParams.SetValue("etq_conf_sp", vCheckBoxSP.Checked);
			mParams.SetValue("etq_conf_cutmarque", vCheckBoxCutMarque.Checked);
			mParams.SetValue("etq_conf_cutmagasin", vCheckBoxMag.Checked);
			mParams.SetValue("etq_conf_ordre_bl", vCheckBoxEI.Checked);
			mParams.SetValue("etq_conf_intercalaire", vCheckBoxEI2.Checked);
			mParams.SetValue("etq_conf_no2ndprice", vCheckBoxSecondPrix.Checked);
			mParams.SetValue("etq_conf_imoney", vCheckBoxSwapMoney.Checked);
			mParams.SetValue("etq_conf_nocb", vCheckBoxNCB.Checked);
			mParams.SetValue("etq_conf_nopage", !vCheckBoxPagination.Checked);
			mParams.SetValue("etq_conf_autosolde", vCheckBoxSoldePromo.Checked);
			mParams.SetValue("etq_conf_sort", myParams.StringTri);
			mParams.SetValue("etq_conf_etqint", myParams.StringIntercalaire);
			// The save runs inside a DesignProgress treatment, and SaveCompleted decides whether
			// the dialog closes.
			new DesignProgress.Traitment().OnDo(delegate(DesignProgress.Traitment src, TemplateObjet.ProgressStats stats)
			{
				mParams.Sauvegarde(new LienSGBDM.ContexteFrontEnd(src), true);
			}).OnEnd(SaveCompleted).BeginExecute(this);
		}

		/// <summary>
		/// The store picker is enabled only when the send-to box is checked. The sort list is
		/// disabled while the bon-order box (vCheckBoxEI) is checked.
		/// </summary>
		private void CoherenceUI()
		{
			avRechFileSendToMag.Enabled = vCheckBoxSendTo.Checked;
			ControlListTriEtiq.Enabled = !vCheckBoxEI.Checked;
		}

		private void vCheckBoxSendTo_CheckedChanged(object sender, EventArgs e)
		{
			CoherenceUI();
		}

		private void vCheckBoxEI_CheckedChanged(object sender, EventArgs e)
		{
			CoherenceUI();
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes designer-owned components before the base form is disposed.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. vGroupBox2 is created hidden and is used by PrepaMode for sizing.
		/// </summary>
		private void InitializeComponent()
		{
			vCheckBoxSP = new ZalvarenControl.VCheckBox();
			vCheckBoxNCB = new ZalvarenControl.VCheckBox();
			vCheckBoxSwapMoney = new ZalvarenControl.VCheckBox();
			vCheckBoxSecondPrix = new ZalvarenControl.VCheckBox();
			vCheckBoxEI = new ZalvarenControl.VCheckBox();
			vCheckBoxCutMarque = new ZalvarenControl.VCheckBox();
			vGroupBox1 = new ZalvarenControl.VGroupBox();
			vCheckBoxSoldePromo = new ZalvarenControl.VCheckBox();
			vCheckBoxPagination = new ZalvarenControl.VCheckBox();
			vCheckBoxMag = new ZalvarenControl.VCheckBox();
			ControlListTriEtiq = new AvControl.ControlList();
			vButtonTemplateOK = new ZalvarenControl.Templates.VButtonTemplate();
			vButtonTemplateCancel = new ZalvarenControl.Templates.VButtonTemplate();
			vGroupBoxPrepa = new ZalvarenControl.VGroupBox();
			vLabel1 = new ZalvarenControl.VLabel();
			vTextBox1 = new ZalvarenControl.VTextBox();
			vCheckBoxSendTo = new ZalvarenControl.VCheckBox();
			avRechFileSendToMag = new AvTextBox.AvRechFile();
			vGroupBox2 = new ZalvarenControl.VGroupBox();
			vCheckBoxEI2 = new ZalvarenControl.VCheckBox();
			vGroupBox1.SuspendLayout();
			vGroupBoxPrepa.SuspendLayout();
			SuspendLayout();
			vCheckBoxSP.AutoSize = true;
			vCheckBoxSP.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxSP.ImageFromIconPack = null;
			vCheckBoxSP.Location = new System.Drawing.Point(159, 19);
            vCheckBoxSP.Name = "vCheckBoxSP";
			vCheckBoxSP.Size = new System.Drawing.Size(105, 17);
			vCheckBoxSP.TabIndex = 29;
			vCheckBoxSP.Text = "Sauter une page";
            vToolTip.SetToolTip(this.vCheckBoxSP, "Sauter une page avant chaque étiquette intercalaire");
			vCheckBoxSP.UseVisualStyleBackColor = true;
			vCheckBoxNCB.AutoSize = true;
			vCheckBoxNCB.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxNCB.ImageFromIconPack = null;
			vCheckBoxNCB.Location = new System.Drawing.Point(6, 154);
            vCheckBoxNCB.Name = "vCheckBoxNCB";
			vCheckBoxNCB.Size = new System.Drawing.Size(169, 17);
			vCheckBoxNCB.TabIndex = 24;
			vCheckBoxNCB.Text = "Ne pas éditer les codes barres";
            vToolTip.SetToolTip(this.vCheckBoxNCB, "");
			vCheckBoxNCB.UseVisualStyleBackColor = true;
			vCheckBoxSwapMoney.AutoSize = true;
			vCheckBoxSwapMoney.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxSwapMoney.ImageFromIconPack = null;
			vCheckBoxSwapMoney.Location = new System.Drawing.Point(6, 132);
            vCheckBoxSwapMoney.Name = "vCheckBoxSwapMoney";
			vCheckBoxSwapMoney.Size = new System.Drawing.Size(134, 17);
			vCheckBoxSwapMoney.TabIndex = 23;
			vCheckBoxSwapMoney.Text = "Intervertir les monnaies";
            vToolTip.SetToolTip(this.vCheckBoxSwapMoney, "");
			vCheckBoxSwapMoney.UseVisualStyleBackColor = true;
			vCheckBoxSecondPrix.AutoSize = true;
			vCheckBoxSecondPrix.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxSecondPrix.ImageFromIconPack = null;
			vCheckBoxSecondPrix.Location = new System.Drawing.Point(6, 111);
            vCheckBoxSecondPrix.Name = "vCheckBoxSecondPrix";
			vCheckBoxSecondPrix.Size = new System.Drawing.Size(181, 17);
			vCheckBoxSecondPrix.TabIndex = 22;
			vCheckBoxSecondPrix.Text = "Pas de second prix sur l'étiquette";
            vToolTip.SetToolTip(this.vCheckBoxSecondPrix, "");
			vCheckBoxSecondPrix.UseVisualStyleBackColor = true;
			vCheckBoxEI.AutoSize = true;
			vCheckBoxEI.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxEI.ImageFromIconPack = null;
			vCheckBoxEI.Location = new System.Drawing.Point(6, 88);
            vCheckBoxEI.Name = "vCheckBoxEI";
			vCheckBoxEI.Size = new System.Drawing.Size(153, 17);
			vCheckBoxEI.TabIndex = 21;
			vCheckBoxEI.Text = "Sortir dans l'ordre des bons";
            vToolTip.SetToolTip(this.vCheckBoxEI, "");
			vCheckBoxEI.UseVisualStyleBackColor = true;
			vCheckBoxEI.CheckedChanged += new System.EventHandler(vCheckBoxEI_CheckedChanged);
			vCheckBoxCutMarque.AutoSize = true;
			vCheckBoxCutMarque.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxCutMarque.ImageFromIconPack = null;
			vCheckBoxCutMarque.Location = new System.Drawing.Point(6, 42);
            vCheckBoxCutMarque.Name = "vCheckBoxCutMarque";
			vCheckBoxCutMarque.Size = new System.Drawing.Size(182, 17);
			vCheckBoxCutMarque.TabIndex = 30;
			vCheckBoxCutMarque.Text = "Générer une planche par marque";
            vToolTip.SetToolTip(this.vCheckBoxCutMarque, "");
			vCheckBoxCutMarque.UseVisualStyleBackColor = true;
			vGroupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
			vGroupBox1.Controls.Add(vCheckBoxEI2);
			vGroupBox1.Controls.Add(vCheckBoxSoldePromo);
			vGroupBox1.Controls.Add(vCheckBoxPagination);
			vGroupBox1.Controls.Add(vCheckBoxMag);
			vGroupBox1.Controls.Add(vCheckBoxSP);
			vGroupBox1.Controls.Add(vCheckBoxCutMarque);
			vGroupBox1.Controls.Add(vCheckBoxEI);
			vGroupBox1.Controls.Add(vCheckBoxSecondPrix);
			vGroupBox1.Controls.Add(vCheckBoxSwapMoney);
			vGroupBox1.Controls.Add(vCheckBoxNCB);
			vGroupBox1.Location = new System.Drawing.Point(12, 12);
            vGroupBox1.Name = "vGroupBox1";
			vGroupBox1.Size = new System.Drawing.Size(312, 225);
			vGroupBox1.TabIndex = 31;
			vGroupBox1.TabStop = false;
			vGroupBox1.Text = "Options générales";
            vToolTip.SetToolTip(this.vGroupBox1, "");
			vCheckBoxSoldePromo.AutoSize = true;
			vCheckBoxSoldePromo.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxSoldePromo.ImageFromIconPack = null;
			vCheckBoxSoldePromo.Location = new System.Drawing.Point(6, 200);
            vCheckBoxSoldePromo.Name = "vCheckBoxSoldePromo";
			vCheckBoxSoldePromo.Size = new System.Drawing.Size(300, 17);
			vCheckBoxSoldePromo.TabIndex = 33;
			vCheckBoxSoldePromo.Text = "Sortir les étiquettes de soldes/promotions lorsque pertinent";
            vToolTip.SetToolTip(this.vCheckBoxSoldePromo, "");
			vCheckBoxSoldePromo.UseVisualStyleBackColor = true;
			vCheckBoxPagination.AutoSize = true;
			vCheckBoxPagination.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxPagination.ImageFromIconPack = null;
			vCheckBoxPagination.Location = new System.Drawing.Point(6, 177);
            vCheckBoxPagination.Name = "vCheckBoxPagination";
			vCheckBoxPagination.Size = new System.Drawing.Size(223, 17);
			vCheckBoxPagination.TabIndex = 32;
			vCheckBoxPagination.Text = "Faire figurer la pagination sur les planches";
            vToolTip.SetToolTip(this.vCheckBoxPagination, "");
			vCheckBoxPagination.UseVisualStyleBackColor = true;
			vCheckBoxMag.AutoSize = true;
			vCheckBoxMag.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxMag.ImageFromIconPack = null;
			vCheckBoxMag.Location = new System.Drawing.Point(6, 65);
            vCheckBoxMag.Name = "vCheckBoxMag";
			vCheckBoxMag.Size = new System.Drawing.Size(186, 17);
			vCheckBoxMag.TabIndex = 31;
			vCheckBoxMag.Text = "Générer une planche par magasin";
            vToolTip.SetToolTip(this.vCheckBoxMag, "");
			vCheckBoxMag.UseVisualStyleBackColor = true;
			ControlListTriEtiq.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			ControlListTriEtiq.BackColor = System.Drawing.SystemColors.Control;
			ControlListTriEtiq.Location = new System.Drawing.Point(330, 12);
			ControlListTriEtiq.MinimumSize = new System.Drawing.Size(0, 104);
            ControlListTriEtiq.Name = "ControlListTriEtiq";
			ControlListTriEtiq.RawValue = new object[0];
			ControlListTriEtiq.Size = new System.Drawing.Size(207, 458);
			ControlListTriEtiq.TabIndex = 32;
			ControlListTriEtiq.Title = "Tri des étiquettes";
            vToolTip.SetToolTip(this.ControlListTriEtiq, "");
			ControlListTriEtiq.Value = "";
			vButtonTemplateOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			vButtonTemplateOK.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Confirm;
			vButtonTemplateOK.IconSize = 32;
			vButtonTemplateOK.Image = null;
			vButtonTemplateOK.ImageAlign = ContentAlignment.MiddleLeft;
			vButtonTemplateOK.ImageFromIconPack = "Appliquer";
			vButtonTemplateOK.Location = new System.Drawing.Point(381, 476);
			vButtonTemplateOK.MultiLineLabel = true;
            vButtonTemplateOK.Name = "vButtonTemplateOK";
			vButtonTemplateOK.Size = new System.Drawing.Size(75, 23);
			vButtonTemplateOK.TabIndex = 33;
			vButtonTemplateOK.Text = "Appli&quer";
            vToolTip.SetToolTip(this.vButtonTemplateOK, "Applique toutes les modifications sans fermer la fenêtre");
			vButtonTemplateOK.UseVisualStyleBackColor = true;
			vButtonTemplateOK.Click += new System.EventHandler(vButtonTemplateOK_Click);
			vButtonTemplateCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			vButtonTemplateCancel.ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Default;
			vButtonTemplateCancel.DialogResult = DialogResult.Cancel;
			vButtonTemplateCancel.IconSize = 32;
			vButtonTemplateCancel.Image = null;
			vButtonTemplateCancel.ImageAlign = ContentAlignment.MiddleLeft;
			vButtonTemplateCancel.ImageFromIconPack = "Annuler";
			vButtonTemplateCancel.Location = new System.Drawing.Point(462, 476);
			vButtonTemplateCancel.MultiLineLabel = true;
            vButtonTemplateCancel.Name = "vButtonTemplateCancel";
			vButtonTemplateCancel.Size = new System.Drawing.Size(75, 23);
			vButtonTemplateCancel.TabIndex = 34;
			vButtonTemplateCancel.Text = "&Annuler";
            vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
			vButtonTemplateCancel.UseVisualStyleBackColor = true;
			vButtonTemplateCancel.Click += new System.EventHandler(vButtonTemplateCancel_Click);
			vGroupBoxPrepa.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			vGroupBoxPrepa.BackColor = System.Drawing.SystemColors.Control;
			vGroupBoxPrepa.Controls.Add(vLabel1);
			vGroupBoxPrepa.Controls.Add(vTextBox1);
			vGroupBoxPrepa.Controls.Add(vCheckBoxSendTo);
			vGroupBoxPrepa.Controls.Add(avRechFileSendToMag);
			vGroupBoxPrepa.Location = new System.Drawing.Point(12, 243);
            vGroupBoxPrepa.Name = "vGroupBoxPrepa";
			vGroupBoxPrepa.Size = new System.Drawing.Size(312, 227);
			vGroupBoxPrepa.TabIndex = 35;
			vGroupBoxPrepa.TabStop = false;
			vGroupBoxPrepa.Text = "Options de préparation";
            vToolTip.SetToolTip(this.vGroupBoxPrepa, "");
			vLabel1.AutoSize = true;
			vLabel1.Location = new System.Drawing.Point(6, 75);
            vLabel1.Name = "vLabel1";
			vLabel1.Size = new System.Drawing.Size(210, 13);
			vLabel1.TabIndex = 3;
			vLabel1.Text = "Message à envoyer avec les préparations :";
            vToolTip.SetToolTip(this.vLabel1, "");
			vTextBox1.AcceptsReturn = true;
			vTextBox1.AcceptsTab = true;
			vTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			vTextBox1.ForceColor = false;
			vTextBox1.Location = new System.Drawing.Point(33, 91);
			vTextBox1.Multiline = true;
            vTextBox1.Name = "vTextBox1";
			vTextBox1.Size = new System.Drawing.Size(273, 130);
			vTextBox1.SupportTransparency = false;
			vTextBox1.TabIndex = 2;
			vTextBox1.TextInterieur = "";
            vToolTip.SetToolTip(this.vTextBox1, "");
			vCheckBoxSendTo.AutoSize = true;
			vCheckBoxSendTo.ImageFromIconPack = null;
			vCheckBoxSendTo.Location = new System.Drawing.Point(9, 21);
            vCheckBoxSendTo.Name = "vCheckBoxSendTo";
			vCheckBoxSendTo.Size = new System.Drawing.Size(239, 17);
			vCheckBoxSendTo.TabIndex = 1;
			vCheckBoxSendTo.Text = "Envoyer la préparation à un magasin unique :";
            vToolTip.SetToolTip(this.vCheckBoxSendTo, "");
			vCheckBoxSendTo.UseVisualStyleBackColor = false;
			vCheckBoxSendTo.CheckedChanged += new System.EventHandler(vCheckBoxSendTo_CheckedChanged);
			avRechFileSendToMag.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			avRechFileSendToMag.BackColor = System.Drawing.SystemColors.Control;
			avRechFileSendToMag.FormSize = new System.Drawing.Size(0, 0);
			avRechFileSendToMag.IgnoreRef = "";
			avRechFileSendToMag.Location = new System.Drawing.Point(33, 42);
            avRechFileSendToMag.Name = "avRechFileSendToMag";
			avRechFileSendToMag.Size = new System.Drawing.Size(273, 21);
			avRechFileSendToMag.TabIndex = 0;
			avRechFileSendToMag.TableToUse = AvTextBox.AvRechFile.table.Magasin;
            vToolTip.SetToolTip(this.avRechFileSendToMag, "");
			vGroupBox2.BackColor = System.Drawing.SystemColors.Control;
			vGroupBox2.Location = new System.Drawing.Point(144, 166);
            vGroupBox2.Name = "vGroupBox2";
			vGroupBox2.Size = new System.Drawing.Size(312, 70);
			vGroupBox2.TabIndex = 36;
			vGroupBox2.TabStop = false;
			vGroupBox2.Text = "Options spécifiques d'impression";
            vToolTip.SetToolTip(this.vGroupBox2, "");
			vGroupBox2.Visible = false;
			vCheckBoxEI2.AutoSize = true;
			vCheckBoxEI2.BackColor = System.Drawing.SystemColors.Control;
			vCheckBoxEI2.ImageFromIconPack = null;
			vCheckBoxEI2.Location = new System.Drawing.Point(6, 19);
            vCheckBoxEI2.Name = "vCheckBoxEI2";
			vCheckBoxEI2.Size = new System.Drawing.Size(132, 17);
			vCheckBoxEI2.TabIndex = 34;
			vCheckBoxEI2.Text = "Etiquettes intercalaires";
            vToolTip.SetToolTip(this.vCheckBoxEI2, "");
			vCheckBoxEI2.UseVisualStyleBackColor = true;
			base.AcceptButton = vButtonTemplateOK;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = vButtonTemplateCancel;
			base.ClientSize = new System.Drawing.Size(549, 511);
            base.Controls.Add(vGroupBox2);
			base.Controls.Add(vGroupBoxPrepa);
			base.Controls.Add(vButtonTemplateCancel);
			base.Controls.Add(vButtonTemplateOK);
			base.Controls.Add(ControlListTriEtiq);
			base.Controls.Add(vGroupBox1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
            base.Name = "EtqPrintOptions";
			base.ShowIcon = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			base.Text = "Options d'édition des étiquettes";
            vToolTip.SetToolTip(this, "");
			vGroupBox1.ResumeLayout(false);
			vGroupBox1.PerformLayout();
			vGroupBoxPrepa.ResumeLayout(false);
			vGroupBoxPrepa.PerformLayout();
			ResumeLayout(false);
		}

		/// <summary>
		/// If the save fails, the form stays open, DialogResult is left unchanged and
		/// ExceptionHandled is left as received.
		/// </summary>
		private void SaveCompleted(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
		{
			if (Error == null)
			{
				base.DialogResult = DialogResult.OK;
				base.Close();
			}
		}
	}
}
