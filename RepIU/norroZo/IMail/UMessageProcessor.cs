/*
 * Defines the base for delivery channels and an exception that marks a failure as permanent. Each
 * processor's Process delivers one message to a set of recipients and adds failures to
 * bouncingList.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using IOLicence;
using LoadResources;
using RenviNex;
using RenviNex.Utilitaire.IMessage;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using Zalvaren.PolarisMailing;

namespace norroZo.IMail {
    public class UMessagePermanentException : Exception {
        public UMessagePermanentException(string msg) : base(msg) { }
    }

    abstract public class UMessageProcessor : UMessageHandler {
        abstract public void Process(ContexteReplicateur ctx, UMessage msg, IEnumerable<string> recipients, List<UMessage.Bouncing> bouncingList);
    }
}
