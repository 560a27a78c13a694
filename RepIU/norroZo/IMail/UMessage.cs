/*
 * Queued unified message that carries recipients addressed by scheme, subjects, bodies and
 * attachments, and delivers them through scheme handlers registered on a shared message model.
 * Callers fill it, then call Send to enqueue a prepared copy or SendNow to deliver at once;
 * preparation resolves {name} placeholders, expands distribution lists and copies attachment files
 * under spool/umessage. When the work is enqueued, "imsg" recipients are handled immediately and
 * the rest stay queued. Run groups recipients by scheme, calls each handler, and re-enqueues
 * bounced recipients with growing delays until a retry limit, after which an error notice goes
 * out. Attachment files are deleted by Cleanup once no later retry still needs them.
 */
using System;
using System.Xml.Serialization;

namespace norroZo.IMail
{
  public class UMessage : RepCommon.RepQueuedWork
  {
    #region RegisterProcessingHandler
    public static bool RegisterProcessingHandler(UMessageProcessor msgProcess, bool force=false)
    {
      // Registers the processor as a scheme handler on the message model; OnEnqueue and
      // _ProceedToSend later look handlers up by scheme and use them only when they are a
      // UMessageProcessor.
      return RenviNex.Utilitaire.IMessage.UMessageModele.RegisterScheme(msgProcess, true);
    }
    #endregion
    #region MaxProcessOfThisType
    private string GetProcessDefaultScheme()
    {
      // Picks the first scheme that is not "imsg", in the order GetSchemes yields them, and falls
      // back to "imsg"; for example schemes {imsg, smtp} give "smtp".
      string process = "imsg";
      foreach (string scheme in this._MsgBaseElements.GetSchemes())
      {
        // "imsg" recipients are served in OnEnqueue before queueing, so the queued process is
        // named after another scheme when one exists.
        if (scheme != "imsg")
        {
          process = scheme;
          break;
        }
      }
      return process;
    }
    public override int MaxProcessOfThisType
    {
      get
      {
        string process = GetProcessDefaultScheme();
        // Messages whose main scheme is "ftp" may run two at once; every other scheme is limited
        // to one concurrent process.
        if (process == "ftp")
          return 2;

        return 1;
      }
    }
    public override string ProcessType
    {
      get
      {
        // Appends the main scheme so each scheme gets its own process type, for example the base
        // type followed by "+smtp".
        return base.ProcessType +"+"+GetProcessDefaultScheme();
      }
    }
    #endregion

    // Target directory
    private string _TargetDirectory;

    // Target directory label
    [XmlElement("TargetDirectory")]
    public  string TargetDirectory
    {
      get { return _TargetDirectory; }
      set { _TargetDirectory = value; }
    }
    #region Bases
    // UMessage base
    private RenviNex.Utilitaire.IMessage.UMessageModele _MsgBaseElements = new RenviNex.Utilitaire.IMessage.UMessageModele();
    // System name
    private string _SystemName;
    // sender
    private string _Sender;
    // sender name
    private string _SenderName;
    #endregion

    // Les attachements
    private System.Collections.Generic.List<RenviNex.Utilitaire.IMessage.UMessageAttachment> _Attachments = new System.Collections.Generic.List<RenviNex.Utilitaire.IMessage.UMessageAttachment>();

    // Le nombre de fois que l'on a tenté d'envoyer le message
    private int _BouncingNo = 0;
    

    [XmlElement("bounce")]
    public int BouncingNo
    {
      get { return _BouncingNo; }
      set { _BouncingNo = value; }
    }
    [XmlElement("recipients")]
    public System.String[] Recipients
    {
      get { return _MsgBaseElements.Recipients; }
      set { _MsgBaseElements.Recipients = value; }
    }
    #region SystemName
    [XmlElement("system-from")]
    public string SystemName
    {
      get { return _SystemName; }
      set { _SystemName = value; }
    }
    #endregion
    #region Sender
    [XmlElement("sender-profil")]
    public string Sender
    {
      get { return _Sender; }
      set { _Sender = value; }
    }
    #endregion
    #region SenderName
    [XmlElement("sender-name")]
    public string SenderName
    {
      get { return _SenderName; }
      set { _SenderName = value; }
    }
    #endregion
    #region Subject
    [XmlElement("msg-subject")]
    public System.String Subject
    { 
      get { return _MsgBaseElements.Subject;} 
      set { _MsgBaseElements.Subject = value;}
    }
    #endregion
    #region SmallBody
    [XmlElement("msg-body-small")]
    public System.String SmallBody
    { 
      get { return _MsgBaseElements.SmallBody;} 
      set { _MsgBaseElements.SmallBody = value;}
    }
    #endregion
    #region BigBody
    [XmlElement("msg-body")]
    public System.String BigBody
    { 
      get { return _MsgBaseElements.BigBody;} 
      set { _MsgBaseElements.BigBody = value;}
    }
    #endregion

    #region Encoding
    /// <summary>
    /// Text form of the encoding, kept in step with the model's Encoding so the choice survives XML
    /// round trips.
    /// </summary>
    private string _EncodingText = null;

    ///<remarks>Dans la police utilisé, Ý /Þ est le signe généré si la cible ne connait pas l'encoding</remarks>
    [XmlElement("content-encoding")]
    [System.ComponentModel.DefaultValue(null)]
    public string EncodingText
    {
      get { return _EncodingText; }
      // Only the ToString forms of the five built-in encodings checked below are recognised; any
      // other text, like null, clears both the text and the model encoding.
      set { 
        if (value == null)
        {
          _MsgBaseElements.Encoding = null;
          _EncodingText = null;
        }
        else if (value == System.Text.Encoding.UTF8.ToString())
        {
          _EncodingText = value;
          _MsgBaseElements.Encoding = System.Text.Encoding.UTF8;
        }
        else if (value == System.Text.Encoding.ASCII.ToString())
        {
          _EncodingText = value;
          _MsgBaseElements.Encoding = System.Text.Encoding.ASCII;
        }
        else if (value == System.Text.Encoding.UTF7.ToString())
        {
          _EncodingText = value;
          _MsgBaseElements.Encoding = System.Text.Encoding.UTF7;
        }
        else if (value == System.Text.Encoding.UTF32.ToString())
        {
          _EncodingText = value;
          _MsgBaseElements.Encoding = System.Text.Encoding.UTF32;
        }
        else if (value == System.Text.Encoding.Unicode.ToString())
        {
          _EncodingText = value;
          _MsgBaseElements.Encoding = System.Text.Encoding.Unicode;
        }
        else
        { // restet the encoding
          _MsgBaseElements.Encoding = null;
          _EncodingText = null;
        }
      }
    }

    [XmlIgnore]
    public System.Text.Encoding Encoding 
    { 
      get { return _MsgBaseElements.Encoding;} 
      set {
        // Stores the same ToString text that the EncodingText setter compares against, so one of
        // the five recognised encodings is restored after deserialisation and any other encoding
        // comes back as null.
        if (value != null)
          _EncodingText = value.ToString();
        else
          _EncodingText = null;
        _MsgBaseElements.Encoding = value; 
      }
    }
    #endregion

    #region BigBodyIsHTML
    /// <summary>
    /// With DefaultValue(true), the XML serializer leaves this element out when the value is true,
    /// and a missing element leaves the model's own default.
    /// </summary>
    [XmlElement("bigbody-html")]
    [System.ComponentModel.DefaultValue(true)]
    public System.Boolean BigBodyIsHTML
    { 
      get { return _MsgBaseElements.BigBodyIsHTML;} 
      set { _MsgBaseElements.BigBodyIsHTML = value;}
    }
    #endregion

    #region Priority
    [XmlElement("msg-priority")]
    public RenviNex.Utilitaire.IMessage.IMailPriorities Priority
    { 
      get { return _MsgBaseElements.Priority; } 
      set { _MsgBaseElements.Priority = value; }
    }
    #endregion

    #region Advertising
    [XmlElement("msg-adv")]
    public bool Advertising
    { 
      get { return _MsgBaseElements.Advertising;} 
      set { _MsgBaseElements.Advertising = value;}
    }
    #endregion

    [XmlElement("attachments")]
    public RenviNex.Utilitaire.IMessage.UMessageAttachment[] Attachements
    {
      // ToArray returns a new array, so editing the returned array does not change the stored
      // list; use AddAttachment to add.
      get { return _Attachments.ToArray(); }
      set 
      { 
        // Replaces the whole list; a null value leaves an empty list instead of a null one, which
        // Cleanup and _PrepareSending then iterate safely.
        _Attachments = new System.Collections.Generic.List<RenviNex.Utilitaire.IMessage.UMessageAttachment>();
        if(value != null)
          _Attachments.AddRange(value);
      }
    }

    #region AddRecipients
    public void AddRecipients(System.String[] recipients)
    {
      _MsgBaseElements.AddRecipients(recipients);
    }
    public void AddRecipients(System.String recipients)
    {
      _MsgBaseElements.AddRecipients(recipients);
    }
    public void AddRecipient(System.String recipient)
    {
      _MsgBaseElements.AddRecipient(recipient);
    }
    #endregion

   

    #region ExtractRecipientsWithScheme
    /// <summary>
    /// Returns the recipients whose scheme equals the given one, skipping null and blank entries,
    /// in their original order.
    /// </summary>
    public System.String[] ExtractRecipientsWithScheme(RenviNex.ContexteMetier ctx, System.String scheme)
    {
      System.Collections.Generic.List<System.String> res = new System.Collections.Generic.List<System.String>();
      foreach (System.String rcpt in this._MsgBaseElements.Recipients)
      {
        if (rcpt != null && rcpt.Trim() != "" && RenviNex.Utilitaire.IMessage.UMessageModele.GetScheme(rcpt) == scheme)
        {
          res.Add(rcpt);
        }
      }
      return res.ToArray();
    }
    #endregion

    #region RemoveRecipientsWithScheme
    /// <summary>
    /// Rebuilds the recipient array without the given scheme and returns true when at least one
    /// entry was dropped, by comparing the counts before and after.
    /// </summary>
    public bool RemoveRecipientsWithScheme(System.String scheme)
    {
      System.Collections.Generic.List<System.String> lstRecps = new System.Collections.Generic.List<System.String>();
      System.String[] apresRecipients = this._MsgBaseElements.Recipients;
      foreach (System.String rcpt in apresRecipients)
      {
        if (RenviNex.Utilitaire.IMessage.UMessageModele.GetScheme(rcpt) != scheme)
        {
          lstRecps.Add(rcpt);
        }
      }
      this._MsgBaseElements.Recipients = lstRecps.ToArray();
      return lstRecps.Count != apresRecipients.Length;
    }
    #endregion

    #region RemoveRecipient
    /// <summary>
    /// Removes every entry equal to the given string, so duplicates all go; for [a, b, a] removing
    /// a leaves [b] and returns true.
    /// </summary>
    public bool RemoveRecipient(System.String recipientToRemove)
    {
      System.Collections.Generic.List<System.String> lstRecps = new System.Collections.Generic.List<System.String>();
      System.String[] apresRecipients = this._MsgBaseElements.Recipients;
      foreach (System.String rcpt in apresRecipients)
      {
        if (rcpt != recipientToRemove)
        {
          lstRecps.Add(rcpt);
        }
      }
      this._MsgBaseElements.Recipients = lstRecps.ToArray();
      return lstRecps.Count != apresRecipients.Length;
    }
    #endregion

    #region AddAttachment
    public void AddAttachment(RenviNex.Utilitaire.IMessage.UMessageAttachment attachment, System.String extension = "", RenviNex.Utilitaire.IMessage.UMessageAttachmentZipMethod zipMethod = 0, Balise[] balises = null)
    {
      // A zip method of 0 means none was chosen, so the model's ZipAttachement setting decides
      // between zip and no zip.
      if (zipMethod == 0)
      {
        zipMethod = this._MsgBaseElements.ZipAttachement ? RenviNex.Utilitaire.IMessage.UMessageAttachmentZipMethod.MODEZIP_ZIP : RenviNex.Utilitaire.IMessage.UMessageAttachmentZipMethod.MODEZIP_NONE;
      }

      if (attachment != null)
      {
        // An auto-named attachment takes the model's AttachmentName when one is set; the extension
        // is appended only if missing, for example "report" with ".csv" becomes "report.csv".
        if (attachment.AutoName && this._MsgBaseElements.AttachmentName != null && this._MsgBaseElements.AttachmentName != "")
        {
          attachment.Name = this._MsgBaseElements.AttachmentName;
          if (extension != "" && !attachment.Name.EndsWith(extension))
            attachment.Name += extension;
          // The content type is detected again because it follows the name, which has just
          // changed.
          attachment.ContentType = attachment.AutodetectContentType(); // re-detect content type
        }
        else if (extension != "")
        {
          if (!attachment.Name.EndsWith(extension))
            attachment.Name += extension;
          attachment.ContentType = attachment.AutodetectContentType(); // re-detecte content type
        }

				// Each Balise replaces an exact-case "{Name}" placeholder in the attachment name;
				// unlike ResolveBalises, no event or built-in values are consulted here.
				if (balises != null)
				{
					foreach (Balise b in balises)
					{
						attachment.Name = attachment.Name.Replace("{" + b.Name + "}", b.Value);
					}
				}

        // Attachments that cannot be zipped are always added as they are, whatever method was
        // asked for.
        if (!attachment.IsZippable) zipMethod = RenviNex.Utilitaire.IMessage.UMessageAttachmentZipMethod.MODEZIP_NONE;
        if (zipMethod == RenviNex.Utilitaire.IMessage.UMessageAttachmentZipMethod.MODEZIP_ZIP)
        {
          // The archive is written to a new temporary file and added as "application/zip" under
          // the attachment name plus ".zip", for example "report.csv.zip".
          System.String zipfile = System.IO.Path.GetTempFileName();
          try
          {

            using (System.IO.Stream fs = System.IO.File.Open(zipfile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
            {
              using (NetworkLayer.Utilitaires.ZipSecurizedArchive zip = new NetworkLayer.Utilitaires.ZipSecurizedArchive(fs))
              {
                zip.Password = null;
                zip.AddFile(attachment.DataFilename, attachment.Name);
              }
            }

            _Attachments.Add(RenviNex.Utilitaire.IMessage.UMessageAttachment.CreateFromFile(zipfile, attachment.Name + ".zip", "application/zip", true));
          }
          finally
          {
            // Runs even if zipping failed, so with DeleteAfterSent the source file is removed in
            // both cases; after success its content lives only inside the archive.
            if (attachment.DeleteAfterSent) // We don't need the uncompress file since it is in the zip file
              System.IO.File.Delete(attachment.DataFilename);
          }
        }
        else
        {
          _Attachments.Add(attachment);
        }
      }

    }
    #endregion

    #region _PrepareSending
    private UMessage _PrepareSending(RenviNex.ContexteMetier ctx, string systemName)
    {
      // Fails before any copying when the recipient list is empty.
      if (this._MsgBaseElements.Recipients.Length == 0)
        throw new System.Exception(LoadResources.LoadPack.Translate("Aucun destinataire n'a été précisé"));

      // Works on a deep copy made through XML, so the caller's message keeps its placeholders,
      // recipients and attachment paths and can be sent again.
      UMessage umsg = (UMessage)TemplateObjet.SerializableXml<RepCommon.RepQueuedWork>.LoadFromXML(this.ToXml());
        
      // Distribution lists are expanded by joining the recipients with ";", parsing the list and
      // splitting the result on ";" again.
      umsg.Recipients = MetierMsg.ParseListeDiffusion(ctx, System.String.Join(";", umsg.Recipients), null).Split(';');

      // transformation des attachements qui eux contiennent des variables
      umsg.Subject = this.ResolveBalises(ctx, this.Subject);
      // Placeholders are resolved on this instance, so handlers subscribed to this instance's
      // BaliseGetValue are the ones asked.
      umsg.SmallBody = this.ResolveBalises(ctx, this.SmallBody);
      umsg.BigBody = this.ResolveBalises(ctx, this.BigBody);
      // The copy's attachment list is rebuilt from this instance's attachments, with new names and
      // new data paths.
      umsg._Attachments.Clear();
      foreach (RenviNex.Utilitaire.IMessage.UMessageAttachment att in this._Attachments)
      {
        RenviNex.Utilitaire.IMessage.UMessageAttachment att2 = att.Clone();
        att2.Name = this.ResolveBalises(ctx, att2.Name);
        // Each attachment gets a unique relative path under spool/umessage, which Cleanup later
        // resolves against the daemon's zone path.
        att2.DataFilename = @"spool/umessage/" + Guid.NewGuid().ToString();
        // The source file is copied to the new path through the context before the clone is added,
        // so the copy points only at spooled files.
        ctx.SendFilesToReplicateur(att.DataFilename, att2.DataFilename);
        // Added with default arguments, so the copy's zip setting may wrap the clone in an
        // archive.
        umsg.AddAttachment(att2);
        if (att2.DeleteAfterSent)
        {
          // The original file is removed only after it has been handed over, and only when the
          // attachment asks for it.
          System.IO.File.Delete(att.DataFilename);
        }
      }

      if (systemName != null && systemName != "")
      {
        // The "{{mag}}" name, matched without regard to case, is replaced by the store's name and
        // mail read for the context's store number.
        if (systemName.ToLower() == "{{mag}}")
        {
          new RepGestionSQL.SQLDirectReader(ctx.Pool, System.String.Format("SELECT nom, mail1 FROM magasin WHERE no_magasin = {0}", ctx.RepNoMagasin))
            .OnData(delegate (RepGestionSQL.SQLDirectReader r, RepGestionSQL.SQLReaderResult result)
            {
              while (result.DataReader.Read())
              {
                // The name is upper-cased and the mail lower-cased; with a mail the sender becomes
                // "NAME <mail>", otherwise just "NAME", and if several rows come back the last one
                // wins.
                string nom_mag = result.DataReader.GetString(0).ToUpper();
                string mail_mag = result.DataReader.GetString(1).ToLower();
                systemName = nom_mag;
                if (mail_mag != null && mail_mag != "")
                  systemName += " <" + mail_mag + ">";
              }
            })
            .Execute(ctx.ProgressTraitment);
        }

        // A system name marks the message as system-sent: it changes who receives the notices and
        // stops the copy from being stored in sent items.
        umsg._SystemName = systemName;
        umsg._SenderName = systemName;
      }
      else
      {
        // Without a system name the current user's profile number and name become the sender.
        umsg._Sender = ctx.UserParams.No_Profil;
        umsg._SenderName = ctx.UserParams.Username;

      }
      return umsg;
    }
    #endregion
    #region Send
    public void Send(RenviNex.ContexteMetier ctx, System.String systemName=null)
    {
      UMessage umsg = this._PrepareSending(ctx, systemName);
      // Only the prepared copy is queued, with DateTime.MinValue as its execution date, whereas
      // re-enqueued bounces get a future UTC time.
      ctx.EnqueueWork(umsg, DateTime.MinValue);
    }
    #endregion
    #region ConvertBouncesToException
    public static Exception ConvertBouncesToException(System.Collections.Generic.IEnumerable<UMessage.Bouncing> bouncingList)
    {
      System.Text.StringBuilder retError = new System.Text.StringBuilder();

      // The text lists each bounce as "@" plus its recipients, then " : " and the error; for
      // recipients x and y failing with "timeout" it adds "@x, y : timeout ; ".
      retError.AppendLine(LoadResources.LoadPack.Translate("Une erreur s'est produite lors de l'envoi des données. Elles n'ont pas pu être intégralement être délivrées. "));
      foreach (UMessage.Bouncing bounce in bouncingList)
      {
        System.Text.StringBuilder sbRecipients = new System.Text.StringBuilder();
        foreach (System.String recipient in bounce.Address)
        {
          if (sbRecipients.Length > 0)
            sbRecipients.Append(", ");
          sbRecipients.Append(recipient);
        }

        retError.Append('@');
        retError.Append(sbRecipients.ToString());
        retError.Append(" : ");
        retError.Append(bounce.Error);
        retError.Append(" ; ");
      }

      return new System.Exception(retError.ToString());
    }
    #endregion
    #region SendNow
    public UMessage.Bouncing[] SendNow(RenviNex.ContexteReplicateur ctx, System.String systemName=null, bool cleanupOnSuccess=true, bool cleanupOnError=true, bool throwExceptionOnBouncing=false)
    {
      // Sends a prepared copy synchronously in the caller's context instead of queueing it.
      UMessage umsg = this._PrepareSending(ctx, systemName);

      // The returned array holds only bounces marked for retry; bounce and error notices have
      // already been sent inside _ProceedToSend.
      UMessage.Bouncing[] bounces = umsg._ProceedToSend(ctx, cleanupOnSuccess, cleanupOnError);

      if (bounces != null && bounces.Length > 0 && throwExceptionOnBouncing)
        throw ConvertBouncesToException(bounces);

      return bounces;
    }
    #endregion

    #region OnEnqueue
    public override bool OnEnqueue(TemplateObjet.ProgressTraitment traitment, System.Data.IDbConnection sqlConnection, NetworkLayer.Comm.VNWDaemon daemon)
    {
      var sender = daemon as RenviNex.ReplicationDaemon;
      // Recipients with the "imsg" scheme are delivered right away, before the message is stored
      // in the queue.
      var allSchemes = this._MsgBaseElements.GetSchemes();
      string messageProcessed = "imsg";
      if (allSchemes.Contains(messageProcessed))
      {
        // process message to the current environment
        var handler = RenviNex.Utilitaire.IMessage.UMessageModele.GetSchemeHandler(messageProcessed) as UMessageProcessor;
        if (handler != null)
        {
          using (traitment.Logs.Do("Envoi par {0}", messageProcessed))
          {
            System.Collections.Generic.List<Bouncing> bounces = new System.Collections.Generic.List<Bouncing>();
            // The handler runs in a new replicator context built on the daemon's environment and
            // the given SQL connection, and the context is disposed after that single call.
            using (var env = new RenviNex.ContexteReplicateur(traitment, sender.CreateEnvironment(), sqlConnection))
            {
              handler.Process(env, this, this.ExtractRecipientsWithScheme(env, messageProcessed), bounces);
            }

            // Any bounce from this immediate delivery aborts the enqueue with an exception that
            // lists every failed address.
            if (bounces.Count > 0)
              throw ConvertBouncesToException(bounces);
          }
        }
        else
        {
          throw new NotSupportedException(LoadResources.LoadPack.StringFormat("Le système d'envoi de message ne sait pas gérer les adresses de type imsg"));
        }

        // si s'est tout ce qu'il y a
        if (allSchemes.Count == 1)
        {
          // c'est un envoi local : on fini
          this.Cleanup(sender);
          // Returning false after Cleanup means nothing is stored, since only "imsg" recipients
          // were present and they are done.
          return false;
        }
        else
        { // on ne fait à présent plus que traiter les adresse du style imsg
          // The "imsg" recipients are dropped so that the queued run does not deliver to them a
          // second time.
          this.RemoveRecipientsWithScheme(messageProcessed);
        }
      }
      // s'il doit partir ailleur on demande le stockage comme toujours
      return base.OnEnqueue(traitment, sqlConnection, daemon);
    }

    #endregion
    #region GetWorkTitle
    public override string GetWorkTitle()
    {
      return this.ToString();
    }
		#endregion
		#region ToString
		public override string ToString()
		{
			return LoadResources.LoadPack.StringFormat("Message unifié '{0}'", this.Subject);
		}
    #endregion

    #region SendBounceNotice
    private void _SendBounceNotice(RenviNex.ContexteReplicateur ctx, System.Collections.Generic.IEnumerable<UMessage.Bouncing> bouncingList)
    {

      if (bouncingList != null)
      {
        MetierMsg msg = new MetierMsg("Polaris", LoadResources.LoadPack.Translate("Problème temporaire d'envoi"));

        // Notices about a system-sent message, or one with no sender profile, go to the profiles
        // set up for system alerts; otherwise they go to the sender.
        if ((this._SystemName != null && this._SystemName != "") || this._Sender == "" || this._Sender == null)
        {
          msg.AddDestinataireNos(MetierMsg.GetProfilsForSystemAlert(ctx, TypeInfoSyst.SystemAlerts, new System.Collections.Generic.List<string>()));
        }
        else
        {
          msg.AddDestinataireNos(this._Sender);
        }
        msg.AppendSalutation(LoadResources.LoadPack.Translate("Bonjour,"));
        msg.AppendLine(LoadResources.LoadPack.StringFormat("Vous recevez ce message pour vous avertir que l'envoi de {0} n'a pas pu être immédiatement effectué. Vous trouverez le détail des erreurs ci-dessous.", this.ToString()));
        // The stated delay is the one the next attempt will use; for example BouncingNo 0 quotes
        // the 10 minutes of attempt 1.
        msg.AppendLine(LoadResources.LoadPack.StringFormat("Note : ces erreurs étant considérées comme temporaires, le système tentera de renvoyer votre message dans {0}.", LoadResources.LoadPack.FormatDuration(BouncingTimeWait(this.BouncingNo+1))));

        msg.Append("<ul>");
        int errorCount = 0;
        foreach (UMessage.Bouncing bounce in bouncingList)
        {
          System.Text.StringBuilder sbRecipients = new System.Text.StringBuilder();
          foreach (System.String recipient in bounce.Address)
          {
            if (sbRecipients.Length > 0)
              sbRecipients.Append(", ");
            sbRecipients.Append(recipient);
          }
          msg.Append("<li>");
          msg.Append(LoadResources.LoadPack.StringFormat("Le message n'a pas pu être remis immédiatement à {0} pour la raison suivante : ", sbRecipients.ToString()));
          msg.Append("<br/>");
          msg.Append(bounce.Error);
          msg.Append("</li>");

          ++errorCount;
        }

        msg.Append("</ul>");

        msg.AppendSignature(LoadResources.LoadPack.Translate("Système d'envoi de Polaris"));

        // The notice is sent only when the list held at least one bounce; an empty list builds the
        // text but sends nothing.
        if (errorCount > 0)
          msg.Send(ctx);
      }
    }
    #endregion
    #region _SendError
    private void _SendError(RenviNex.ContexteReplicateur ctx, System.Collections.Generic.IEnumerable<UMessage.Bouncing> bouncingList)
    {

      if (bouncingList != null)
      {
        MetierMsg msg = new MetierMsg("Polaris", LoadResources.LoadPack.Translate("Erreur d'envoi"));

        // Unlike the bounce notice, only a system name routes to system alerts; every other case
        // uses _Sender as it is.
        if (this._SystemName != null && this._SystemName != "")
        {
          msg.AddDestinataireNos(MetierMsg.GetProfilsForSystemAlert(ctx, TypeInfoSyst.SystemAlerts, new System.Collections.Generic.List<string>()));
        }
        else
        {
          msg.AddDestinataireNos(this._Sender);
        }
        msg.AppendSalutation(LoadResources.LoadPack.Translate("Bonjour,"));
        msg.AppendLine(LoadResources.LoadPack.StringFormat("Vous recevez ce message pour vous avertir que l'envoi de {0} n'a pas pu être intégralement effectué. Vous trouverez le détail des erreurs ci-dessous.", this.ToString()));

        msg.Append("<ul>");
        int errorCount = 0;
        foreach (UMessage.Bouncing bounce in bouncingList)
        {
          System.Text.StringBuilder sbRecipients = new System.Text.StringBuilder();
          foreach (System.String recipient in bounce.Address)
          {
            if (sbRecipients.Length > 0)
              sbRecipients.Append(", ");
            sbRecipients.Append(recipient);
          }
          msg.Append("<li>");
          msg.Append(LoadResources.LoadPack.StringFormat("Le message n'a pas été remis à {0} pour la raison suivante : ", sbRecipients.ToString()));
          msg.Append("<br/>");
          msg.Append(bounce.Error);
          msg.Append("</li>");

          ++errorCount;
        }

        msg.Append("</ul>");

        msg.AppendSignature(LoadResources.LoadPack.Translate("Système d'envoi de Polaris"));

        if (errorCount > 0)
          msg.Send(ctx);
      }
    }
    #endregion
    #region BouncingTimeWait
    public TimeSpan BouncingTimeWait(int bouncingNo)
    {
      // Delay before retry number bouncingNo: 1 gives 10 minutes, 2 gives 30 minutes, 3 gives 1
      // hour, 4 gives 3 hours, 5 gives 12 hours, and any other value, including 0 and 6 and above,
      // gives one day.
      switch (bouncingNo)
      {
        case 1:
          return new TimeSpan(0, 10, 0);
        case 2:
          return new TimeSpan(0, 30, 0);
        case 3:
          return new TimeSpan(1, 00, 0);
        case 4:
          return new TimeSpan(3, 00, 0);
        case 5:
          return new TimeSpan(12, 00, 0);
          default:
          return new TimeSpan(1, 00, 0, 00);
      }
    }
    #endregion
    #region SendBounces
    public bool SendBounces(RenviNex.ContexteReplicateur ctx, System.Collections.Generic.IEnumerable<UMessage.Bouncing> bounceList)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      // Every bounced address is gathered into one "; "-separated list, and each bounce is also
      // logged as a warning.
      foreach (UMessage.Bouncing bounce in bounceList)
      {
        foreach (System.String recipient in bounce.Address)
        {
          if (sb.Length > 0)
            sb.Append("; ");

          sb.Append(recipient);
        }

        ctx.Logs.Warning("Erreur d'envoi pour {0} : {1}", String.Join("; ",bounce.Address), bounce.Error);
      }

      // True with nothing bounced tells the caller it may clean up the attachment files.
      if (sb.Length <= 0) return true;

      ctx.Logs.DoStep("envoi des erreurs");

      // Check if the limit is attained
      const int MAX_BOUNCES = 6;
      // While the count is at most 6, a copy holding only the bounced addresses is queued; a
      // message at count 6 queues a copy at 7, which after another bounce ends with an error
      // notice instead.
      if (this._BouncingNo <= MAX_BOUNCES)
      {
        // Envoi une erreur pour chaque destinataire en erreur et créé une nouvelle tache pour le jour suivant
        try
        {
          // The copy is made from XML, so it refers to the same attachment files; this is why a
          // false return must not be followed by Cleanup.
          UMessage umbounce = (UMessage)TemplateObjet.SerializableXml<RepCommon.RepQueuedWork>.LoadFromXMLWithError(this.ToXml());
          umbounce._MsgBaseElements.Recipients = new System.String[0];
          umbounce.AddRecipients(sb.ToString());
          umbounce.BouncingNo++;
          // The delay comes from the copy's new count, for example count 1 is scheduled ten
          // minutes after UtcNow.
          ctx.EnqueueWork(umbounce, System.DateTime.UtcNow.Add(BouncingTimeWait(umbounce.BouncingNo)));
        }
        catch
        {
          // If building or queueing the retry fails, the counter is pushed past the limit so that
          // the error notice below is sent.
          this._BouncingNo = MAX_BOUNCES + 1;
        }
      }

      if (this._BouncingNo > MAX_BOUNCES)
      {
        this._SendError(ctx, bounceList);
        return true;
      }

      // False means a retry is pending and the attachment files are still needed.
      return false;
    }
    #endregion

    #region _ProceedToSend
    private Bouncing[] _ProceedToSend(RenviNex.ContexteReplicateur ctx, bool cleanupOnSuccess, bool cleanupOnError)
    {
      System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<System.String>> schemedRecps = new System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<System.String>>();
      System.Collections.Generic.List<Bouncing> bounceList = new System.Collections.Generic.List<Bouncing>();

      System.String scheme;

      using (ctx.Logs.Do("Envoi par message universel"))
      {
        ctx.Logs.DoStep("initialisation");
        // Recipients are grouped by scheme; a recipient whose scheme cannot be read becomes a
        // bounce with no retry and does not stop the others.
        foreach (System.String recipient in this._MsgBaseElements.Recipients)
        {
          try
          {
            scheme = RenviNex.Utilitaire.IMessage.UMessageModele.GetScheme(recipient);
            if (!schemedRecps.ContainsKey(scheme)) schemedRecps.Add(scheme, new System.Collections.Generic.List<System.String>());
            schemedRecps[scheme].Add(recipient);
          }
          catch (System.Exception ex)
          {
            bounceList.Add(new Bouncing(ex, recipient, false));
          }
        }

        // processing handlers
        ctx.Logs.DoStep("envoi");
        foreach (var scheme_kvp in schemedRecps)
        {
          try
          {
            // Each scheme gets one handler call with all its recipients, and the handler may
            // append its own bounces, including ones marked for retry, to the shared list.
            var handler = RenviNex.Utilitaire.IMessage.UMessageModele.GetSchemeHandler(scheme_kvp.Key) as UMessageProcessor;
            if (handler != null)
            {
              using ( ctx.Logs.Do("Envoi par {0}", scheme_kvp.Key) )
                handler.Process(ctx, this, scheme_kvp.Value, bounceList);
            }
            else
            {
              throw new NotSupportedException(LoadResources.LoadPack.StringFormat("Le système d'envoi de message ne sait pas gérer les adresses de type {0}", scheme_kvp.Key));
            }
          }
          catch (NotSupportedException ex) // no Handler for this schemed-adress
          {
            // A missing handler, or any failure thrown by a handler, bounces all recipients of
            // that scheme without retry, and the loop goes on with the next scheme.
            bounceList.Add(new Bouncing(ex, scheme_kvp.Value.ToArray(), false));
          }
          catch (Exception ex)
          {
            bounceList.Add(new Bouncing(ex, scheme_kvp.Value.ToArray(), false));
          }
        }

        #region DbSave sent message
        // Only user messages on their first attempt are stored in sent items, so retries do not
        // store duplicates.
        if (!(this._SystemName != null && this._SystemName != ""))
        {// dont store sent message in the case of system sent message
          if (this._BouncingNo == 0)
          { // Save the message in sent item
            using (ctx.Logs.Do("Stockage du message dans éléments envoyés"))
            {
              try
              {

                MetierMsg msg = new MetierMsg(this._SenderName, this.Subject);
                // When both bodies are present they are joined as the big body, two line breaks,
                // then the small body.
                if (this.SmallBody != "" && this.BigBody != "")
                {
                  msg.MessageBody = this.BigBody + "<br/><br/>" + this.SmallBody;
                }
                else if (this.BigBody != "")
                {
                  msg.MessageBody = this.BigBody;
                }
                else
                {
                  msg.MessageBody = this.SmallBody;
                }
                msg.AddDestinataires(this._MsgBaseElements.GetRecipients());
                msg.StoreSent(ctx, false);
              }
              catch (System.Exception ex)
              {
                // A failure to store the sent item is only logged and does not turn into a bounce.
                ctx.Logs.Warning(ex);
              }
            }
          }
        }
        #endregion
      }

      if (bounceList.Count > 0)
      {
        System.Collections.Generic.List<Bouncing> errorBounces = new System.Collections.Generic.List<Bouncing>();
        System.Collections.Generic.List<Bouncing> bounces = new System.Collections.Generic.List<Bouncing>();

        // filtrage des message sans retour (erreur) et en erreur temporaire
        foreach (Bouncing one_bounce in bounceList)
        {
          // Bounces marked for retry get a "temporary problem" notice; all others get a final
          // error notice.
          if (one_bounce.Retry)
            bounces.Add(one_bounce);
          else
            errorBounces.Add(one_bounce);
        }
        if (bounces.Count > 0)
          _SendBounceNotice(ctx, bounces);

        if (errorBounces.Count > 0)
          _SendError(ctx, errorBounces);

        // From here on only retry bounces are kept; the final failures have already been reported.
        bounceList = bounces;
      }

      // Attachment files are removed on full success when cleanupOnSuccess is set, or when retry
      // bounces remain and cleanupOnError is set.
      if ((cleanupOnSuccess && bounceList.Count == 0) || (cleanupOnError && bounceList.Count > 0))
        this.Cleanup(ctx.Daemon);
      return bounceList.ToArray();
    }
    #endregion
    #region Cleanup
    public void Cleanup(RenviNex.ReplicationDaemon parentDaemon)
    {
      if (this._Attachments != null)
      {
        foreach (RenviNex.Utilitaire.IMessage.UMessageAttachment attachment in this._Attachments)
        {
          // DataFilename is relative, so it is joined to the zone path with exactly one separator,
          // trimming a trailing one first; files that do not exist are skipped.
          System.String fileTodelete = parentDaemon.Config.ZonePath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + attachment.DataFilename;
          if (System.IO.File.Exists(fileTodelete))
          {
            System.IO.File.Delete(fileTodelete);
          }
        }
      }
    }
    #endregion
    #region Run
    public override void Run(TemplateObjet.ProgressTraitment workingTraitment, NetworkLayer.Comm.VNWDaemon parentDaemon, DateTime ExecutionDate)
    {
      RenviNex.ReplicationDaemon sender = parentDaemon as RenviNex.ReplicationDaemon;

      using (RenviNex.ContexteReplicateur ctx = sender.CreateContext(workingTraitment))
      {
        // Cleanup on error is off here because SendBounces decides it: files are deleted only when
        // nothing is left to retry or the retry limit is reached.
        if (this.SendBounces(ctx, _ProceedToSend(ctx, true, false)))
          this.Cleanup(sender);
      }
    }
    #endregion

    #region BaliseGetValueEvent

    /// <summary>
    /// Passed to BaliseGetValue handlers for placeholder names that are not built in; a handler
    /// sets Value, and a null Value leaves the placeholder untouched.
    /// </summary>
    public class BaliseGetValueEventArgs
    {
      public readonly String BaliseName;

      public String Value;

      internal BaliseGetValueEventArgs(String baliseName)
      {
        this.BaliseName = baliseName;
      }
    }

    /// <summary>
    /// Handlers receive the lower-cased and trimmed placeholder name.
    /// </summary>
    public delegate void BaliseGetValueEventHandler(BaliseGetValueEventArgs balise);

    public event BaliseGetValueEventHandler BaliseGetValue;
    #endregion

    #region ResolveBalises
    private string ResolveBalises(RenviNex.ContexteMetier ctx, String text)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(text);
      // A placeholder is a name of letters, digits, "_" or "-" inside single braces, such as
      // "{y}".
      System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"\{(?<balise>[a-zA-Z0-9_-]+)\}", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
      foreach (System.Text.RegularExpressions.Match m in rgx.Matches(text))
      {
        // Names are lower-cased and trimmed for lookup, so "{Y}" and "{y}" both give the year.
        BaliseGetValueEventArgs e = new BaliseGetValueEventArgs(m.Groups["balise"].Value.ToLower().Trim());
        if (e.Value == null)
        {
          // All date and time values use local time; numbers are padded to two digits, for example
          // month 3 becomes "03", and "ja" pads the day of the year to three digits, for example
          // "045".
          DateTime now = DateTime.Now;
          switch (e.BaliseName)
          {
            case "licence":
              e.Value = ctx.UserParams.Licence.LicenceID;
              break;
            case "licence-name":
              e.Value = ctx.UserParams.Licence.Name;
              break;
            case "y":
              e.Value = now.Year.ToString();
              break;
            case "y2":
              // Keeps the year from its third character on, so a four-digit year gives its last
              // two digits.
              e.Value = now.Year.ToString().Substring(2);
              break;
            case "m":
              e.Value = String.Format("{0:00}", now.Month);
              break;
            case "d":
              e.Value = String.Format("{0:00}", now.Day);
              break;
            case "j":
              // The day of the week is numbered from Sunday as 0, so Sunday becomes "00".
              e.Value = String.Format("{0:00}", (int)now.DayOfWeek);
              break;
            case "ja":
              e.Value = String.Format("{0:000}", now.DayOfYear);
              break;
            case "h":
              e.Value = String.Format("{0:00}", now.Hour);
              break;
            case "i":
              e.Value = String.Format("{0:00}", now.Minute);
              break;
            case "s":
              e.Value = String.Format("{0:00}", now.Second);
              break;
            default:
              // Any other name is passed to BaliseGetValue handlers; without a subscriber it stays
              // unresolved.
              if (this.BaliseGetValue != null)
              {
                this.BaliseGetValue(e);
              }
              break;
          }
        }

        if (e.Value != null)
        {
          // Replaces every occurrence written in the original case, so a placeholder repeated in
          // the text is filled in everywhere after its first match.
          sb.Replace("{" + m.Groups["balise"].Value + "}", e.Value);
        }
      }
      return sb.ToString();
    }
    #endregion
    #region ConvertMsg

    public static string ConvertHtmlMsg(string message)
    {
      // Every tag between angle brackets is removed, line breaks and paragraph ends included, and
      // HTML entities are decoded afterwards; for example "<p>A &amp; B</p><br/>" becomes "A & B".
      System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"(\<[^\>]+\>)", System.Text.RegularExpressions.RegexOptions.Compiled);
      message = rgx.Replace(message, delegate(System.Text.RegularExpressions.Match match) {
        string baliseFull = match.Groups[0].Value;
        if(baliseFull == "<br>" || baliseFull == "<br/>" )
          return "";
        if(baliseFull == "</p>")
          return "";
        return "";
      });

      return System.Web.HttpUtility.HtmlDecode(message);
    }

    #endregion

    #region Bouncing subclass
    public class Bouncing
    {
      #region .ctor
      /// <summary>
      /// Only the exception's message is kept; Retry decides whether _ProceedToSend sends a bounce
      /// notice and keeps the bounce for requeueing, or sends a final error.
      /// </summary>
      public Bouncing(Exception ex, String[] recipients, bool retry)
      {
        this.Address = recipients;
        this.Error = ex.Message;
        this.Retry = retry;
      }
      /// <summary>
      /// Wraps a single recipient in a one-element array.
      /// </summary>
      public Bouncing(Exception ex, String recipient, bool retry) : this(ex, new String[]{recipient}, retry) {}
      #endregion
      public bool Retry;
      public System.String[] Address = new String[0];
      public System.String Error = "";
    }
    #endregion

   
    #region Attchment
    /// <summary>
    /// Name and value pair used by AddAttachment to replace "{Name}" in attachment names, with the
    /// name matched in exact case.
    /// </summary>
    public class Balise
    {
      public Balise(string name, string value)
      {
        this.Name = name;
        this.Value = value;
      }
      public readonly string Name;
      public readonly string Value;
    }
    #endregion

    #region Xml Serialization Constructor
    // Constructeur pour la sérialisation XML => Interdit d'instantier avec le mot clé new!
    public UMessage() { }
    #endregion

    public UMessage(RenviNex.Utilitaire.IMessage.UMessageModele templateMsg)
    {
      // Deep-copies the template through XML, so later edits to this message do not change the
      // template.
      this._MsgBaseElements = (RenviNex.Utilitaire.IMessage.UMessageModele)TemplateObjet.SerializableXml<RenviNex.Utilitaire.IMessage.UMessageModele>.LoadFromXML(templateMsg.ToXml());
    }

  }
}
