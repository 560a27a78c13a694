/*
 * Holds the application catalogue read from JSON. AppStore carries the product array and AppInfo
 * describes each entry, with defaults that keep missing fields empty rather than null. When no
 * explicit URL is set, AppInfo.Url builds a path from Type and Id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;

namespace norroZo.Core
{
    public class AppStore
    {
        public AppInfo[] Products { get; set; } = new AppInfo[0];
    }


    public class AppInfo
    {
        public enum AppType
        {
            App,
            Api
        }

        public string Id { get; set; } = "";
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter), typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public AppType Type { get; set; } = AppType.Api;
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string[] Api { get; set; } = new string[0];
        public bool SupportLauncherMode { get; set; } = true;


        [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
        public Version Version { get; set; }

        private string _Url = null;
        public string Url
        {
            // With no explicit URL, an App with Id "Stock" maps to "/stock/" because the Id is
            // lower-cased. An Api keeps its case and maps to "/api/Stock/".
            get => _Url ?? ((this.Type == AppType.App) ? "/" + this.Id.ToLower() + "/" : "/api/" + this.Id + "/");
            set => _Url = value;
        }

        public string Need { get; set; } = null;


        public int RestrictByLicence { get; set; } = 0;
        public string RestrictByLicenceOption { get; set; } = null;

        public bool OnlyOnRoot { get; set; }

        public override string ToString()
        {
            return Id;
        }
    }
}
