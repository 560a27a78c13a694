/*
 * Base for cron tasks that read SOAP requests from a mailbox. Run connects over POP3 with the
 * settings from GetImportConfiguration and reads each mail. It puts the sender, subject and body
 * into one shared SOAPEnvironment and passes that to the derived ProcessSOAP. A mail is deleted
 * only after ProcessSOAP returns. Failures are added to OutArgs.Message and set IsError, and the
 * loop goes on to the next mail.
 */
using System;
using System.Data;
using RenviNex;
using RenviNex.Utilitaire.TacheCron;
using RenviNex.Utilitaire.TacheCron.PlugIns;
using RepClient;
using System.Text.RegularExpressions;
using NetworkLayer.Utilitaires;
using NetworkLayer.Utilitaires.MailClients;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Base pour les actions à prendre à travers les importations SOAP
    /// </summary>
    /// <typeparam name="TypeConf">Type de la configuration à passer</typeparam>
    public abstract class CronTacheImportSOAP<TypeConf> : CronTacheWithArgs<TypeConf>
        where TypeConf : TemplateObjet.SerializableXml<TypeConf>, new()
    {
        /// <summary>
        /// Renvoie la configuration de la méthode d'importation
        /// </summary>
        protected abstract VNWURL GetImportConfiguration();

        /// <summary>
        /// Traite le message envoyé à l'aide d'un connecteur de type SOAP
        /// </summary>
        protected abstract void ProcessSOAP(ContexteReplicateur ctx, SOAPEnvironment SOAP_Env);

        /// <summary>
        /// Un évènement si l'opération de décapsulation du SOAP échoue
        /// </summary>
        protected virtual void OnDecapsulateSOAPError(Exception ex) { }

        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            // One environment is reused for every mail, so each mail overwrites its fields;
            // anything a derived DecapsulateSOAPRequest sets stays in place for later mails unless
            // it is overwritten.
            SOAPEnvironment SOAP_Env = new SOAPEnvironment(ctx.SqlConnection, OutArgs, GetImportConfiguration());

            // Reset here so that IsError is true only if at least one mail of this run failed, and
            // Message gathers the text from every mail.
            OutArgs.IsError = false;
            OutArgs.Message = "";

            //On s'intéresse que au protocol POP3 pour l'instant
            if (SOAP_Env.ImportConfig.Protocol.ToLower() == "pop3")
            {
                // The comparison uses ToLower, so "POP3" is accepted too; any other protocol goes
                // to the NotSupportedException below.
                IMailClient smc = new Pop3MailClient();

                //Connect to the server
                smc.Connect(ctx.ProgressTraitment, SOAP_Env.ImportConfig);

                // Connect is called before the try, so the finally block runs Disconnect only
                // after a connection has been made.
                try
                {
                    foreach (Mail m in smc.ListMails(ctx.ProgressTraitment))
                    {
                        try
                        {
                            smc.RetrieveMail(ctx.ProgressTraitment, m);

                            try
                            {
                                string strContact = m.GetHeaderValue("From", ""); //"Nom du contact" <adresse e-mail>

                                // For a header like "Name" <mailbox>, group 1 gets the text
                                // between the quotes and group 2 the text inside the angle
                                // brackets.
                                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex("^\\\"(.*)\\\" <(.*)>$");
                                System.Text.RegularExpressions.Match ivalidTokenMatch = rx.Match(strContact);
                                if (ivalidTokenMatch.Success && ivalidTokenMatch.Groups.Count > 2 && ivalidTokenMatch.Groups[1].Success && ivalidTokenMatch.Groups[2].Success)
                                {
                                    SOAP_Env.ContactName = ivalidTokenMatch.Groups[1].Value;
                                    SOAP_Env.ContactEmail = ivalidTokenMatch.Groups[2].Value;
                                }
                                else
                                {
                                    // A bare or unquoted From value does not match, so the whole
                                    // header becomes both the email and the name.
                                    SOAP_Env.ContactEmail = strContact;
                                    SOAP_Env.ContactName = SOAP_Env.ContactEmail;
                                }

                                SOAP_Env.MessageSubject = m.GetHeaderValue("Subject", "");

                                OutArgs.Message += LoadResources.LoadPack.StringFormat("Traitement du message «{0}»", SOAP_Env.MessageSubject) + "\n---\n";

                                DecapsulateSOAPRequest(SOAP_Env, m.MessageBody);
                            }
                            catch (Exception ex)
                            {
                                // Errors from reading headers or from decapsulation go through the
                                // hook first and are then rethrown to the per-mail handlers below.
                                OnDecapsulateSOAPError(ex);
                                throw ex;
                            }

                            ProcessSOAP(ctx, SOAP_Env);

                            // Reached only when decapsulation and ProcessSOAP both succeed; a
                            // failed mail is not deleted and stays in the mailbox.
                            smc.Delete(ctx.ProgressTraitment, m);
                        }
                        catch (SOAPException soapex)
                        {
                            // SOAPException messages are added as they are, while other exceptions
                            // are formatted by the progress logs under the import caption.
                            OutArgs.Message += soapex.Message + "\n\n";
                            OutArgs.IsError = true;
                        }
                        catch (Exception ex)
                        {
                            OutArgs.Message += ctx.ProgressTraitment.Logs.FormatException(ex, "Importation SOAP Site Internet") + "\n\n";
                            OutArgs.IsError = true;
                        }
                    }
                }
                finally
                {
                    smc.Disconnect(ctx.ProgressTraitment);
                }
            }
            else
            {
                // Thrown before any connection is made, so there is nothing to disconnect.
                throw new NotSupportedException(LoadResources.LoadPack.Translate("L'importation SOAP n'est supportée que sur le protocol POP3"));
            }
        }

        /// <summary>
        /// Parsing du contenu des XML
        /// </summary>
        protected virtual void DecapsulateSOAPRequest(SOAPEnvironment soap_env, string Body)
        {
            // By default the raw body is stored without parsing; overrides can parse it and fill
            // other state.
            soap_env.SOAPMessage = Body;
        }

        /// <summary>
        /// Les entrées SOAP du gestionnaire de tâches
        /// </summary>
        protected class SOAPEnvironment
        {
            public readonly IDbConnection SqlConnection;
            public readonly CronTache.CronTacheRunOutArgs OutArgs;
            public readonly VNWURL ImportConfig;

            public string ContactName = "";
            public string ContactEmail = "";
            public string MessageSubject = "";
            public string SOAPMessage = "";

            /// <summary>
            /// The connection, output arguments and import settings stay fixed for the run; the
            /// four string fields start empty and are filled for each mail.
            /// </summary>
            internal SOAPEnvironment(IDbConnection SqlConnection, CronTache.CronTacheRunOutArgs OutArgs, VNWURL ImportArgs)
            {
                this.SqlConnection = SqlConnection;
                this.OutArgs = OutArgs;
                this.ImportConfig = ImportArgs;
            }

        }
    }
}
