/*
 * Registers the Mailing plugin with three menu entries under the translated Clients menu. Each
 * entry opens a form type and is gated by one or more rights.
 */
using System;

using PlugIns;
using AvForm;
using IOLicence;

using LoadResources;

namespace Mailing
{
    public class PlugInfos : Plugin
    {
		protected override string GetName()
		{
			return "Mailing";
		}

		protected override PluginEntry[] GetEntries()
		{
            // The pipe joins the parent menu label to each entry's own label.
            String langue = LoadPack.Translate("&Clients") + "|";
			return new PluginEntry[]
			{
				new VFormPluginEntry("", langue + LoadPack.Translate("&Publipostage / Mailing"), "", typeof(Mailing.ListePublipostage),CSTRights.SURVOL_PUBLIPOSTAGE,CSTRights.MODIFICATION_PUBLIPOSTAGE),
                new VFormPluginEntry("", langue + LoadPack.Translate("&Gestion des SMS"), "", typeof(Mailing.InformationSMS),CSTRights.ENVOIE_SMS),
                new VFormPluginEntry("", langue + LoadPack.Translate("&Changer l'expéditeur des SMS"), "", typeof(Mailing.ChangeExpediteur),CSTRights.ENVOIE_SMS)
			};
		}
    }
}
