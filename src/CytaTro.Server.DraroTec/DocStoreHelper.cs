using System;
using System.Globalization;
using System.Linq;

using CytaTro.Utils;

using RoyalDocumentLibrary;
using RoyalDocumentLibrary.Utils;

namespace CytaTro.Server.DraroTec
{
  /// <summary>
  ///   This is a helper class to ease the usage of the RoyalDocStore (management feature).
  ///   It would be relatively painfull to get all possible information out of DraroTecEventArgs argument as need for error handling.
  ///   What is more inconvenient as the program, which uses the DocStoreHelper may only be interested of a result.
  /// </summary>
  public class DocStoreHelper
  {
    #region --- Constructor ---

    /// <summary>
    /// This is a helper class to ease the usage of the RoyalDocStore (management feature).
    /// </summary>
    /// <param name="store">The RoyalStore instance that should be used to connect to the management endpoint.</param>
    public DocStoreHelper(RoyalStore store)
      : this(store, NoopReplacementTokenResolver.Instance)
    {
    }

    /// <summary>
    /// This is a helper class to ease the usage of the RoyalDocStore (management feature).
    /// </summary>
    /// <param name="store">The RoyalStore instance that should be used to connect to the management endpoint.</param>
    /// <param name="tokenResolver">
    /// The tokenResolver holds information how to deal with template tokens - by default no replacement of tokens is done.
    /// </param>
    public DocStoreHelper(RoyalStore store, IReplacementTokenResolver tokenResolver)
    {
      // The store is only used to look up the endpoint when a load is retried after an MFA code
      // request.
      this.store = store;
      this.tokenResolver = tokenResolver;
    }

    #endregion

    /// <summary>
    /// The delegate of the DocStoreHelper's DocumentListReceived and DocumentContentReceived events. 
    /// Also send if MFA credentials are required...
    /// </summary>
    public delegate void DocStoreHelperEventHandler(object sender, DocStoreEventArgs e);

    /// <summary>
    /// Event sent when a list of saved documents is received.
    /// </summary>
    public event DocStoreHelperEventHandler DocumentListReceived;

    /// <summary>
    /// Event sent when document content is received.
    /// </summary>
    public event DocStoreHelperEventHandler DocumentContentReceived;

    /// <summary>
    /// Event sent if MFA credentials are required - e.g. during opening documents.
    /// </summary>
    public event DocStoreHelperEventHandler DocumentMfaCodeRequired;

    /// <summary>
    /// The RoyalStore instance used for RoyalDocStore requests.
    /// </summary>
    private RoyalStore store;

    private readonly IReplacementTokenResolver tokenResolver;

    /// <summary>
    /// DraroTec module name.
    /// </summary>
    private const string DraroTecModuleName = "DraroTec.ManagementEndpoint.Module.RoyalDocumentStore";

    /// <summary>
    /// Command to request a list of availabe stored documents.
    /// </summary>
    private const string GetDocumentListCommand = "GetDocumentList";

    /// <summary>
    /// Command to request the content of a (previous saved) document.
    /// </summary>
    private const string LoadDocumentCommand = "LoadDocument";

    /// <summary>
    /// Command to save a document.
    /// </summary>
    private const string SaveDocumentCommand = "SaveDocument";

    /// <summary>
    /// Starts as Guid.Empty and is set once a list connection finishes. List responses are only
    /// forwarded when their Guid matches this value.
    /// </summary>
    public Guid GetDocumentListRequestId { get; set; } = Guid.Empty;

    /// <summary>
    /// Start request to get a list of available documents (the document names, owners, ids...).
    /// </summary>
    /// <param name="mgmtEp">Management endpoint</param>
    public void GetDocumentList(RoyalManagementEndpoint mgmtEp, ExecutionMode executionMode = ExecutionMode.Async)
    {
      // A null endpoint returns silently, and no DocumentListReceived event is raised.
      if (mgmtEp == null)
      {
        return;
      }

      ManagementConnectionHelper helper = new ManagementConnectionHelper(DraroTecModuleName, mgmtEp.GetDraroTec(false, ""), tokenResolver, null, "");
      helper.UseStore(mgmtEp);
      helper.ConnectionFinished += On_GetDocumentList_ConnectionFinished;
      helper.MgmtResponseReceived += On_MgmtResponseReceived;

      SerializableDictionary<string, string> arguments = new SerializableDictionary<string, string>();
      // bool.ToString() sends "True" or "False".
      arguments.Add(StoreArgumentKeys.Authentication.UseMfa, mgmtEp.UseMfa.ToString());
      helper.ExecuteCommand(GetDocumentListCommand, arguments, 0L, 0L, false, false, "", 0, executionMode);
    }

    public void OpenDocument(RoyalManagementEndpoint mgmtEp, string documentName, string documentOwner, string executionId = "", ExecutionMode executionMode = ExecutionMode.Async)
    {
      ManagementConnectionHelper helper = new ManagementConnectionHelper(DraroTecModuleName, mgmtEp.GetDraroTec(false, ""), tokenResolver, null, "");
      helper.UseStore(mgmtEp);
      helper.MgmtResponseReceived += On_MgmtDocumentEventReceived;

      SerializableDictionary<string, string> arguments = new SerializableDictionary<string, string>();
      arguments.Add(StoreArgumentKeys.DocStore.DocumentName, documentName);
      arguments.Add(StoreArgumentKeys.DocStore.DocumentOwner, documentOwner);
      arguments.Add(StoreArgumentKeys.Authentication.UseMfa, mgmtEp.UseMfa.ToString());
      arguments.Add(StoreArgumentKeys.DocStore.ExecutionID, executionId);

      helper.ExecuteCommand(LoadDocumentCommand, arguments, 0L, 0L, false, false, "", 0, executionMode);
    }
    public void SaveDocument(RoyalManagementEndpoint mgmtEp, string documentName, string documentOwner, RoyalDocument document, ExecutionMode executionMode = ExecutionMode.Async)
    {
      ManagementConnectionHelper helper = new ManagementConnectionHelper(DraroTecModuleName, mgmtEp.GetDraroTec(false, ""), tokenResolver, null, "");
      helper.UseStore(mgmtEp);
      helper.MgmtResponseReceived += On_MgmtDocumentEventReceived;

      // Serialize the document as streamingDocument to save the content to the server.
      StreamingDocument streamingDocument = new StreamingDocument(document);
      

      SerializableDictionary<string, string> arguments = new SerializableDictionary<string, string>();
      arguments.Add(StoreArgumentKeys.DocStore.DocumentJson, JsonHelper.SerializeObject(streamingDocument));
      arguments.Add(StoreArgumentKeys.DocStore.DocumentName, documentName);
      arguments.Add(StoreArgumentKeys.DocStore.DocumentOwner, documentOwner);
      // The execution id comes from the document itself, not from a parameter.
      arguments.Add(StoreArgumentKeys.DocStore.ExecutionID, document.ExecutionId);
      arguments.Add(StoreArgumentKeys.Authentication.UseMfa, mgmtEp.UseMfa.ToString());
      // Sent as "True" or "False" so the server can record whether validation found warnings.
      arguments.Add(StoreArgumentKeys.DocStore.WithWarnings, streamingDocument.HasValidationWarnings(document, ProgressTypes.Validation, true).ToString());


      helper.ExecuteCommand(SaveDocumentCommand, arguments, 0L, 0L, false, false, "", 0, executionMode);
    }

    /// <summary>
    /// Event handler for the finished document list connection.
    /// Remembers the id of the latest document list request.
    /// </summary>
    /// <param name="sender">ManagementConnectionHelper</param>
    /// <param name="e">Arguments</param>
    private void On_GetDocumentList_ConnectionFinished(object sender, DraroTecEventArgs e)
    {
      // This overwrites the id on every finished list connection, so an earlier request's response
      // no longer passes the id check in On_MgmtResponseReceived.
      GetDocumentListRequestId = e.Request.Guid;
    }

    /// <summary>
    /// Event handler for RoyalManagementEndpoint request.
    /// </summary>
    /// <param name="sender">Instance of the calling object.</param>
    /// <param name="e">DraroTecEventArgs, including the request and the response.</param>
    private void On_MgmtResponseReceived(object sender, DraroTecEventArgs e)
    {
      ManagementConnectionHelper helper = sender as ManagementConnectionHelper;
      if (helper == null)
      {
        return;
      }
      // Each ManagementConnectionHelper serves exactly one request. Its handlers are removed
      // before disposing so a later response on it cannot reach this instance.
      helper.ConnectionFinished -= On_GetDocumentList_ConnectionFinished;
      helper.MgmtResponseReceived -= On_MgmtResponseReceived;

      helper.Dispose();

      // Only the response to the most recently recorded document list request is reported. Any
      // other response is dropped without raising an event. The helper is still unsubscribed and
      // disposed above, so a dropped response releases its connection too.
      if (this.GetDocumentListRequestId != e.Response.Guid)
        return;

      DocStoreEventArgs args = new DocStoreEventArgs(e.Response);

      if (e.Request.Command == DocStoreAction.Load)
      {
        args.Action = DocStoreAction.Action.Load;
      }
      else if (e.Request.Command == DocStoreAction.Save)
      { 
        args.Action = DocStoreAction.Action.Save;
      }

      // Check for server error/state.
      if (e.Response.State == ResponseStates.State_ModuleMissingError)
      {
        args.Error = new DocStoreException("Module not available.", true);
        if (DocumentListReceived != null)
        {
          DocumentListReceived(this, args);
        }
        return;
      }
      else if (e.Response.State != ResponseStates.State_Ok)
      {
        // If the server gave no exception information, the message falls back to the numeric
        // response state.
        DraroTecException serverException = e?.Response?.ExceptionInformation?.ToDraroTecException();
        args.Error = serverException == null ? new DocStoreException("Server reported error. Response state = " + e.Response.State) : new DocStoreException(serverException.Message, false, serverException);
        if (DocumentListReceived != null)
        {
          DocumentListReceived(this, args);
        }
        return;
      }

      try
      {
        RUDataTable documentTable = e.Response.Arguments.ElementAt(0).Value.Table;
        // An empty table is reported as an error rather than as an empty entry list.
        if (documentTable.Rows.Count == 0)
        {
          args.Error = new DocStoreException("No documents saved with connection's account", true);
          if (DocumentListReceived != null)
          {
            DocumentListReceived(this, args);
          }
          return;
        }

        // A missing or malformed MfaSession argument throws before any entry is added.
        Guid mfaSession = Guid.Parse(e.Request.Arguments[StoreArgumentKeys.Authentication.MfaSession]);

        foreach (RUDataRow row in documentTable.Rows)
        {
          // Column 3 may arrive either as a DateTime or as text. Text is parsed with the invariant
          // culture so the result does not depend on the client's locale.
          DateTime dateTime = row.Row[3] is DateTime ? (DateTime)row.Row[3] : DateTime.Parse(row.Row[3].ToString(), CultureInfo.InvariantCulture);

          args.Entries.Add(new DocStoreEntry()
          {
            DocumentId = Guid.Parse(row.Row[0].ToString()),
            OriginalName = row.Row[1].ToString(),
            DocumentOwner = row.Row[2].ToString(),
            DocumentModified = dateTime,
            MfaSession = mfaSession
          });
        }

        if (DocumentListReceived != null)
        {
          DocumentListReceived(this, args);
        }
      }
      catch (Exception exception)
      {
        // If a later row fails to parse, the entries already added stay in args alongside the
        // error.
        args.Error = new DocStoreException(exception.Message, false, exception);
        if (DocumentListReceived != null)
        {
          DocumentListReceived(this, args);
        }
        return;
      }
    }

    /// <summary>
    /// Event handler for RoyalManagementEndpoint load and save document requests.
    /// </summary>
    /// <param name="sender">ManagementConnectionHelper instance - used to clean up.</param>
    /// <param name="e">Document information.</param>
    private void On_MgmtDocumentEventReceived(object sender, DraroTecEventArgs e)
    {
      ManagementConnectionHelper helper = sender as ManagementConnectionHelper;
      if (helper == null)
      {
        return;
      }
      helper.MgmtResponseReceived -= On_MgmtDocumentEventReceived;
      helper.Dispose();

      DocStoreAction.Action action = DocStoreAction.Action.Unknown;

      DocStoreEventArgs args = new DocStoreEventArgs(e.Response);

      if (e.Request.Command == DocStoreAction.Load)
      {
        args.Action = DocStoreAction.Action.Load;
        action = DocStoreAction.Action.Load;
      }
      else if (e.Request.Command == DocStoreAction.Save)
      {
        args.Action = DocStoreAction.Action.Save;
        action = DocStoreAction.Action.Save;
      }
      else
      {
        // This throw is outside the try block, so it reaches whoever raised MgmtResponseReceived
        // and no DocumentContentReceived event is fired. The helper has already been disposed at
        // this point.
        throw new DocStoreException("Invalid command. Action: " + e.Request.Command);
      }

      // Check for server error/state.
      if (e.Response.State == ResponseStates.State_ModuleMissingError)
      {
        args.Error = new DocStoreException("Module not available.", true);
        if (DocumentContentReceived != null)
        {
          DocumentContentReceived(this, args);
        }
        return;
      }
      else if (e.Response.State != ResponseStates.State_Ok)
      {
        DraroTecException serverException = e?.Response?.ExceptionInformation?.ToDraroTecException();
        args.Error = serverException == null ? new DocStoreException("Server reported error. Response state = " + e.Response.State) : new DocStoreException(serverException.Message, false, serverException);
        if (DocumentContentReceived != null)
        {
          DocumentContentReceived(this, args);
        }
        return;
      }

      try
      {
        Guid userId = Guid.Parse(e.Request.Arguments[StoreArgumentKeys.DocStore.UserId]);
        Guid serverId = Guid.Parse(e.Request.Arguments[StoreArgumentKeys.DocStore.ServerId]);
        string useMfaString = e.Request.Arguments[StoreArgumentKeys.Authentication.UseMfa];

        MfaResult mfaResult = new MfaResult(e.Response.Arguments.ElementAt(0).Value, useMfaString);
        bool withWarnings = true;
        // A missing or unparseable WithWarnings value counts as true.
        if (bool.TryParse(e.Response.Arguments.ElementAt(0).Value[StoreArgumentKeys.DocStore.WithWarnings] as string, out bool parsedWarnings))
        {
          withWarnings = parsedWarnings;
        }
        args.MfaContext = mfaResult;

        // MFA return codes are only acted on for loads; for saves the code is kept in MfaContext
        // but otherwise ignored.
        if (args.Action == DocStoreAction.Action.Load && mfaResult.ReturnCode != MfaReturnCode.NotAvailable)
        {
          switch (mfaResult.ReturnCode)
          {
            case MfaReturnCode.NoOrWrongMfaCodeProvided:
              if (DocumentMfaCodeRequired != null)
              {
                DocumentMfaCodeRequired(this, args);
              }
              // Cancel starts false, so unless a DocumentMfaCodeRequired handler sets it, the load
              // is sent again. The retry uses the default Async mode and the same execution id,
              // and its result arrives through the new request rather than this call.
              if (args.MfaContext.Cancel == false)
              {
                // The endpoint for the retry is looked up by the user id from the original request
                // arguments, so that id must resolve to a RoyalManagementEndpoint in the store.
                RoyalManagementEndpoint mgmtEp = store.GetObject(userId, ObjectScopes.Server_UserOption) as RoyalManagementEndpoint;
                if (mgmtEp == null)
                {
                  throw new DocStoreException("Unable to retrieve management endpoint for online request.");
                }
                OpenDocument(mgmtEp, e.Request.Arguments[StoreArgumentKeys.DocStore.DocumentName], e.Request.Arguments[StoreArgumentKeys.DocStore.DocumentOwner], executionId: args.ExecutionId);
                return;
              }
              else
              {
                if (DocumentContentReceived != null)
                {
                  DocumentContentReceived(this, args);
                }
                return;
              }
            // These throws stay inside the try block, so they end up in the catch and are reported
            // through DocumentContentReceived.
            case MfaReturnCode.ConfigureMfaProviderIsNotSupportedAnymore:
              throw new DocStoreException("The configured MFA provider is not supported anymore.");
            case MfaReturnCode.MfaConfigurationRequiredForUser:
              throw new DocStoreException("MFA configuration is required for the user.");
            case MfaReturnCode.MfaDeny:
              throw new DocStoreException("MFA request denied (" + (mfaResult.AdditionalInformation ?? "no details") + ").");
          }
        }

        // No state errors, read received arguments - return values.
        RUDataTable documentTable = e.Response.Arguments.ElementAt(0).Value.Table;


        // Only the first row is read, with columns 0 id, 1 name, 2 RDL data and 3 modified time.
        // An empty table throws and is reported by the catch. MfaSession here holds the request's
        // user id.
        args.Entries.Add(new DocStoreEntry()
        {
          DocumentId = Guid.Parse(documentTable.Rows[0][0].ToString()),
          OriginalName = documentTable.Rows[0][1].ToString(),
          RdlData = documentTable.Rows[0][2].ToString(),
          DocumentModified = DateTime.Parse(documentTable.Rows[0][3].ToString()),
          MfaSession = userId,
          Action = action,
          WithWarnings = withWarnings
        });


        if (DocumentContentReceived != null)
        {
          DocumentContentReceived(this, args);
        }
      }
      catch (Exception exception)
      {
        // The caught exception is not attached as the inner exception here, unlike in the list
        // handler. Only its message and the action are kept.
        args.Error = new DocStoreException(exception.Message, false) { Action = action };
        if (DocumentContentReceived != null)
        {
          DocumentContentReceived(this, args);
        }
      }
    }
  }

  /// <summary>
  /// Holds the MFA outcome parsed from a load or save response. Handlers of DocumentMfaCodeRequired
  /// set Cancel to stop the automatic retry of a load.
  /// </summary>
  public class MfaResult
  {
    public string DocumentName { get; private set; }
    public MfaReturnCode ReturnCode { get; private set; }
    public MfaProvider Provider { get; private set; }
    public string AdditionalInformation { get; set; }
    public bool Cancel { get; set; }

    public MfaResult()
    {
    }

    public MfaResult(RUDataSet dataset, string useMfaString)
    {
      // A missing key or a non-string value gives null, which leaves the provider as NotAvailable.
      string mfaString = dataset[StoreArgumentKeys.Mfa.Provider] as string;
      MfaProvider provider = MfaProvider.NotAvailable;
      if (mfaString != null)
      {
        // Enum.TryParse sets the out value to the enum default on failure, so NotAvailable must be
        // assigned again explicitly.
        if (Enum.TryParse(mfaString, out provider) == false)
        {
          provider = MfaProvider.NotAvailable;
        }
      }
      Provider = provider;

      string resultCodeString = dataset[StoreArgumentKeys.Mfa.ReturnCode] as string;
      MfaReturnCode returnCode = MfaReturnCode.NotAvailable;
      if (resultCodeString != null)
      {
        if (Enum.TryParse(resultCodeString, out returnCode) == false)
        {
          returnCode = MfaReturnCode.NotAvailable;
        }
      }
      ReturnCode = returnCode;
      DocumentName = dataset[StoreArgumentKeys.DocStore.DocumentName] as string;
      // AdditionalInformation starts out as the request's UseMfa text. The MfaDeny message shows
      // it unless a handler has replaced it.
      AdditionalInformation = useMfaString;
    }
  }
}
