/*
 * Holds the settings of a scheduled database backup: an FTP URL, a file name pattern and backup
 * options. FileName expands the pattern with the current local time on every read and appends
 * ".polaris.sav".
 */
using System;
using System.Xml;
using RepClient.Constantes;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace RenviNex.Utilitaire.TacheCron
{
    public class CronArgsSaveBDD: TemplateObjet.SerializableXml<CronArgsSaveBDD>
    {
        [System.Xml.Serialization.XmlIgnore]
        public string FileName
        {
            get
            {
                System.DateTime vDate = System.DateTime.Now;
                // Tokens are {y} year, {y2} its last two digits, {m} {d} {h} {i} {s} two-digit
                // month, day, hour, minute and second, {j} the English weekday name and {ja} the
                // three-digit day of year. The default "-{j}" pattern on a Monday ends in
                // "-Monday.polaris.sav".
                return this.Name.Replace("{y}", vDate.Year.ToString()).Replace("{y2}", vDate.Year.ToString().Substring(2)).Replace("{m}", string.Format("{0:00}", vDate.Month)).Replace("{d}", string.Format("{0:00}", vDate.Day)).Replace("{j}", string.Format("{0}", vDate.DayOfWeek.ToString())).Replace("{ja}", string.Format("{0:000}", vDate.DayOfYear)).Replace("{h}", string.Format("{0:00}", vDate.Hour)).Replace("{i}", string.Format("{0:00}", vDate.Minute)).Replace("{s}", string.Format("{0:00}", vDate.Second)) + ".polaris.sav";
            }
        }
        public VNWURL FTP_URL = new VNWURL();
        public string Name = LoadResources.LoadPack.ProductName + "-{j}";
        public SauvegardeConfig SaveCfg = SauvegardeConfig.JetCrid | SauvegardeConfig.Sauve | SauvegardeConfig.Sauve_Bitmap | SauvegardeConfig.Sauve_Typage | SauvegardeConfig.Sauve_Mobile | SauvegardeConfig.Sauve_NetPublic;
    }
}
