/*
 * Lets the user build a mailing's client selection from a starting set (no clients or all
 * clients), an option to exclude clients who do not want to be contacted, and a list of add or
 * remove filters edited in a filter dialog. SetMailingParams must run before any filter or option
 * change, since those paths read _Metier; it copies the saved parameters into the controls and
 * ends the _Init phase. Each change goes through _Metier and then _RefreshListeFiltres, which
 * reloads the filter list and recomputes matching clients on a background Traitment before showing
 * them in Bowseinfo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ExtractionWindow;
using Filters;
using LienSGBDM;
using ralrifen_GestionStock.Metier.Client;
using RenviNex;
using TemplateObjet;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Mailing
{
	public partial class SelectClient : VUserControl
	{
		//---declaration des variables
		ralrifen_GestionStock.Metier.Client.IMetierFiltreMailing _Metier;
		/// <summary>
		/// While true, InitFilters keeps the stored filters instead of clearing them;
		/// SetMailingParams sets it to false once the controls show the saved parameters.
		/// </summary>
		private bool _Init = true;
		public SelectClient()
		{
			InitializeComponent();
		}

		public void SetMailingParams(ralrifen_GestionStock.Metier.Client.IMetierFiltreMailing Metier)
		{
			_Metier = Metier;
			vRadioButtonAll.Checked = _Metier.GetMailingParams().AllClient;
			vCheckExclure.Checked = _Metier.GetMailingParams().ExludeClient;
			_Init = false;
		}

		private void vButtonModFilter_Click(object sender, EventArgs e)
		{
			if (vListBoxFilters.SelectValide())
			{
				// The selected row's reference object is the MailingFilter to edit; its saved XML
				// is loaded into a new filter component over the same member joins used by
				// _ShowFilter, with quarantined data excluded.
				MetierMailing.MailingFilter toMod =
					(MetierMailing.MailingFilter)vListBoxFilters.ChampDeReference;
				Filters.FilterComponent ft = (new ContexteFrontEnd(new DesignProgress.Traitment())).CreateFilter();
				ft.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Exclude;
				ft.FilterQuery("FROM " + "membre" + " AS " + "m" + " " + " LEFT JOIN " + "clidiffusionlien"
				+ " as " + "cdf" + " USING(" + "no_membre" + ") LEFT JOIN " + "clidiffusion" + " as " +
				"df" + " USING(" + "no_clidiffusion" + ") " + "LEFT JOIN " + "familleclient" + " AS " +
				"fc" + " ON(fc." + "no_familleclient" + " = " + "m" + "." + "no_familleclient" + ") " +
				"\r\n" + "LEFT JOIN " + "adresses" + " AS " + "ad" + " ON(ad." + "no_adresses" + " = " +
				"fc" + "." + "no_adresses" + ") " + "\r\n" + "LEFT JOIN " + "carte" + " AS " + "c" + " ON " +
				"(c." + "no_membre" + " = " + "m" + "." + "no_membre" + ") " + " ");
				ft.XMLFilter = toMod.XmlFilter;
				SimpleDynamic fw = new SimpleDynamic(ft, "Client");
				fw.ShowOwned(FindForm());
				// Only an OK result writes the edited filter back, then reloads with Refresch true
				// so client info is recomputed.
				fw.ApresParentReactive += delegate (object sender2, EventArgs e2)
				{
					if (fw.DialogResult == DialogResult.OK)
					{
						toMod.Modification(ft, Parametre.CurrentUser.Params);
						_RefreshListeFiltres(true);
					}
				};
				return;
			}
		}

		private void vButtonDelFilter_Click(object sender, EventArgs e)
		{
			if (vListBoxFilters.SelectValide())
			{
				MetierMailing.MailingFilter toRemove =
					(MetierMailing.MailingFilter)vListBoxFilters.ChampDeReference;

				_Metier.RemoveFilters(toRemove);
				_RefreshListeFiltres(true);
			}
		}

		///<summary>
		/// Mettoor ajour la liste des filtres
		///</summary>
		internal void _RefreshListeFiltres(bool Refresch)
		{
			// The add and remove buttons are enabled when filters exist but never disabled here;
			// InitFilters sets them from the radio choice.
			vListBoxFilters.Liste = _Metier.GetMailingFilters();
			vListBoxFilters.GeneListeNonThread();
			if (vListBoxFilters.Items.Count > 0)
			{
				vButtonAddCli.Enabled = true;
				vButtonRemoveCli.Enabled = true;
			}

			// list starts empty and is shared by both delegates: the background proc fills it from
			// GetInfoMailing, and the completion handler binds it to Bowseinfo.
			List<MetierMailing.InfoMailing> list = new List<MetierMailing.InfoMailing>();

			DesignProgress.Traitment traitment = new DesignProgress.Traitment();

			traitment.TraitmentProc += delegate (DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
			{
				ContexteMetier contexte = new ContexteFrontEnd(Source);
				list = _Metier.GetInfoMailing(contexte, Refresch);
			};

			traitment.TraitmentComplete += delegate (DesignProgress.Traitment Source,
				System.Exception Error, ref System.Boolean ExceptionHandled)
			{
				Bowseinfo.Liste = list;
				Bowseinfo.GeneListeNonThread();
			};

			traitment.BeginExecute(base.FindForm());
		}

		internal void InitFilters(bool Init)
		{
			// Outside the init phase, a change of starting set clears every saved filter before
			// the list is rebuilt.
			if (!Init)
				_Metier.GetMailingParams().Filters.Clear();
			vListBoxFilters.Items.Clear();
			// With all clients selected only the remove button is enabled; with none, only the add
			// button.
			if (vRadioButtonAll.Checked)
			{
				vButtonAddCli.Enabled = false;
				vButtonRemoveCli.Enabled = true;
				_Metier.GetMailingParams().AllClient = true;
			}
			else
			{
				vButtonAddCli.Enabled = true;
				vButtonRemoveCli.Enabled = false;
				_Metier.GetMailingParams().AllClient = false;
			}
			_RefreshListeFiltres(false);
		}

		private void vButtonAddCli_Click(object sender, EventArgs e)
		{
			_ShowFilter(true);
		}

		private void vButtonRemoveCli_Click(object sender, EventArgs e)
		{
			_ShowFilter(false);
		}

		private void _ShowFilter(bool Add)
		{
			FrontEndFilterComponent ft = new FrontEndFilterComponent();
			ft.FilterQuery("FROM " + "membre" + " AS " + "m" + " " + " LEFT JOIN " + "clidiffusionlien"
				+ " as " + "cdf" + " USING(" + "no_membre" + ") LEFT JOIN " + "clidiffusion" + " as " +
				"df" + " USING(" + "no_clidiffusion" + ") " + "LEFT JOIN " + "familleclient" + " AS " +
				"fc" + " ON(fc." + "no_familleclient" + " = " + "m" + "." + "no_familleclient" + ") " +
				"\r\n" + "LEFT JOIN " + "adresses" + " AS " + "ad" + " ON(ad." + "no_adresses" + " = " +
				"fc" + "." + "no_adresses" + ") " + "\r\n" + "LEFT JOIN " + "carte" + " AS " + "c" + " ON" +
				" (c." + "no_membre" + " = " + "m" + "." + "no_membre" + ") " + " ");
			SimpleDynamic fw = new SimpleDynamic(ft, "Client");
			fw.ShowOwned(FindForm());
			fw.ApresParentReactive += delegate (object sender, EventArgs e)
			{
				// The dialog can hold several filter components; filters are added only if at
				// least one has non-empty XML, so an OK with nothing defined changes nothing. Add
				// true comes from the add button, false from the remove button.
				if (fw.DialogResult == DialogResult.OK
					&& ft.FilterComponents.Count > 0)
				{
					bool filterok = false;
					foreach (Filters.FilterComponent tmp in ft.FilterComponents.Values)
					{
						if (tmp.XMLFilter != "")
						{
							filterok = true;
							break;
						}
					}
					if (filterok)
					{
						_Metier.AddFilters(Add, ft, Parametre.CurrentUser.Params);
						_RefreshListeFiltres(true);
					}
				}
			};
		}

		private void vRadioButtonAll_CheckedChanged(object sender, EventArgs e)
		{
			// Both radio buttons share this handler; _Init decides whether existing filters are
			// kept.
			InitFilters(_Init);
		}

		private void vListBoxFilters_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Modify and delete are usable only while a valid row is selected.
			vButtonModFilter.Enabled = vButtonDelFilter.Enabled = vListBoxFilters.SelectValide();
		}

		private void vCheckExclure_CheckedChanged(object sender, EventArgs e)
		{
			// The comparison must come before the assignment, or it would always be false: refresh
			// is true only when the option actually changed, e.g. stored false and box checked
			// gives true, so client info is recomputed only then.
			bool refresh = _Metier.GetMailingParams().ExludeClient != vCheckExclure.Checked;
			_Metier.GetMailingParams().ExludeClient = vCheckExclure.Checked;
			_RefreshListeFiltres(refresh);
		}
	}
}
