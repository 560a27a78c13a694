/*
 * Builds the mailing-campaign form by describing its blocks in a BlockParametre and handing that
 * description to the FormBlock base. The top-level steps are the campaign header, the discount
 * vouchers and the message bodies. The client list is nested under the header. Two event handlers
 * supply the business object: a new MetierMailing on direct creation, or one loaded by reference,
 * after which the message block becomes the default.
 */
using System;
using TemplateRecord.Block;
using Metier = ralrifen_GestionStock.Metier.Client.MetierMailing;

namespace Mailing
{
    public partial class Publipostage : FormBlock<Metier>
    {
        public Publipostage()
        {
            InitializeComponent();
            // Every visible title and description is passed through LoadPack.Translate, so these
            // French strings act as translation keys.
            BlockParametre BlockParametre = new BlockParametre();
            BlockParametre.TitreEnCreation = LoadResources.LoadPack.Translate("Création d'une campagne de publipostage/Mailing");
            BlockParametre.TitreEnModification = LoadResources.LoadPack.Translate("Visualisation d'une campagne de publipostage/Mailing");
            BlockParametre.TitreAction = LoadResources.LoadPack.Translate("Création d'une campagne de publipostage/Mailing");

            BlockParametre.ParametreIBlock ParamIBlockHeader = new BlockParametre.ParametreIBlock(new BlockEntMailing(),
                LoadResources.LoadPack.Translate("Création du publipostage/Mailing"),
                LoadResources.LoadPack.Translate("Sélectionner les clients du publipostage à l'aide des filtres analytiques"),
                "", 0, true, true, false, true);


            BlockParametre.ParametreIBlock ParamList = new BlockParametre.ParametreIBlock(new BlockListeClient(),
                LoadResources.LoadPack.Translate("Liste des clients du mailing"),
                LoadResources.LoadPack.Translate("Liste des clients actuellement sélectionnés par les filtres définis dans le publipostage"),
                "MetroGroupeClient", 32, true, true, false, false);
            // The client list goes into the header's OptionBlock rather than into ListBlock, so it
            // hangs under the header instead of being a separate top-level step.
            ParamIBlockHeader.OptionBlock.Add(ParamList);

            // ListBlock keeps insertion order: header, then vouchers, then message bodies.
            BlockParametre.ListBlock.Add(ParamIBlockHeader);

            BlockParametre.ParametreIBlock BlockBons = new BlockParametre.ParametreIBlock(new BlockBons(),
                LoadResources.LoadPack.Translate("Création des bons de remise liés au publipostage"),
                LoadResources.LoadPack.Translate("Les bons de remise seront liés à ce publipostage, ce qui permettra de les exporter en même temps que les clients et/ou d'analyser leurs retours"),
                "", 0, true, true, false, true);
            BlockParametre.ListBlock.Add(BlockBons);

            BlockParametre.ParametreIBlock BlockMailing = new BlockParametre.ParametreIBlock(new BlockMailing(),
                LoadResources.LoadPack.Translate("Rédaction du ou des publipostages"),
                LoadResources.LoadPack.Translate("Saisissez le ou les corps de message à envoyer aux clients du publipostage"),
                "", 0, true, true, false, true);
            BlockMailing.BlockListe = null;
            BlockParametre.ListBlock.Add(BlockMailing);

            // This is called only after all three top-level blocks have been added, so the
            // complete list is in place when it is handed over.
            SetBlockParametre(BlockParametre);

            EvCreationMetierDirect += (object sender, EventArgMetier e) =>
            {
                e.Metier = new Metier();
            };

            EvLoadMetier += (object sender, EventArtMetierLoad e) =>
               {
                   // Convert.ToInt64 throws FormatException on a non-numeric reference, and turns
                   // a null reference into 0.
                   e.Metier = ralrifen_GestionStock.Metier.Client.MetierMailing.LoadMailing(e.ContexteMetier, Convert.ToInt64(e.No_Reference));                  
                   // The lambda captures the local BlockMailing descriptor, so after an existing
                   // campaign loads, its message block is the one set as default.
                   SetDefaultBlock(new BlockParametre.ParametreIBlock[] { BlockMailing });
               };
        }
    }
}
