/*
 * Shows one mailing's sales history as a grid and a chart, and lets the user close the mailing at
 * a chosen date. SetNoMailing loads the mailing and its figures in a background Traitment. On
 * completion it fills the date fields and passes both result lists to CalculGraphe, which rebuilds
 * the chart series per currency and then refreshes the grid. Changing the closure date reruns only
 * the figures query on the stored mailing. The close button saves the closure, reloads through
 * SetNoMailing and raises EvCloture. The stored mailing is set only by a successful SetNoMailing,
 * so the other handlers rely on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using LienSGBDM;
using pGestion = ralrifen_GestionStock;
using piu_GestionStock = ralrifen_GestionStock;
using DesignProgress;
using AvControl;
using AvForm;

namespace Mailing
{
    /// <summary>
    /// User control holding the loaded mailing; the date fields, the grid and the chart are all
    /// refreshed from that one instance.
    /// </summary>
    public class HistoriqueMailing : ZalvarenControl.VUserControl
    {
        /// <summary>
		/// Métier Mailing
		/// </summary>
		private piu_GestionStock.Metier.Client.MetierMailing _MetierMailing;

        /// <summary>
        /// Container released in Dispose along with the components it holds.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private BrowseStat browseStat1;
        private ZalvarenControl.VPanel vPanel1;
        private ZalvarenControl.VLabel vLabel2;
        private ZalvarenControl.VLabel vLabel1;
        private AvForm.AvDate avDateExp;
        private AvForm.AvDate avDateClo;
        private ZalvarenControl.VButton vCloture;
        private GraphStat.Statistique statistique1;

        #region Constructeur

        /// <summary>
        /// Constructeur.
        /// </summary>
        public HistoriqueMailing()
        {
            InitializeComponent();
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Loads the mailing whose number is given as text; Convert.ToInt64 runs inside the
        /// background step, so a non-numeric value comes back as the completion's Error instead of
        /// being thrown here.
        /// </summary>
        public void SetNoMailing(string NoMailing)
        {
            pGestion.Metier.Client.MetierMailing metiermailing = null;

            // Both lists start empty so that CalculGraphe, which runs even when loading failed,
            // clears the chart and grid rather than receiving null.
            List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailing> list =
                new List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailing>();

            List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour> listj =
                new List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour>();

            Traitment t = new Traitment();
            t.TraitmentProc += delegate(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
                {
                    ContexteFrontEnd context = new ContexteFrontEnd(Source);
                    metiermailing = pGestion.Metier.Client.MetierMailing.LoadMailing(context, Convert.ToInt64(NoMailing));
                    // The figures are computed up to the date chosen by DC, so a mailing that is
                    // still open is measured over a bounded window.
                    list = metiermailing.GetInfoMailing(context, false, DC(metiermailing));
                    listj = metiermailing.GetInfoMailingJour();
                };
            t.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
                {
                    // Only a successful load replaces the stored mailing; on failure the previous
                    // one stays in place for later date changes and closures.
                    if (Error == null)
                    {
                        _MetierMailing = metiermailing;

                        // The closure date and the close button stay enabled only while the
                        // mailing has no closure date, so a closed mailing cannot be closed again.
                        avDateClo.Enabled = vCloture.Enabled = !metiermailing.GetMailingDateClo().HasValue;
                        avDateExp.Date = metiermailing.GetMailingDateExp();
                        avDateClo.Date = DC(metiermailing);
						
						//Mise à jour du nom du mailing.
						statistique1.BrowseText = LoadResources.LoadPack.StringFormat("Mailing : {0}", this._MetierMailing.GetMailingLibelle());
					}
                    // Runs whether or not Error is set, with whatever lists the background step
                    // managed to assign.
                    CalculGraphe(list, listj);
                };
            t.BeginExecute(this.FindForm());
        }

        /// <summary>
        /// Picks the end date for the figures: the closure date if there is one, otherwise today,
        /// capped at 60 days after dispatch. Example: dispatched 10 days ago gives now; dispatched
        /// 90 days ago gives dispatch plus 60, i.e. 30 days ago. TimeSpan.Days drops the partial
        /// day, so 60 days and some hours still counts as 60.
        /// </summary>
        DateTime DC(piu_GestionStock.Metier.Client.MetierMailing metiermailing)
        {
            if (metiermailing.GetMailingDateClo().HasValue)
            {
                return metiermailing.GetMailingDateClo().Value;
            }
            else
            {
                if (((TimeSpan)(DateTime.Now - metiermailing.GetMailingDateExp())).Days <= 60)
                {
                    return DateTime.Now;
                }
                else
                {
                    return metiermailing.GetMailingDateExp().AddDays(60);
                }
            }
        }

        /// <summary>
        /// Resets the view to empty and disables closing without touching the stored mailing; the
        /// graph is cleared between BeginGraph and EndGraph so EndGraph runs even if Clear throws.
        /// </summary>
        public void Clear()
        {
            browseStat1.Liste = new List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailing>();
            this.browseStat1.GeneListeNonThread();
            avDateClo.Enabled = vCloture.Enabled = false;
            this.statistique1.BeginGraph();
            try
            {
                this.statistique1.Stat.Clear();
            }
            finally
            {
                this.statistique1.EndGraph();
            }
        }

        /// <summary>
        /// Recomputes figures up to the newly picked closure date; the date is read here on the UI
        /// thread before the background step starts.
        /// </summary>
        private void avDateClo_DataChanged(object sender, EventArgs e)
        {
            DateTime date = this.avDateClo.Date;

            List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailing> list =
                new List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailing>();

            List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour> listj =
                new List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour>();

            Traitment t = new Traitment();
            t.TraitmentProc += delegate(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
                {
                    ContexteFrontEnd context = new ContexteFrontEnd(Source);
                    list = _MetierMailing.GetInfoMailing(context, false, date);
                    listj = _MetierMailing.GetInfoMailingJour();
                };
            t.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
                {
                    // Redraws with the lists even if the query failed, leaving them empty in that
                    // case.
                    CalculGraphe(list, listj);
                };
            t.BeginExecute(this.FindForm());
        }

        /// <summary>
        /// Builds the chart from the daily rows, one set of series per currency, then loads the
        /// summary rows into the grid.
        /// </summary>
        void CalculGraphe(List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailing> list, List<piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour> listj)
        {
            statistique1.BeginGraph();
            try
            {
                statistique1.Stat.Clear();
                Dictionary<string, VReport.Graphs.TypeDonnees.Serie> lettot = new Dictionary<string, VReport.Graphs.TypeDonnees.Serie>();

                DateTime dmin = DateTime.MaxValue;
                DateTime dmax = DateTime.MinValue;
                Dictionary<long, string> ldevises = new Dictionary<long, string>();
                Dictionary<string, piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour> ldic = new Dictionary<string, piu_GestionStock.Metier.Client.MetierMailing.InfoMailingJour>();

                // Finds the overall date range, the symbol for each currency (first seen,
                // trimmed), and indexes the rows by "short date-currency number"; Dictionary.Add
                // throws if a date and currency pair occurs twice.
                foreach (pGestion.Metier.Client.MetierMailing.InfoMailingJour l in listj)
                {
                    if (dmin > l.DateVte)
                        dmin = l.DateVte;
                    if (dmax < l.DateVte)
                        dmax = l.DateVte;
                    if (!ldevises.ContainsKey(l.No_Monnaies))
                        ldevises.Add(l.No_Monnaies, l.Symbole.Trim());
                    string ref1 = string.Format("{0:d}-{1}", l.DateVte, l.No_Monnaies);
                    ldic.Add(ref1, l);
                }

                foreach (KeyValuePair<long, string> df in ldevises)
                {
                    decimal totaldevise = 0;
                    decimal totaldevisetotal = 0;

                    // Placeholder mask, replaced just below by one built from the currency format
                    // with this currency's symbol, no group separator and the user's decimal
                    // count.
                    string vmsk1 = "#0.00";

                    System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
                    nfi.CurrencySymbol = df.Value;
                    nfi.CurrencyGroupSeparator = "";
                    nfi.CurrencyDecimalDigits = Parametre.CurrentUser.Params.LocalComportement.TailleDecimal;
                    vmsk1 = string.Format(nfi, "#{0:c}", 0.00);

                    int pasj = 1;
                    TimeSpan ps1 = dmax - dmin;
                    // Above 30 days, points become weeks: dmin moves back to its Monday and dmax
                    // forward to its Sunday. Example: a Wednesday dmin (DayOfWeek 3) moves back 2
                    // days; a Wednesday dmax moves forward 6-2=4 days. Once aligned, later
                    // currencies leave both dates unchanged.
                    if (ps1.Days > 30)
                    {
                        dmin = dmin.AddDays(-(dmin.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)dmin.DayOfWeek - 1));
                        dmax = dmax.AddDays(6 - (dmax.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)dmax.DayOfWeek - 1));
                        pasj = 7;
                    }
                    // Walks every bucket start from dmin to dmax inclusive; days with no row get
                    // an empty InfoMailingJour so each currency has a point at every date.
                    for (int j = 0; j < (dmax - dmin).Days + 1; j += pasj)
                    {
                        DateTime dj = dmin.AddDays(j);
                        string t = string.Format("{0:d}-{1}", dj, df.Key);
                        pGestion.Metier.Client.MetierMailing.InfoMailingJour lj = null;

                        if (ldic.ContainsKey(t))
                        {
                            lj = ldic[t];
                        }
                        else
                        {
                            lj = new pGestion.Metier.Client.MetierMailing.InfoMailingJour();
                        }

                        // Adds the remaining days of a weekly bucket into lj; with daily steps
                        // pasj is 1 and this loop does nothing. When lj is the stored row, the
                        // sums go into that object itself; the buckets do not overlap, so no day
                        // is added twice.
                        for (int i = 1; i < pasj; i++)
                        {
                            dj = dmin.AddDays(j + i);
                            t = string.Format("{0:d}-{1}", dj, df.Key);
                            pGestion.Metier.Client.MetierMailing.InfoMailingJour l0 = null;
                            if (ldic.ContainsKey(t))
                            {
                                l0 = ldic[t];
                                lj.Qte += l0.Qte;
                                lj.Ca += l0.Ca;
                                lj.MontantSolde += l0.MontantSolde;
                                lj.Marge += l0.Marge;
                                lj.TQte += l0.TQte;
                                lj.TCa += l0.TCa;
                                lj.TMontantSolde += l0.TMontantSolde;
                                lj.TMarge += l0.TMarge;
                            }
                        }
                        dj = dmin.AddDays(j);

                        // The series key includes the currency number so each currency keeps its
                        // own series, and the displayed name is the text before the first '-'.
                        // Turnover is a hidden bar series grouped under that currency's amount
                        // heading.
                        t = string.Format(LoadResources.LoadPack.StringFormat("C.A sur le mailing en {0}-{1}", df.Value, df.Key));
                        if (!lettot.ContainsKey(t))
                        {
                            VReport.Graphs.TypeDonnees.Serie e = new VReport.Graphs.TypeDonnees.Serie(t.Split('-')[0], vmsk1, VReport.Graphs.TypeGraphSerie.Bar);
                            e.Visible = false;
                            lettot.Add(t, e);
                            this.statistique1.Stat.Add(LoadResources.LoadPack.StringFormat("Montant en {0}", df.Value), e);
                        }
                        lettot[t].Add(new VReport.Graphs.TypeDonnees.Donnee(Refbase(dj, pasj), lj.Ca));

                        string libelle = LoadResources.LoadPack.StringFormat("Quantité vendue sur le mailing en {0}-{1}", df.Value, df.Key);
                        // With a single currency the quantity label drops the currency part. The
                        // series key itself is unchanged.
                        if (ldevises.Count == 1)
                        {
                            libelle = LoadResources.LoadPack.StringFormat("Quantité vendue sur le mailing-{1}", df.Value, df.Key);
                        }
                        t = string.Format(LoadResources.LoadPack.StringFormat("Quantité vendue sur le mailing en {0}-{1}", df.Value, df.Key));
                        if (!lettot.ContainsKey(t))
                        {
                            VReport.Graphs.TypeDonnees.Serie e = new VReport.Graphs.TypeDonnees.Serie(libelle.Split('-')[0], "#0.##", VReport.Graphs.TypeGraphSerie.Line);
                            e.Visible = false;
                            lettot.Add(t, e);
                            this.statistique1.Stat.Add(LoadResources.LoadPack.StringFormat("Quantité vendue", df.Value), e);
                        }
                        lettot[t].Add(new VReport.Graphs.TypeDonnees.Donnee(Refbase(dj, pasj), (decimal)lj.Qte));

                        t = string.Format(LoadResources.LoadPack.StringFormat("Marge de sortie cumulée sur le mailing en {0}-{1}", df.Value, df.Key));
                        if (!lettot.ContainsKey(t))
                        {
                            VReport.Graphs.TypeDonnees.Serie e = new VReport.Graphs.TypeDonnees.Serie(t.Split('-')[0], vmsk1, VReport.Graphs.TypeGraphSerie.Line);
                            lettot.Add(t, e);
                            this.statistique1.Stat.Add(LoadResources.LoadPack.StringFormat("Montant en {0}", df.Value), e);
                        }
                        // Margin series are running totals: totaldevise restarts at zero for each
                        // currency, and SetTotal records the value reached so far, ending at the
                        // last bucket.
                        totaldevise += lj.Marge;
                        lettot[t].Add(new VReport.Graphs.TypeDonnees.Donnee(Refbase(dj, pasj), totaldevise));
                        lettot[t].SetTotal(totaldevise);

                        t = string.Format(LoadResources.LoadPack.StringFormat("Marge de sortie cumulée totale en {0}-{1}", df.Value, df.Key));
                        if (!lettot.ContainsKey(t))
                        {
                            VReport.Graphs.TypeDonnees.Serie e = new VReport.Graphs.TypeDonnees.Serie(t.Split('-')[0], vmsk1, VReport.Graphs.TypeGraphSerie.Line);
                            lettot.Add(t, e);
                            this.statistique1.Stat.Add(LoadResources.LoadPack.StringFormat("Montant en {0}", df.Value), e);
                        }
                        // Same running sum over TMarge, the total-margin figure, kept apart from
                        // the mailing margin above.
                        totaldevisetotal += lj.TMarge;
                        lettot[t].Add(new VReport.Graphs.TypeDonnees.Donnee(Refbase(dj, pasj), totaldevisetotal));
                        lettot[t].SetTotal(totaldevisetotal);
                    }
                }
            }
            finally
            {
                this.statistique1.EndGraph();
            }
            // The grid is refreshed after EndGraph, outside the try block.
            browseStat1.Liste = list;
            this.browseStat1.GeneListeNonThread();
        }

        /// <summary>
        /// Labels a point with the short date of its bucket start; for weekly buckets that is the
        /// Monday.
        /// </summary>
        string Refbase(DateTime DateRef, int Pas)
        {
            return DateRef.ToString("d");
        }

        #endregion

        /// <summary>
        /// Raised after a closure has been saved and the mailing reloaded.
        /// </summary>
        public event System.EventHandler EvCloture;

        /// <summary>
        /// Saves the closure at the date shown, then reloads through SetNoMailing, which disables
        /// the closure controls once a closure date exists, and notifies listeners. The completion
        /// step does not look at Error.
        /// </summary>
        private void vCloture_Click(object sender, System.EventArgs e)
        {
            DateTime datecloture = avDateClo.Date;

            Traitment t = new Traitment();
            t.TraitmentProc += delegate(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
                           {
                               ContexteFrontEnd context = new ContexteFrontEnd(Source);
                               _MetierMailing.Clouture(context, datecloture);
                           };
            t.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
                                {
                                    this.SetNoMailing(_MetierMailing.GetMailingNoMailing().ToString());
                                    if (this.EvCloture != null)
                                        this.EvCloture(this, EventArgs.Empty);
                                };
            t.BeginExecute(this.FindForm());
        }
        #region Propriétées

        /// <summary>
        /// Obtient la date de début.
        /// </summary>
        public DateTime DateDebut
        {
            get
            {
                // Dispatch date with the time part removed.
                return this.avDateExp.Date.Date; ;
            }
        }

        /// <summary>
        /// Obtient la date de fin.
        /// </summary>
        public DateTime DateFin
        {
            get
            {
                // Closure or cut-off date with the time part removed; before any load it is
                // whatever the disabled field holds.
                return this.avDateClo.Date.Date;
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

        #endregion

        /// <summary>
        /// Controls are added fill-first: the last-added panel docks at the top first, the grid
        /// docks below it, and the chart fills the rest. Both date fields start disabled, and only
        /// the closure date has a DataChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.vPanel1 = new ZalvarenControl.VPanel();
            this.vCloture = new ZalvarenControl.VButton();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.vLabel1 = new ZalvarenControl.VLabel();
            this.avDateExp = new AvForm.AvDate();
            this.avDateClo = new AvForm.AvDate();
            this.statistique1 = new GraphStat.Statistique();
            this.browseStat1 = new BrowseStat();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vPanel1
            // 
            this.vPanel1.Controls.Add(this.vCloture);
            this.vPanel1.Controls.Add(this.vLabel2);
            this.vPanel1.Controls.Add(this.vLabel1);
            this.vPanel1.Controls.Add(this.avDateExp);
            this.vPanel1.Controls.Add(this.avDateClo);
            this.vPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.vPanel1.Location = new System.Drawing.Point(3, 3);
            this.vPanel1.Name = "vPanel1";
            this.vPanel1.Size = new System.Drawing.Size(723, 27);
            this.vPanel1.TabIndex = 1;
            // 
            // vCloture
            // 
            this.vCloture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.vCloture.IconSize = 32;
            this.vCloture.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vCloture.ImageFromIconPack = "VOk";
            this.vCloture.Location = new System.Drawing.Point(648, 0);
            this.vCloture.MultiLineLabel = true;
            this.vCloture.Name = "vCloture";
            this.vCloture.Size = new System.Drawing.Size(75, 23);
            this.vCloture.TabIndex = 4;
            this.vCloture.Text = "Clôt&ure";
            this.vCloture.UseVisualStyleBackColor = true;
            this.vCloture.Click += new System.EventHandler(this.vCloture_Click);
            // 
            // vLabel2
            // 
            this.vLabel2.AutoEllipsis = true;
            this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(-3, 0);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(112, 21);
            this.vLabel2.TabIndex = 0;
            this.vLabel2.Text = "Date d'expédition";
            this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // vLabel1
            // 
            this.vLabel1.AutoEllipsis = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(222, 0);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(92, 21);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "&Date de clôture";
            this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // avDateExp
            // 
            this.avDateExp.BackColor = System.Drawing.SystemColors.Control;
            this.avDateExp.DateMin = null;
            this.avDateExp.Enabled = false;
            this.avDateExp.Location = new System.Drawing.Point(115, 0);
            this.avDateExp.Name = "avDateExp";
            this.avDateExp.Size = new System.Drawing.Size(101, 21);
            this.avDateExp.TabIndex = 1;
            // 
            // avDateClo
            // 
            this.avDateClo.BackColor = System.Drawing.SystemColors.Control;
            this.avDateClo.DateMin = null;
            this.avDateClo.Enabled = false;
            this.avDateClo.Location = new System.Drawing.Point(314, 0);
            this.avDateClo.Name = "avDateClo";
            this.avDateClo.Size = new System.Drawing.Size(107, 21);
            this.avDateClo.TabIndex = 3;
            this.avDateClo.DataChanged += new System.EventHandler(this.avDateClo_DataChanged);
            // 
            // statistique1
            // 
            this.statistique1.BackColor = System.Drawing.SystemColors.Control;
            this.statistique1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statistique1.Location = new System.Drawing.Point(3, 179);
            this.statistique1.Name = "statistique1";
            this.statistique1.Size = new System.Drawing.Size(723, 246);
            this.statistique1.TabIndex = 2;
            // 
            // browseStat1
            // 
            this.browseStat1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
            this.browseStat1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browseStat1.BClone = null;
            this.browseStat1.BCreer = null;
            this.browseStat1.BModifier = null;
            this.browseStat1.BSelect = null;
            this.browseStat1.BSupprimer = null;
            this.browseStat1.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browseStat1.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browseStat1.ColorGrille = System.Drawing.Color.LightGray;
            this.browseStat1.ColorPreSelectFond = System.Drawing.Color.FromArgb(233, 242, 250);
            this.browseStat1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browseStat1.ColorSelectFond = System.Drawing.Color.FromArgb(189, 219, 248);
            this.browseStat1.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browseStat1.Dock = System.Windows.Forms.DockStyle.Top;
            this.browseStat1.FenetrePop = false;
            this.browseStat1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browseStat1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browseStat1.Location = new System.Drawing.Point(3, 30);
            this.browseStat1.Metro = false;
            this.browseStat1.Name = "browseStat1";
            this.browseStat1.SelectNiveauTree = 0;
            this.browseStat1.Size = new System.Drawing.Size(723, 149);
            this.browseStat1.TabIndex = 0;
            this.browseStat1.TailleHeader = 20;
            this.browseStat1.Tailleligne = 18;
            this.browseStat1.TailleSupHeader = 20;
            this.browseStat1.Text = "browseStat1";
            this.browseStat1.TreeColumn = null;
            this.browseStat1.TypeFormSaisie = "";
            // 
            // HistoriqueMailing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statistique1);
            this.Controls.Add(this.browseStat1);
            this.Controls.Add(this.vPanel1);
            this.Name = "HistoriqueMailing";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(729, 428);
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
