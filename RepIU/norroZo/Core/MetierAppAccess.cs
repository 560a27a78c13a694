/*
 * Wraps one app_access row, which is an external application's access: its app ids, owning
 * profile, replicator, PIN pairing state, hashed secret and shared key. Pairing takes two steps.
 * NewAssociation stores a unique six-digit PIN with a validity window and LoadFromPinCode finds
 * that row again. ValidateAssociation then issues the GUID, a shared key and a clear secret,
 * stores only the secret's hash and clears the PIN. Later calls authenticate through
 * LoadFromGuidAndSecret or CheckSecret. Static members parse the embedded catalogue once per
 * process and filter it by product version, and the per-instance app and API caches are reset
 * whenever apps_id changes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using IOLicence.V2;

using RepCommon;
using RepCommon.Constantes;

using RenviNex;

using RepMetier;
using RepMetier.Reporting;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using TemplateObjet.API;
using static TemplateObjet.API.FormatString;
using TemplateObjet;
using System.ComponentModel;

namespace norroZo.Core
{
    /// <summary>
    /// Accès applicatif
    /// </summary>
    public class MetierAppAccess : CMetier
    {

        public const string PublicDN = "store-portal.example";

        /// <summary>
        /// Table mapping for app_access. Rows created through it start with quarantaine 0,
        /// suspended 0 and multirep false, which lets the getters below cast those columns
        /// directly.
        /// </summary>
        class Ref_MetierAppAccess : TRefTable
        {
            public Ref_MetierAppAccess() : base("app_access")
            {
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    e.Parent["quarantaine"] = 0;
                    e.Parent["suspended"] = 0;
                    e.Parent["multirep"] = false;
                };
            }
        }

        /// <summary>
        /// Row accessor assigned in NewClass; every getter and setter below reads or writes columns
        /// through it.
        /// </summary>
        private TClassTable _App = null;
        /// <summary>
        /// Lazy per-instance caches derived from apps_id. ClearCaches resets both so that the next
        /// read of AppsInfo or GrantedApi reflects the new list.
        /// </summary>
        private AppInfo[] _AccessAppsInfo = null;

        private HashSet<string> _GrantedApi = null;

        /// <summary>
        /// Process-wide caches shared by all instances: the parsed catalogue and an Id-to-AppInfo
        /// index built from it.
        /// </summary>
        private static AppStore _AppStoreCache = null;
        private static ConcurrentDictionary<string, AppInfo> _AppInfos = null;


        /// <summary>
        /// Application actives pour le profil ou l'accès applicatif
        /// </summary>
        public AppInfo[] AppsInfo
        {
            // Built on first read from the stored app ids. Ids absent from the catalogue are
            // dropped, so this array can be shorter than GetAppAccessAppsId.
            get => _AccessAppsInfo ?? (_AccessAppsInfo = GetAppsInfo(GetAppAccessAppsId()).ToArray());
        }

        /// <summary>
        /// Api accordés à cet application
        /// </summary>
        public HashSet<string> GrantedApi
        {
            get
            {
                // Always contains "Core", plus the union of every Api entry of the access's apps;
                // the set collapses duplicates.
                if (_GrantedApi == null)
                {
                    _GrantedApi = new HashSet<string>();
                    _GrantedApi.Add("Core");

                    foreach (AppInfo app in this.AppsInfo)
                    {
                        if (app.Api != null && app.Api.Length > 0)
                        {
                            foreach (string api in app.Api)
                            {
                                _GrantedApi.Add(api);
                            }
                        }
                    }
                }

                return _GrantedApi;
            }
        }

        private void ClearCaches()
        {
            _AccessAppsInfo = null;
            _GrantedApi = null;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public MetierAppAccess()
        {
            TransactionClient = false;
            RepPriorities = RepPriorities.Aucune;
        }

        /// <summary>
        /// Retourn la description des app jsonstore
        /// des applications store
        /// </summary>
        public static AppStore GetAppStoreDescription()
        {
            // The embedded catalogue is parsed on the first call and kept for the process.
            // Snake_case naming means a JSON key such as support_launcher_mode fills
            // SupportLauncherMode.
            if (_AppStoreCache == null)
            {
                using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("norroZo.appstore.json")))
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings()
                    {
                        ContractResolver = new DefaultContractResolver
                        {
                            NamingStrategy = new SnakeCaseNamingStrategy()
                        },
                        Formatting = Formatting.Indented,
                        NullValueHandling = NullValueHandling.Ignore
                    };

                    _AppStoreCache = JsonConvert.DeserializeObject<AppStore>(sr.ReadToEnd(), settings);
                }
            }

            return _AppStoreCache;
        }


        /// <summary>
        /// Recherche les info AppInfo depuis les identifiants
        /// </summary>
        /// <param name="appId"></param>
        public static List<AppInfo> GetAppsInfo(IEnumerable<string> appId)
        {
            // The index is built in a local variable and published only once complete, so a
            // concurrent caller either sees null and builds its own copy or sees a full
            // dictionary. TryAdd keeps the first product when two share an Id.
            var dictAppInfos = _AppInfos;

            if (dictAppInfos == null)
            {
                dictAppInfos = new ConcurrentDictionary<string, AppInfo>();
                foreach (var appInfo in GetAppStoreDescription().Products)
                {
                    dictAppInfos.TryAdd(appInfo.Id, appInfo);
                }

                _AppInfos = dictAppInfos;
            }

            // The result follows the order of appId. Unknown ids are skipped, and a null argument
            // gives an empty list.
            List<AppInfo> infoApps = new List<AppInfo>();
            if (appId != null)
            {
                AppInfo app;
                foreach (string id in appId)
                {
                    if (dictAppInfos.TryGetValue(id, out app))
                    {
                        infoApps.Add(app);
                    }
                }
            }

            return infoApps;
        }

        /// <summary>
        /// Retourne les applications disponibles selon le type et le contexte de version (en fonction de version mini requise)
        /// </summary>
        /// <param name="filterType"></param>
        public static IEnumerable<AppInfo> GetApplications(AppInfo.AppType? filterType = null)
        {
            var appStore = GetAppStoreDescription();
            var piuVersion = LoadResources.LoadPack.ProductVersion;
            // Splits a requirement into an operator prefix (any characters other than digits and
            // dots) and a version made of digits and dots.
            var reExtractVer = new Regex(@"^([^0-9\.]*)([0-9\.]+)$", RegexOptions.Compiled);
            var avlApps = new List<AppInfo>();

            foreach (var app in appStore.Products)
            {
                if (filterType != null && app.Type != filterType)
                    continue;

                // An app with no Need has no version constraint.
                if (app.Need == null)
                {
                    avlApps.Add(app);
                }
                else
                {
                    // compatible requirement
                    bool ok = true;
                    // Need holds space-separated conditions that must all hold. Example: with
                    // product version 5.3 and Need ">=5.2 <6", 5.3 >= 5.2 passes, "6" becomes
                    // "6.0", and 5.3 < 6.0 passes, so the app is listed.
                    foreach (string strRequirements in app.Need.Split(' '))
                    {
                        Match matchCond = reExtractVer.Match(strRequirements.Trim());
                        // A token that does not match the pattern, or whose version fails to
                        // parse, is ignored rather than rejecting the app.
                        if (matchCond != null && matchCond.Success)
                        {
                            string strver = matchCond.Groups[2].Value;
                            // Version.TryParse needs at least major.minor, so a bare major such as
                            // "6" is completed to "6.0".
                            if (!strver.Contains("."))
                                strver += ".0";

                            Version minVersion;
                            if (Version.TryParse(strver, out minVersion))
                            {
                                switch (matchCond.Groups[1].Value)
                                {
                                    case "<=":
                                        if (!(piuVersion <= minVersion))
                                            ok = false;
                                        break;
                                    case ">=":
                                        if (!(piuVersion >= minVersion))
                                            ok = false;
                                        break;
                                    case "<":
                                        if (!(piuVersion < minVersion))
                                            ok = false;
                                        break;
                                    case ">":
                                        if (!(piuVersion > minVersion))
                                            ok = false;
                                        break;
                                    // An empty or unrecognised prefix means an exact version
                                    // match.
                                    default:
                                        if (piuVersion != minVersion)
                                            ok = false;
                                        break;
                                }
                            }
                        }

                        // Stops at the first failing condition.
                        if (!ok)
                            break;
                    }

                    if (ok)
                    {
                        avlApps.Add(app);
                    }
                }
            }

            return avlApps;
        }


        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _App = new TClassTable(Parent, new Ref_MetierAppAccess(), ContexteCMetier);
            return new TClassTable[] { _App };
        }

        public bool MultiRep
        {
            get
            {
                // Direct cast: the column must hold a bool, as Ref_MetierAppAccess sets for new
                // rows.
                return (bool)_App["multirep"];
            }
            set
            {
                _App["multirep"] = value;
            }
        }

        public long GetAppAccessNo()
        {
            var val = _App["no_app_access"];
            // A result of 0 means no row was loaded; the LoadFrom methods rely on this to return
            // null.
            if (val == null)
                return 0;
            return (long)val;
        }

        public string GetAppAccessTitle()
        {
            var val = _App["title"];
            return (string)val;
        }


        /// <summary>
        /// Retourne le GUID de cet accès applicatif
        /// </summary>
        public string GetAppAccessGuid()
        {
            // The GUID is generated on first request and only set in the row. It is persisted when
            // the object is saved, as ValidateAssociation does.
            if (_App["guid"] == null)
            {
                var gd = Guid.NewGuid().ToString().Substring(1);
                gd = gd.Substring(0, gd.Length - 1);
                _App["guid"] = gd;
            }

            return ((string)_App["guid"]);
        }

        public int GetAppAccessPinCode()
        {
            // A null PIN reads as 0, which GetAppAccessStatus treats as no pairing in progress.
            if (_App["pin_code"] == null)
            {
                return 0;
            }

            return (int)_App["pin_code"];
        }

        public DateTime GetAppAccessPinValidity()
        {
            return (DateTime)_App["pin_validity"];
        }

        /// <summary>
        /// Convert.ToString turns a null column into an empty string.
        /// </summary>
        public string GetAppAccessNoRepReplicateur()
        {
            return Convert.ToString(_App["no_rep_replicateur"]);
        }

        /// <summary>
        /// Affiche le launcher comme page d'accueil et autorise l'atteinte de l'URL de base
        /// </summary>
        public bool GetAppAccessLauncherMode()
        {
            // Convert.ToBoolean reads the 0/1 written by SetAppAccessLauncherMode, and a null
            // column gives false.
            return Convert.ToBoolean(_App["launcher_mode"]);
        }

        public Dictionary<string, IAppConfig> GetAppAccessOptions()
        {
            var options = (string)_App["options"];

            if (options != null && options != "")
            {

                // Options are stored as JSON with type names by SetAppAccessOptions, so each
                // IAppConfig value comes back as its concrete type. Each entry's Nom is then
                // overwritten with the access title.
                var opts_res = JsonConvert.DeserializeObject(options,
                    typeof(Dictionary<string, IAppConfig>),
                    new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.All
                    }) as Dictionary<string, IAppConfig>;

                foreach (var conf in opts_res.Values)
                {
                    conf.Nom = this.GetAppAccessTitle();
                }

                return opts_res;
            }

            // A null or empty column gives an empty dictionary, never null.
            return new Dictionary<string, IAppConfig>();
        }

        public bool GetAppAccessSuspended()
        {
            return (int)_App["suspended"] > 0;
        }

        public bool GetAppAccessQuarantaine()
        {
            return (int)_App["quarantaine"] > 0;
        }

        /// <summary>
        /// Retourne le statut sur l'accès applicatif
        /// </summary>
        /// <returns></returns>
        public MetierAppStatus GetAppAccessStatus()
        {
            // Checks run in priority order. A quarantined or suspended access is Suspendue even
            // during pairing. Otherwise a pending PIN means pairing, a missing secret means
            // expired, and anything else is active.
            if (GetAppAccessQuarantaine() || GetAppAccessSuspended())
            {
                return MetierAppStatus.Suspendue;
            }
            else if (GetAppAccessPinCode() != 0)
            {
                return MetierAppStatus.EnCoursAssociation;
            }
            else if (_App["app_secret"] == null)
            {
                return MetierAppStatus.Expire;
            }
            else
            {
                return MetierAppStatus.Active;
            }
        }

        public string[] GetAppAccessAppsId()
        {
            // Stored as a comma-separated list. Empty entries are dropped, and a null column gives
            // an empty array.
            return ((string)_App["apps_id"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public long GetAppAccessNoProfil()
        {
            if (_App["no_profil"] != null)
            {
                return (long)_App["no_profil"];
            }
            return 0;
        }

        public byte[] GetAppAccessSharedKey()
        {
            if (_App["shared_key"] == null)
            {
                return null;
            }
            // The key is stored as base64 and decoded on each call.
            return Convert.FromBase64String((string)_App["shared_key"]);
        }

        public IOLicence.V2.Rights GetAppAccessRights()
        {
            return Rights.FromJSON((string)_App["rights"]);
        }

        /// <summary>
        /// Contruit une nouvelle association et stocke le code PIN en base
        /// </summary>
        /// <param name="ctx">Le context d'association (bien para, le profil spécifié ne correspond pas</param>
        /// <param name="associationValidityTime"></param>
        public string NewAssociation(ContexteMetier ctx, TimeSpan? associationValidityTime = null)
        {
            // The PIN is valid for 48 hours from now by default.
            if (associationValidityTime == null)
                associationValidityTime = new TimeSpan(48, 0, 0);

            // Starting a pairing lifts quarantine and suspension and wipes the previous key and
            // secret. The status therefore becomes EnCoursAssociation, and old credentials stop
            // matching LoadFromGuidAndSecret.
            _App["quarantaine"] = 0;
            _App["suspended"] = 0;
            _App["shared_key"] = null;
            _App["app_secret"] = null;
            _App["no_rep_replicateur"] = Convert.ToInt64(ctx.NoReplicateur);
            _App["pin_validity"] = DateTime.Now.Add(associationValidityTime.Value);

            // Draws a random code from 0 to 999999 and redraws until no app_access row holds the
            // same PIN, so LoadFromPinCode finds at most one row per code.
            var gen = new RNGCryptoServiceProvider();
            byte[] val = new byte[4];
            int code;
            do
            {
                gen.GetBytes(val);
                code = Math.Abs(BitConverter.ToInt32(val, 0)) % 1000000;
            } while (ctx.SqlQueryScalar<int>(string.Format("SELECT COUNT(no_app_access) FROM app_access WHERE pin_code = {0}", code), 0) > 0);

            _App["pin_code"] = code;

            // The row is saved before returning. The code is zero-padded to six digits, so 4217
            // becomes "004217".
            Sauvegarde(ctx);
            return code.ToString("D6");
        }

        /// <summary>
        /// Tente de valider l'association
        /// </summary>
        public (string guid, string callback_cert_sha, string secret) ValidateAssociation(ContexteMetier ctx)
        {

            // A fresh AES key and 32 random bytes form the new credentials. The clear secret is
            // returned to the caller once, while the row keeps only its SHA-256 hash from
            // MakeSecret.
            var gen = new RNGCryptoServiceProvider();

            var gd = GetAppAccessGuid();

            AesManaged sharedKey = new AesManaged();

            sharedKey.GenerateKey();

            byte[] secret = new byte[32]; // sha-256 bytesize
            gen.GetBytes(secret);
            var secretVal = Convert.ToBase64String(secret);

            _App["shared_key"] = Convert.ToBase64String(sharedKey.Key);
            _App["app_secret"] = MakeSecret(secretVal);
            // Clearing the PIN ends the pairing; with app_secret now set, GetAppAccessStatus
            // reports Active.
            _App["pin_validity"] = null;
            _App["pin_code"] = null;

            Sauvegarde(ctx);
            // The second element of the tuple carries the base64 shared key.
            return (gd, Convert.ToBase64String(sharedKey.Key), secretVal);
        }

        /// <summary>
        /// Retourne le chemin complet vers l'application à utiliser
        /// </summary>
        public string GetAppUrl(ContexteReplicateur ctx)
        {
            StringBuilder appUrl = new StringBuilder();

            string hostAndPort = ctx.Daemon.Env.Domain + ":" + ctx.Daemon.Env.SecuredPort;

            if (this.GetAppAccessLauncherMode() || this.AppsInfo.Length == 0 || this.AppsInfo.Length > 1)
            {
                appUrl.Append("https://");
                appUrl.Append(hostAndPort);
                appUrl.Append("/home/");
            }
            else
            {
                var app = this.AppsInfo[0];
                // A relative app URL is prefixed with scheme, domain and port; an absolute URL is
                // used as is.
                if (app.Url.StartsWith("/"))
                {
                    appUrl.Append("https://");
                    appUrl.Append(hostAndPort);
                }

                appUrl.Append(app.Url);
            }

            return appUrl.ToString();
        }

        public void SetAppAccessNoProfil(long no_profil)
        {
            _App["no_profil"] = no_profil;
        }

        public void SetAppAccessNoRepReplicateur(long no_rep_replicateur)
        {
            _App["no_rep_replicateur"] = no_rep_replicateur;
        }

        public void SetAppAccessLauncherMode(bool launcherMode)
        {
            // Launcher mode is forced on whenever more than one app id is stored, so call this
            // after setting the app ids.
            _App["launcher_mode"] = (launcherMode || GetAppAccessAppsId().Length > 1) ? 1 : 0;
        }



        public void SetAppAccessAppsId(string[] appsId)
        {
            // Ids are deduplicated through a set and then joined with commas. The cache reset
            // makes AppsInfo and GrantedApi follow the new list.
            var set = new HashSet<string>();
            foreach (string id in appsId)
                set.Add(id);

            _App["apps_id"] = string.Join(",", set);
            ClearCaches();
        }

        public void AddAppAccessAppId(string appId)
        {
            var set = new HashSet<string>();
            foreach (string id in GetAppAccessAppsId())
                set.Add(id);

            // Adding an id that is already present leaves the list unchanged.
            set.Add(appId);

            _App["apps_id"] = string.Join(",", set);
            ClearCaches();
        }

        public void RemoveAppAccessAppId(string appId)
        {
            var set = new HashSet<string>();
            foreach (string id in GetAppAccessAppsId())
            {
                // Removes every occurrence of the id; removing an absent id just rewrites the same
                // list.
                if (id != appId)
                    set.Add(id);
            }
            _App["apps_id"] = string.Join(",", set);
            ClearCaches();
        }

        public void SetAppAccessTitle(string nom)
        {
            _App["title"] = nom;
        }

        public void SetAppAccessOptions(Dictionary<string, IAppConfig> options)
        {
            // Null or empty options are stored as an empty string, which GetAppAccessOptions reads
            // back as an empty dictionary.
            if (options == null || options.Count == 0)
            {
                _App["options"] = "";
            }
            else
            {
                _App["options"] = JsonConvert.SerializeObject(options, Formatting.Indented, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.All
                });
            }
        }

        /// <summary>
        /// Premet d'ajuster les droits applicatifs spécifiques au niveau de l'accès applicatif
        /// </summary>
        /// <param name="rights"></param>
        public void SetAppAccessRights(IOLicence.V2.Rights rights)
        {
            // Null rights are stored as an empty string.
            _App["rights"] = rights != null ? rights.ToJSON() : "";
        }

        public void SetAppAccessSuspended(bool valeur)
        {
            _App["suspended"] = valeur ? 1 : 0;
        }

        public void SetAppAccessQuarantaine(bool valeur)
        {
            _App["quarantaine"] = valeur ? 1 : 0;
        }

        public bool CanReactivate(ContexteMetier ctx)
        {
            return true;
        }


        public static MetierAppAccess LoadFromGuid(ContexteMetier ctx, string guid)
        {
            var ape = new MetierAppAccess();
            // Each loader returns null when no row matched, detected by GetAppAccessNo returning
            // 0.
            ape.Load(ctx, new ChampWhere("app_access", "app_access.guid = '" + FormatString.SqlEscape(guid) + "'"));
            if (ape.GetAppAccessNo() == 0)
                return null;

            return ape;
        }

        public static MetierAppAccess LoadFromNo(ContexteMetier ctx, long noAppAccess)
        {
            var ape = new MetierAppAccess();
            ape.Load(ctx, new ChampWhere("app_access", "app_access.no_app_access = " + noAppAccess));
            if (ape.GetAppAccessNo() == 0)
                return null;

            return ape;
        }

        /// <summary>
        /// Cette méthode recherche une combinaison saisi par le système externe permettant de connecter les applications.
        /// Le processus va rechercher la combinaison et retourner les informations.
        /// </summary>
        /// <param name="no_rep_replicateur">Identifiant du replicateur</param>
        /// <param name="pincode">Code PIN généré avec NewAssociation</param>
        /// <returns></returns>
        public static MetierAppAccess LoadFromPinCode(ContexteMetier ctx, string no_rep_replicateur, int pincode)
        {
            var ape = new MetierAppAccess();
            // Finds only a non-quarantined row of the given replicator whose PIN matches and whose
            // pin_validity has not passed; an expired PIN loads nothing.
            ape.Load(ctx, new ChampWhere("app_access",
                                $"app_access.quarantaine = 0 AND " +
                                $"app_access.no_rep_replicateur = '{FormatString.SqlEscape(no_rep_replicateur)}' AND " +
                                $"app_access.pin_code = '{pincode}' AND " +
                                $"app_access.pin_validity >= NOW()"));

            if (ape.GetAppAccessNo() == 0)
                return null;

            return ape;
        }

        private string MakeSecret(string clearSecret)
        {
            // Returns the base64 of the SHA-256 of the UTF-8 secret. CheckSecret and
            // LoadFromGuidAndSecret must hash the same way for a secret to match.
            return Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(clearSecret)));
        }

        public bool CheckSecret(string clearSecret)
        {
            return ((string)_App["app_secret"]) == MakeSecret(clearSecret);
        }


        /// <summary>
        /// Cette méthode retourne le jeton généré pour les API dédiés pour les applications installées
        /// seul les applications référencées au niveau de app_access sont supportées.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public static MetierAppAccess LoadFromGuidAndSecret(ContexteMetier ctx, string guid, string secret)
        {
            var ape = new MetierAppAccess();
            // Hashes the secret exactly as MakeSecret does and compares the result in the query,
            // so only the hash reaches the database. Quarantined accesses are excluded.
            ape.Load(ctx, new ChampWhere("app_access",
                "app_access.quarantaine = 0 AND " +
                    "app_access.guid = '" + FormatString.SqlEscape(guid) + "' AND " +
                    "app_access.app_secret = '" +
                        Convert.ToBase64String(
                            SHA256.Create().ComputeHash(
                                Encoding.UTF8.GetBytes(secret))) + "'"
                ));

            if (ape.GetAppAccessNo() == 0)
                return null;

            return ape;
        }

        [ErreurAttribut("1 : Titre non défini\r\n                          2 : GUID non défini\r\n                          3 : NoProfil non défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Returns the error codes listed in ErreurAttribut; an empty list means the row
            // passes.
            var erreurs = new List<int>();

            // A missing or zero profile number is error 3.
            if (_App["no_profil"] == null || (long)_App["no_profil"] == 0)
                erreurs.Add(3);

            if (GetAppAccessTitle() == "" || GetAppAccessTitle() == null)
                erreurs.Add(1);

            if (GetAppAccessGuid() == "" || GetAppAccessGuid() == null)
                erreurs.Add(2);

            return erreurs;
        }

        [Description("Donnée de réassociation")]
        public class AppBindResponse
        {
            [Description("URL du service")]
            public string URL;
            [Description("Empreinte du certificat")]
            public string CFP;
            [Description("Code PIN à entrer pour valider l'association")]
            public string PinCode;
        }

        [Description("Donnée de connexion")]
        public class AppIdResponse
        {
            [Description("URL du service")]
            public string URL;
            [Description("Identifiant de l'accès")]
            public string Guid;
            [Description("Secret (eq. mot de passe) de l'accès")]
            public string Secret;
            [Description("Clé partagée")]
            public string SharedKey;

            /// <summary>
            /// Combines the two credentials as "guid/secret".
            /// </summary>
            public string GetApiKey()
            {
                return this.Guid + "/" + this.Secret;
            }

            /// <summary>
            /// La sérialisation des données de l'accès applicatif dans un format portable
            /// </summary>
            public string ToJson()
            {
                // ToJson and FromJson round-trip the public fields, giving the portable
                // binding-file form of these credentials.
                return JsonConvert.SerializeObject(this, Formatting.Indented);
            }

            /// <summary>
            /// Recharge les données de l'accès à partir d'un fichier de bindage d'application
            /// </summary>
            public static AppIdResponse FromJson(string jsonString)
            {
                return JsonConvert.DeserializeObject<AppIdResponse>(jsonString);
            }
        }
    }
}
