/*
 * Sends a message's short body as an SMS campaign through a CampaignsClient. Phone numbers are put
 * into international form by removing spaces, dots and hyphens and adding a country code chosen
 * from a culture name; Process always uses fr-FR. The distinct numbers go into one campaign, sent
 * synchronously over an HttpClient whose API key header comes from the licence. A failure of that
 * call bounces every number together.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using IOLicence;
using LoadResources;
using RenviNex;
using RenviNex.Utilitaire.IMessage;
using TemplateObjet;
using TemplateObjet.API;
using Zalvaren.PolarisMailing;

namespace norroZo.IMail {
    public class UMessageSMS : UMessageProcessor {
        public override string ID => "sms";

        public override UMessageHandler.Supports Supporting => UMessageHandler.Supports.Phone;

        public override string SchemeName => LoadResources.LoadPack.Translate("SMS");

        public override bool Match(string recipient) {
            return recipient.StartsWith("sms://");
        }

        public string CleanRecipient(string recipient) {
            if (recipient.ToLower().StartsWith("sms://")) {
                recipient = recipient.Substring(6);
            }
            return recipient.Trim();
        }

        /// <summary>
        /// Returns null for null input, or for fewer than four characters before or after stripping
        /// spaces, dots and hyphens. A number already starting with + is returned as is; otherwise
        /// the first digit is replaced by the country code, so "06 12 34 56 78" with fr-FR gives
        /// "+33612345678". Any other culture gives null.
        /// </summary>
        public static string IntPhoneNumber(string phoneNumber, string isoPays) {
            if (phoneNumber == null || phoneNumber.Length < 4) return null;
            phoneNumber = phoneNumber.Replace(" ", "").Replace(".", "").Replace("-", "");
            if (phoneNumber.Length < 4) return null;
            if (phoneNumber.StartsWith("+")) return phoneNumber;
            switch (isoPays) {
            case "fr-FR": return "+33" + phoneNumber.Substring(1);
            case "fr-BE": return "+32" + phoneNumber.Substring(1);
            case "fr-CH": return "+41" + phoneNumber.Substring(1);
            default:
                return null;
            }
        }

        /// <summary>
        /// Accepts only mobile prefixes: after +33 the next digit must be 6 or 7, after +32 it must
        /// be 4, and after +41 it must be 7. With isoPays null, only numbers already starting with
        /// + can pass.
        /// </summary>
        public static bool IsCompatible(string phoneNumber, string isoPays = null) {
            phoneNumber = IntPhoneNumber(phoneNumber, isoPays);
            if (phoneNumber == null) return false;
            string code = phoneNumber.Substring(0, 3); // Renvoi +33 ou +32 ou +41
            phoneNumber = phoneNumber.Substring(3); //On retireles code pays
            switch (code) {
            case "+33":
                return phoneNumber.StartsWith("6") || phoneNumber.StartsWith("7");
            case "+32":
                return phoneNumber.StartsWith("4");
            case "+41":
                return phoneNumber.StartsWith("7");
            default:
                return false;
            }
        }


        /// <summary>
        /// The X-Api-Key header is the customer code, a slash, then Sha1Hash.HexaHash of the ASCII
        /// bytes of a fixed prefix followed by the licence passphrase. The caller disposes the
        /// client.
        /// </summary>
        public static HttpClient CreateSmsApiHttpClient(IOLicence.IOLicence licence) {
            return new HttpClient() {
                DefaultRequestHeaders = { { "X-Api-Key", licence.CustomerCode + "/" + IOLicence.Sha1Hash.HexaHash(Encoding.ASCII.GetBytes("YOUR_API_KEY_SALT" + licence.Passphrase)) } }
            };
        }

        public override void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList) {
            // The HashSet drops duplicates, so a number listed twice gets one SMS.
            HashSet<string> recs = new HashSet<string>();
            foreach (string recipient in recipients) {
                try {
                    string target = CleanRecipient(recipient);
                    if (target != "") {
                        target = IntPhoneNumber(recipient.Replace("sms://", ""), "fr-FR");
                        if (target == null) {
                            throw new Exception(LoadPack.StringFormat("Le numéro {0} n'est pas pris en charge par le système", recipient.Replace("sms://", "")));
                        }
                        recs.Add(target);
                    }
                }
                catch (Exception E) {
                    bouncingList.Add(new UMessage.Bouncing(E, recipient, false));
                }
            }
            if (recs.Count > 0) {
                // A body that is empty after trimming sends nothing and bounces nobody.
                string smsBody = msg.SmallBody.Trim();
                if (smsBody.Length > 0) {
                    string smsType = "zalvaren";
                    if (smsType.Trim().ToLower() == "zalvaren") {
                        using (ctx.Logs.DoAndLog("Envoi SMS de {0} vers {1}", msg.SenderName, FormatString.Liste(", ", recs))) {
                            try {
                                StringBuilder numbers = new StringBuilder();
                                // Recipients are sent as text: a "number" header line, then one
                                // number per line.
                                numbers.AppendLine("number");
                                foreach (string number in recs)
                                    numbers.AppendLine(number);
                                if (numbers.Length > 0) {
                                    string accountCode = ctx.Daemon.Licence.CustomerCode;
                                    using (HttpClient http = CreateSmsApiHttpClient(ctx.IOLicence)) {
                                        CampaignsClient client = new CampaignsClient(http);
                                        // The async post runs on the thread pool while the caller
                                        // blocks until it completes, so its exceptions surface in
                                        // the catch below.
                                        Task.Run(async () => {
                                            await client.PostCampaignAsync(new CampaignModification() {
                                                AccountCode = accountCode,
                                                CampaignType = JobTypes.PremiumSMS,
                                                IsAdvertising = false,
                                                Name = string.Format("IMsg de {0} : {1}", msg.SenderName, msg.Subject),
                                                Message = smsBody,
                                                Title = msg.Subject,
                                                Recipients = numbers.ToString()
                                            }, true).ConfigureAwait(false);
                                        }).ConfigureAwait(false).GetAwaiter().GetResult();
                                    }
                                }
                            } catch (Exception E) {
                                // For a WebException carrying an HTTP 500 response, a non-empty
                                // response body replaces the exception, so the bounce shows the
                                // server's text.
                                WebException WE = E as WebException;
                                if (WE != null) {
                                    HttpWebResponse resp = WE.Response as HttpWebResponse;
                                    if (resp != null && resp.StatusCode == HttpStatusCode.InternalServerError) {
                                        using (System.IO.StreamReader reader = new System.IO.StreamReader(resp.GetResponseStream())) {
                                            string content = reader.ReadToEnd();
                                            if (content.Length > 0)
                                                E = new Exception(content);
                                        }
                                    }
                                }
                                string[] dest = new string[recs.Count];
                                recs.CopyTo(dest);
                                for (int i = 0; i < dest.Length; ++i) {
                                    dest[i] = "sms://" + dest[i];
                                }
                                bouncingList.Add(new UMessage.Bouncing(E, dest, true));
                            }
                        }
                    } else {
                        if (smsType == "")
                            throw new NotSupportedException(LoadPack.StringFormat("Envois des SMS désactivés (aucune passerelle définie)", smsType));
                        else
                            throw new NotSupportedException(LoadPack.StringFormat("Type de passerelle SMS inconnu ({0}), types supportés : zalvaren", smsType));
                    }
                }
            }
        }
    }
}
