/*
 * Provides a settings panel where the user picks one CronArgsCtrlRep.TypeCtrlRep value from an
 * enum combo box. LoadFromString parses XML into _data, falling back to a default instance, and
 * shows its TypeCtrl. SaveToString builds a fresh instance from the current selection and returns
 * its XML.
 */
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using RenviNex.Utilitaire.TacheCron;
using ZalvarenControl;

namespace CronDesigner.CronTabConfControls
{
	/// <summary>
	/// menu de settings pour la gestion de Rep
	/// </summary>
	public class ArgsCtrlRepConf : VUserControl, ICronConfControl
	{
		/// <summary>
		/// Holds the arguments last loaded or built. SaveToString replaces it on every call.
		/// </summary>
		private CronArgsCtrlRep _data;

		#region Code généré dans le Concepteur de composants

		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private IContainer components;
		private VTooltip vTooltip1;
		private ZalvarenControl.Templates.VExplainations vExplainations1;
		private AvComboBoxEnum avComboBoxEnum1;

		#endregion Code généré dans le Concepteur de composants
		/// <summary>
		/// Constructeur
		/// </summary>
		public ArgsCtrlRepConf()
		{
			// Cet appel est requis par le Concepteur de composants.
			InitializeComponent();
		}


		//////////////////////////////////// methodes ICronConfControl ///////////////////

		public void PostData(string NoProfil)
		{
		}
		/// <summary>
		/// Convertit la sélection courante en chaine de caractère XML
		/// </summary>
		public string SaveToString()
		{
			_data = new CronArgsCtrlRep();
			// Unboxing requires a selected item; with no selection the cast of null to the enum
			// throws.
			_data.TypeCtrl = (CronArgsCtrlRep.TypeCtrlRep)avComboBoxEnum1.SelectedItem;
			return _data.ToXml();
		}
		/// <summary>
		/// Appelée lorsqu'il faut affiche le contenu courant de la sélection.
		/// </summary>
		public void LoadFromString(string XML)
		{
			if (XML != "")
			{
				_data = CronArgsCtrlRep.LoadFromXML(XML);
				if (_data == null)
				{
					_data = new CronArgsCtrlRep();
				}
			}
			else
			{
				_data = new CronArgsCtrlRep();
			}
			avComboBoxEnum1.SelectedItem = _data.TypeCtrl;
		}


		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only designer components are released here, and only when called from Dispose().
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur de composants
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArgsCtrlRepConf));
            this.vTooltip1 = new ZalvarenControl.VTooltip();
            this.vExplainations1 = new ZalvarenControl.Templates.VExplainations();
            this.avComboBoxEnum1 = new ZalvarenControl.AvComboBoxEnum();
            this.SuspendLayout();
            // 
            // vExplainations1
            // 
            this.vExplainations1.BackColor = System.Drawing.SystemColors.Control;
            this.vExplainations1.ColorFix = true;
            this.vExplainations1.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vExplainations1.Image = null;
            this.vExplainations1.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vExplainations1.Location = new System.Drawing.Point(3, 10);
            this.vExplainations1.Name = "vExplainations1";
            this.vExplainations1.Size = new System.Drawing.Size(359, 96);
            this.vExplainations1.TabIndex = 0;
            this.vExplainations1.Text = resources.GetString("vExplainations1.Text");
            this.vExplainations1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vTooltip1.SetToolTip(this.vExplainations1, "");
            // 
            // avComboBoxEnum1
            // 
            this.avComboBoxEnum1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.avComboBoxEnum1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.avComboBoxEnum1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.avComboBoxEnum1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.avComboBoxEnum1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avComboBoxEnum1.DropDownWidth = 448;
            this.avComboBoxEnum1.Enumeration = "RenviNex.Utilitaire.TacheCron.CronArgsCtrlRep+TypeCtrlRep, RenviNex";
            this.avComboBoxEnum1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.avComboBoxEnum1.FormattingEnabled = true;
            this.avComboBoxEnum1.Location = new System.Drawing.Point(6, 109);
            this.avComboBoxEnum1.Name = "avComboBoxEnum1";
            this.avComboBoxEnum1.Size = new System.Drawing.Size(356, 21);
            this.avComboBoxEnum1.TabIndex = 1;
            this.vTooltip1.SetToolTip(this.avComboBoxEnum1, "");
            // 
            // ArgsCtrlRepConf
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.avComboBoxEnum1);
            this.Controls.Add(this.vExplainations1);
            this.Name = "ArgsCtrlRepConf";
            this.Size = new System.Drawing.Size(365, 226);
            this.vTooltip1.SetToolTip(this, "");
            this.ResumeLayout(false);

		}
		#endregion
	}
}
