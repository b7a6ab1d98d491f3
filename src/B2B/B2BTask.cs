/*
 * Models a stored B2B task with three child collections (values, logs and links) that are created
 * or loaded together with it. The static New overloads build unsaved tasks through CreateCriteria,
 * one of them from an XML task document. The Get overloads load saved tasks through FetchCriteria,
 * either directly when running on the server or through the data portal. Process turns the
 * configured method name into a type and a method, scans DLL files for that type, invokes the
 * method with this task, and then records DONE or ERROR through UpdateTaskState. Update writes the
 * task row, copies the returned values back, and then saves the child collections;
 * DataPortalUpdate wraps all of this in a transaction scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Validation;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Components;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX;
using BRATEREX.Library.B2B;

namespace VELVITO.Library.B2B
{
  /// <summary>
  /// Most properties have no public setter and are filled only through LoadProperty in Create,
  /// Fetch, Update or the Update* helpers.
  /// </summary>
  [Serializable]
  public sealed class B2BTask : BusinessBase<B2BTask>, IB2BTask
  {
    #region Attributes

    /// <summary>
    /// Not serialized, so a deserialized copy starts with null here and the Parameters getter
    /// creates a new, empty dictionary for it.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, object> _parameters = null;

    /// <summary>
    /// Not serialized; Process reads it after the invoked method returns to decide whether DONE may
    /// be recorded.
    /// </summary>
    [NonSerialized]
    private bool _keepProcessTaskState = false;

    #endregion

    #region Business Properties and Methods

    /// <summary>
    /// Shared by all instances in the process and decremented in Create, so unsaved tasks get
    /// distinct temporary keys -1, -2, -3 and so on.
    /// </summary>
    private static int _lastNewIDB2BTask = 0;

    /// <summary>
    /// This is the key property; it has no setter, so only Create and the data-access code can
    /// assign it.
    /// </summary>
    private static readonly IPropertyInfo<int> IDB2BTaskProperty = RegisterProperty<int>(p => p.IDB2BTask, new PropertyMetadata.Key());
    public int IDB2BTask
    {
      get { return ReadProperty(IDB2BTaskProperty); }
    }

    private static readonly IPropertyInfo<int> IDB2BMethodProperty = RegisterProperty<int>(p => p.IDB2BMethod, VECTON.Library.Properties.Resources.B2BTask_IDB2BMethod, new PropertyMetadata.Update(false));
    public int IDB2BMethod
    {
      get { return ReadProperty(IDB2BMethodProperty); }
    }

    private static readonly IPropertyInfo<int> IDB2BTypeProperty = RegisterProperty<int>(p => p.IDB2BType, VECTON.Library.Properties.Resources.B2BTask_IDB2BType, new PropertyMetadata.Update(false));
    public int IDB2BType
    {
      get { return ReadProperty(IDB2BTypeProperty); }
    }

    /// <summary>
    /// Its metadata leaves it out of the generic insert and update. Update adds it to the data map
    /// explicitly instead, and UpdateTaskState persists changes to it directly.
    /// </summary>
    private static readonly IPropertyInfo<int> IDB2BTaskStateProperty = RegisterProperty<int>(p => p.IDB2BTaskState, VECTON.Library.Properties.Resources.B2BTask_IDB2BTaskState, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDB2BTaskState
    {
      get { return ReadProperty(IDB2BTaskStateProperty); }
    }

    private static readonly IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, VECTON.Library.Properties.Resources.B2BTask_IDUserCreate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDUserCreate
    {
      get { return ReadProperty(IDUserCreateProperty); }
    }

    /// <summary>
    /// Fetch fills this from FetchCriteria.IDUser, which is int.MinValue when Get is called without
    /// a user.
    /// </summary>
    private static readonly IPropertyInfo<int> IDUserModifyProperty = RegisterProperty<int>(p => p.IDUserModify, VECTON.Library.Properties.Resources.B2BTask_IDUserModify, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDUserModify
    {
      get { return ReadProperty(IDUserModifyProperty); }
    }

    /// <summary>
    /// This carries no resource caption and Fetch/Insert/Update(false) metadata, so it is never
    /// loaded from the row. Create sets it from the criteria, and Update uses it, unless it is
    /// int.MinValue, as the user for the save.
    /// </summary>
    private static readonly IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDUser
    {
      get { return ReadProperty(IDUserProperty); }
    }

    /// <summary>
    /// int.MinValue means no executive method is set; B2BMethodName checks for that value.
    /// </summary>
    private static readonly IPropertyInfo<int> IDB2BMethodExecutiveProperty = RegisterProperty<int>(p => p.IDB2BMethodExecutive, VECTON.Library.Properties.Resources.B2BTask_IDB2BMethodExecutive, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int IDB2BMethodExecutive
    {
      get { return ReadProperty(IDB2BMethodExecutiveProperty); }
    }

    /// <summary>
    /// ReportError only runs when this is set to something other than int.MinValue.
    /// </summary>
    private static readonly IPropertyInfo<int> IDB2BJobProperty = RegisterProperty<int>(p => p.IDB2BJob, VECTON.Library.Properties.Resources.B2BTask_IDB2BJob);
    public int IDB2BJob
    {
      get { return ReadProperty(IDB2BJobProperty); }
      set { SetProperty(IDB2BJobProperty, value); }
    }

    private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner, VECTON.Library.Properties.Resources.B2BTask_IDOwner);
    public int IDOwner
    {
      get { return ReadProperty(IDOwnerProperty); }
      set { SetProperty(IDOwnerProperty, value); }
    }

    private static readonly IPropertyInfo<int> PriorityProperty = RegisterProperty<int>(p => p.Priority, VECTON.Library.Properties.Resources.B2BTask_Priority);
    public int Priority
    {
      get { return ReadProperty(PriorityProperty); }
      set { SetProperty(PriorityProperty, value); }
    }

    private static readonly IPropertyInfo<int> CounterProperty = RegisterProperty<int>(p => p.Counter, VECTON.Library.Properties.Resources.B2BTask_Counter, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public int Counter
    {
      get { return ReadProperty(CounterProperty); }
    }

    private static readonly IPropertyInfo<DateTime> NextRunTimeProperty = RegisterProperty<DateTime>(p => p.NextRunTime, VECTON.Library.Properties.Resources.B2BTask_NextRunTime);
    public DateTime NextRunTime
    {
      get { return ReadProperty(NextRunTimeProperty); }
      set { SetProperty(NextRunTimeProperty, value); }
    }

    private static readonly IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, VECTON.Library.Properties.Resources.B2BTask_CreateTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public DateTime CreateTime
    {
      get { return ReadProperty(CreateTimeProperty); }
    }

    private static readonly IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty<DateTime>(p => p.ModifyTime, VECTON.Library.Properties.Resources.B2BTask_ModifyTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public DateTime ModifyTime
    {
      get { return ReadProperty(ModifyTimeProperty); }
    }

    /// <summary>
    /// Looks up the IDB2BMethod entry in the B2BMethodX dial. If IDB2BMethodExecutive is set and
    /// also found, that entry's code replaces the first one. If neither lookup finds an entry, the
    /// result is an empty string, which makes Process fail and record ERROR.
    /// </summary>
    public string B2BMethodName
    {
      get
      {
        string result = String.Empty;

        // B2B method executive has higher priority and should be used if exists
        IDialEntry de = ToolSupport.GetDial("B2BMethodX").GetEntry("ID", IDB2BMethod);

        if (de != null)
          result = de.Code;

        if (IDB2BMethodExecutive != Int32.MinValue)
        {
          de = ToolSupport.GetDial("B2BMethodX").GetEntry("ID", IDB2BMethodExecutive);
          if (de != null)
            result = de.Code;
        }

        return result;
      }
    }

    private static readonly IPropertyInfo<string> ReplicationKeyProperty = RegisterProperty<string>(p => p.ReplicationKey, VECTON.Library.Properties.Resources.B2BTask_ReplicationKey);
    public string ReplicationKey
    {
      get { return ReadProperty(ReplicationKeyProperty); }
      set { SetProperty(ReplicationKeyProperty, value); }
    }

    private static readonly IPropertyInfo<string> CaptionProperty = RegisterProperty<string>(p => p.Caption, VECTON.Library.Properties.Resources.B2BTask_Caption);
    public string Caption
    {
      get { return ReadProperty(CaptionProperty); }
      set { SetProperty(CaptionProperty, value); }
    }

    private static readonly IPropertyInfo<string> LastErrorProperty = RegisterProperty<string>(p => p.LastError, VECTON.Library.Properties.Resources.B2BTask_LastError);
    public string LastError
    {
      get { return ReadProperty(LastErrorProperty); }
      set
      {
        // The text is converted by ToXmlCharsString before it is stored, so the value read back
        // can differ from the value assigned; AddBusinessRules also caps it at 4000 characters.
        value = AvalancheX.Data.XmlConvert.ToXmlCharsString(value);
        SetProperty(LastErrorProperty, value);
      }
    }

    /// <summary>
    /// This flag is read-only and excluded from insert and update; it gates whether ReportError
    /// creates an error task.
    /// </summary>
    private static readonly IPropertyInfo<bool> ErrorReportEnabledProperty = RegisterProperty<bool>(p => p.ErrorReportEnabled, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
    public bool ErrorReportEnabled
    {
      get
      {
        return ReadProperty(ErrorReportEnabledProperty);
      }
    }

    /// <summary>
    /// Create sets up the child collections empty under the temporary ID and Fetch loads them by
    /// ID. Update saves them after the task row, even when only a child has changed.
    /// </summary>
    private static readonly IPropertyInfo<B2BTaskValueCollection> B2BTaskValueCollectionProperty = RegisterProperty<B2BTaskValueCollection>(p => p.B2BTaskValueCollection);
    public B2BTaskValueCollection B2BTaskValueCollection
    {
      get
      {
        return ReadProperty(B2BTaskValueCollectionProperty);
      }
    }

    private static readonly IPropertyInfo<B2BTaskLogCollection> B2BTaskLogCollectionProperty = RegisterProperty<B2BTaskLogCollection>(p => p.B2BTaskLogCollection);
    public B2BTaskLogCollection B2BTaskLogCollection
    {
      get
      {
        return ReadProperty(B2BTaskLogCollectionProperty);
      }
    }

    private static readonly IPropertyInfo<B2BTaskLinkCollection> B2BTaskLinkCollectionProperty = RegisterProperty<B2BTaskLinkCollection>(p => p.B2BTaskLinkCollection);
    public B2BTaskLinkCollection B2BTaskLinkCollection
    {
      get
      {
        return ReadProperty(B2BTaskLinkCollectionProperty);
      }
    }

    /// <summary>
    /// Contains the raw parameter values of a B2B task without any additional tasks overhead
    /// Clean functional values should be held here for later processing.
    /// </summary>
    public Dictionary<string, object> Parameters
    {
      // Created lazily on the first read, so callers always get a dictionary and never null.
      get
      {
        if (_parameters == null)
        {
          _parameters = new Dictionary<string, object>();
        }

        return _parameters;
      }
    }

    /// <summary>
    /// Set when the B2B task should keep its processing state even after the execution of the B2B method
    /// This property has to be set before executing the "Process" method.
    /// </summary>
    public bool KeepProcessTaskState
    {
      get
      {
        return _keepProcessTaskState;
      }
      set
      {
        _keepProcessTaskState = value;
      }
    }

    /// <summary>
    /// Backup all values of this B2B task to the PREVIOUSVALUES B2B value
    /// This ensures that we can always look back to see what happened.
    /// </summary>
    public void BackupPreviousValues(params String[] initialValueCodes)
    {
      // Every value whose type code is not in initialValueCodes is written as one child element
      // under a single PreviousValues element and then removed. For example, values ID, NOTE and
      // RESULT with initialValueCodes ("ID") produce
      // <PreviousValues><NOTE>…</NOTE><RESULT>…</RESULT></PreviousValues>, leaving only ID and the
      // archive entry. With no codes passed, every value is archived.
      B2BTaskValueCollection values = B2BTaskValueCollection;
      
      // Only the first PREVIOUSVALUES entry counts as the archive; any other entry of that type is
      // archived like an ordinary value.
      B2BTaskValue previousValuesItem = values.FirstOrDefault(i => i.B2BValueType == "PREVIOUSVALUES");

      // select all values that are not initial ones and are not previous values
      B2BTaskValue[] tobeArchivedValues = values
        .Where(i => !initialValueCodes.Contains(i.B2BValueType) && !object.ReferenceEquals(i, previousValuesItem))
        .ToArray();

      // When there is nothing to archive, the else branch removes any existing archive entry, so a
      // stale archive never remains.
      if (tobeArchivedValues.Length > 0)
      {
        StringBuilder sb = new StringBuilder();

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.OmitXmlDeclaration = true;

        using (XmlWriter xmlWriter = XmlWriter.Create(sb, settings))
        {
          xmlWriter.WriteStartElement("PreviousValues");

          // The loop iterates the array snapshot rather than the collection, so calling Remove
          // inside it does not disturb enumeration.
          foreach (B2BTaskValue value in tobeArchivedValues)
          {
            // The value type code becomes the element name, so it must be a valid XML name or
            // XmlWriter throws.
            xmlWriter.WriteStartElement(value.B2BValueType);

            if (value.IsXml())
            {
              // Values that report IsXml are nested as markup; all other values are escaped as
              // text.
              xmlWriter.WriteRaw(value.Value);
            }
            else
            {
              xmlWriter.WriteString(value.Value);
            }

            xmlWriter.WriteEndElement();

            // remove the item from the collection
            values.Remove(value);
          }

          xmlWriter.WriteEndElement();
        }

        // The existing archive was excluded from the snapshot, so its earlier text is overwritten
        // by the new XML rather than merged into it.
        if (previousValuesItem == null)
        {
          // if the previous item does not exist (no archive done previously) 
          values.AddNew("PREVIOUSVALUES", sb.ToString());
        }
        else
        {
          // if the previous item already exists (archived previously) - just pack it in with the following values
          previousValuesItem.Value = sb.ToString();
        }
      }
      else
      {
        // if the item already exists we need to delete it from the collection because there is nothing to archive
        if (previousValuesItem != null)
        {
          values.Remove(previousValuesItem);
        }
      }
    }

    public void Process(bool rethrowError = false)
    {
      // Every exception in this block, including those from the invoked method, ends in the catch.
      // The catch records ERROR with the full exception text, optionally reports it, and rethrows
      // only when rethrowError is true.
      try
      {
        // If the name is empty or has no dot, LastIndexOf returns -1 and Remove throws
        // ArgumentOutOfRangeException, which is handled like any other failure.
        string methodFullName = B2BMethodName;

        // B2BMethodName value would be VECTON.Library.B2B.MassDataUpdate.UpdateService.Execute
        // String to add is "VECTON.Library.B2B.MassDataUpdate" and "Execute"

        // get the class name with its namespace
        string parentlevelName = methodFullName.Remove(methodFullName.LastIndexOf('.'));

        // get the method name itself
        methodFullName = methodFullName.Replace(parentlevelName + ".", "");

        //Invoke the method here
        bool executionSuccessfull = false;

        // first determine the path of DLLs
        string dllsPath = ApplicationContext.ConfigurationManager.GetValue<string>("DLLDirectory");

        // When DLLDirectory is configured, only that folder is scanned. Otherwise the application
        // base directory is scanned, followed by RelativeSearchPath when that path is set.
        bool isDLLDirDefined = !String.IsNullOrEmpty(dllsPath);

        var dllsToLoad = Directory.GetFiles(
          isDLLDirDefined ? dllsPath : AppDomain.CurrentDomain.BaseDirectory, "*.dll")
          .ToList();

        // not found in predefined dll directory, look at relative search path
        if (!isDLLDirDefined && !String.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath))
        {
          dllsToLoad.AddRange(Directory.GetFiles(AppDomain.CurrentDomain.RelativeSearchPath, "*.dll"));
        }

        // Files are checked in listing order; the first assembly that holds a type with the
        // matching full name ends the scan, and later files are never examined.
        foreach (var fileName in dllsToLoad)
        {
          // A file that is not a managed assembly is skipped, as is a ReflectionTypeLoadException
          // from GetTypes.
          Assembly reflectedAssembly;
          try
          {
            // Every scanned DLL is loaded into the current AppDomain, even when it does not
            // contain the wanted type.
            reflectedAssembly = Assembly.LoadFrom(fileName);
          }
          catch (BadImageFormatException)
          {
            // native or otherwise unmanaged file - proceed to the next file
            continue;
          }

          try
          {
            foreach (var typeOfReflectedAssembly in reflectedAssembly.GetTypes())
            {
              if (typeOfReflectedAssembly.FullName == parentlevelName)
              {
                // An instance is created even when the method is static, because Invoke ignores
                // its target for static methods. CreateInstance needs a public parameterless
                // constructor.
                object loadObject = reflectedAssembly.CreateInstance(typeOfReflectedAssembly.FullName);

                if (loadObject == null)
                  throw new Exception("Requested object: " + parentlevelName + " was not found.");
                else
                {
                  // The method must be public and take exactly one B2BTask parameter. Exceptions
                  // thrown inside it reach the outer catch wrapped in TargetInvocationException,
                  // and so do the two "not found" exceptions, since only
                  // ReflectionTypeLoadException is caught locally.
                  MethodInfo mi = typeOfReflectedAssembly.GetMethod(methodFullName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, new Type[] { typeof(B2BTask) }, null);

                  if (mi == null)
                    throw new Exception("Requested method: " + methodFullName + " was not found.");

                  // Invokes the method  
                  mi.Invoke(loadObject, new object[] { this });

                  executionSuccessfull = true;
                  // This break leaves only the type loop; the check after the try leaves the file
                  // loop.
                  break;
                }
              }
            }
          }
          catch (ReflectionTypeLoadException)
          {
            // possibly some native code is also there - proceed to the next file
          }

          if (executionSuccessfull)
            break;
        }

        // This is reached when no scanned assembly defines the type. The message names the method
        // even though it is the type that was missing.
        if (!executionSuccessfull)
          throw new Exception("Requested method: " + methodFullName + " was not found.");

        // if the task state has not been changed inside the B2B method (still processing)
        if (IDB2BTaskState == 3)
        {
          // DONE is recorded only when the state still reads 3 after the call and
          // KeepProcessTaskState is false. A state that the invoked method set through
          // UpdateTaskState is left as it is.
          if (!_keepProcessTaskState)
          {
            UpdateTaskState("DONE");
          }
        }
      }
      catch (Exception ex)
      {
        // If this call or ReportError throws, for example because persistence fails, that
        // exception escapes Process whatever the value of rethrowError.
        UpdateTaskState("ERROR", ex.ToString());

        ReportError(ex);

        if (rethrowError)
          throw ex;
      }
    }

    /// <summary>
    /// Validates the code and resolves it in the B2BTaskStateX dial. It updates the in-memory state
    /// and then writes it at once through B2BTaskStateUpdate, outside Save. For a task that has
    /// never been saved, the ID passed is its negative temporary key.
    /// </summary>
    public void UpdateTaskState(string code, string description = "", bool? createTimeUpdate = null)
    {
      if (code == null)
        throw new ArgumentNullException("code");

      if (code == String.Empty)
        throw new ArgumentException("code");

      IDialEntry de = ToolSupport.GetDial("B2BTaskStateX").GetEntry("Code", code);

      if (de == null)
        throw new ArgumentException(String.Format("Invalid B2BTaskState code: {0}", code));

      int idB2BTaskState = (int)de.Value;

      LoadProperty(IDB2BTaskStateProperty, idB2BTaskState);

      B2BTaskStateUpdate.Execute(ReadProperty(IDB2BTaskProperty), idB2BTaskState, description, createTimeUpdate);
    }

    /// <summary>
    /// Sets the caption in memory and persists it immediately under the current IDB2BTask, without
    /// going through Save.
    /// </summary>
    public void UpdateCaption(string caption)
    {
      LoadProperty<string>(CaptionProperty, caption);

      B2BTaskCaptionUpdate.Execute(ReadProperty(IDB2BTaskProperty), caption);
    }

    /// <summary>
    /// A null argument leaves the in-memory CreateTime unchanged, but null is still passed on to
    /// B2BTaskCreateTimeUpdate.
    /// </summary>
    internal void UpdateCreateTime(DateTime? createTime = null)
    {
      if (createTime != null)
      {
        LoadProperty<DateTime>(CreateTimeProperty, createTime.Value);
      }

      B2BTaskCreateTimeUpdate.Execute(ReadProperty(IDB2BTaskProperty), createTime);
    }

    /// <summary>
    /// Creates and saves a separate task with an ID value holding the job ID and a NOTE holding
    /// this task's ID and the exception text. For example, exception text of 1200 characters is cut
    /// to its first 500.
    /// </summary>
    private void ReportError(Exception error)
    {
      if (ErrorReportEnabled && IDB2BJob != Int32.MinValue)
      {
        B2BTask newError = New(5, 0, "CREATED");
        newError.B2BTaskValueCollection.AddNew("ID", IDB2BJob.ToString());

        String note = error.ToString();

        if (note.Length > 500)
          note = note.Substring(0, 500);

        newError.B2BTaskValueCollection.AddNew("NOTE", String.Format("ID task {0}: {1}", IDB2BTask, note));

        newError.Save();
      }
    }

    /// <summary>
    /// These rules cover required IDs and counters and limit Caption and LastError to 4000
    /// characters each.
    /// </summary>
    protected override void AddBusinessRules()
    {
      ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDB2BTypeProperty));
      ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDB2BMethodProperty));
      ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDB2BTaskStateProperty));
      ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(PriorityProperty));
      ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(CounterProperty));
      ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CaptionProperty, 4000));
      ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(LastErrorProperty, 4000));
    }

    /// <summary>
    /// Missing Task/Method/Code or Task/Type/Code elements, or codes absent from the dials, make
    /// this throw NullReferenceException. The task starts in the default CREATED state with no user
    /// set.
    /// </summary>
    public static B2BTask New(XmlDocument document)
    {
      string methodCode = document["Task"]["Method"]["Code"].InnerText;
      IDialEntry deMethod = ToolSupport.GetDial("B2BMethodX").GetEntry("Code", methodCode);

      string typeCode = document["Task"]["Type"]["Code"].InnerText;
      IDialEntry deType = ToolSupport.GetDial("B2BTypeX").GetEntry("Code", typeCode);

      B2BTask task = B2BTask.New((int)deMethod.Value, (int)deType.Value);

      // The prefix d is bound to the root element's namespace so that the XPath below matches the
      // TaskValue elements in that namespace.
      XmlNamespaceManager manager = new XmlNamespaceManager(document.NameTable);
      manager.AddNamespace("d", document.DocumentElement.NamespaceURI);

      foreach (XmlNode node in document.SelectNodes("/d:Task/d:TaskValues/d:TaskValue", manager))
      {
        B2BTaskValue value = task.B2BTaskValueCollection.AddNew();

        // Each TaskValue needs Code and Value children, and the code must exist in the
        // B2BValueTypeX dial; otherwise a NullReferenceException is thrown.
        string valueTypeCode = node["Code"].InnerText;
        IDialEntry deValueType = ToolSupport.GetDial("B2BValueTypeX").GetEntry("Code", valueTypeCode);
        value.IDB2BValueType = (int)deValueType.Value;
        value.Value = node["Value"].InnerText;
      }

      return task;
    }

    /// <summary>
    /// An empty state code leads Create to use CREATED, and int.MinValue as the user leads Update
    /// to fall back to the current identity.
    /// </summary>
    public static B2BTask New(int idB2BMethod, int idB2BType)
    {
      return New(new CreateCriteria(idB2BMethod, idB2BType));
    }

    public static B2BTask New(int idB2BMethod, int idB2BType, string b2bTaskStateCode)
    {
      return New(new CreateCriteria(idB2BMethod, idB2BType, b2bTaskStateCode));
    }

    public static B2BTask New(int idB2BMethod, int idB2BType, string b2bTaskStateCode, int idUser)
    {
      return New(new CreateCriteria(idB2BMethod, idB2BType, b2bTaskStateCode, idUser));
    }

    private static B2BTask New(CreateCriteria criteria)
    {
      B2BTask result = new B2BTask();
      result.Create(criteria);
      return result;
    }

    /// <summary>
    /// This is the asynchronous form; the fetched task or any error is delivered to the callback.
    /// </summary>
    public static void Get(EventHandler<DataPortalResult<B2BTask>> callback, int idB2BTask)
    {
      DataPortal.BeginFetch<B2BTask>(new FetchCriteria(idB2BTask), callback);
    }

    public static B2BTask Get(int idB2BTask)
    {
      return Get(new FetchCriteria(idB2BTask));
    }

    public static B2BTask Get(int idB2BTask, int idUser)
    {
      return Get(new FetchCriteria(idB2BTask, idUser));
    }

    /// <summary>
    /// On the server, the object is fetched in place; elsewhere the data portal is used, which ends
    /// in DataPortalFetch.
    /// </summary>
    private static B2BTask Get(FetchCriteria criteria)
    {
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
      {
        B2BTask result = new B2BTask();
        result.Fetch(criteria);
        return result;
      }
      else
        return DataPortal.Fetch<B2BTask>(criteria);
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Private, so instances come only from the New and Get factories or from deserialization.
    /// </summary>
    private B2BTask()
    { /* Prevent instantiation*/ }
    #endregion

    #region Serializer constructor

    private B2BTask(System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    { /* Serializer constructor */ }

    #endregion

    #region DataAccess
    /// <summary>
    /// Create object
    /// </summary>
    private void Create(CreateCriteria criteria)
    {
      // The temporary ID is assigned first because the child collections below are created with
      // it. The criteria's IDB2BState fills IDB2BType. A state code that is not in the dial makes
      // the .Value access throw.
      LoadProperty<int>(IDB2BTaskProperty, --_lastNewIDB2BTask);
      LoadProperty<int>(IDB2BMethodProperty, criteria.IDB2BMethod);
      LoadProperty<int>(IDB2BTypeProperty, criteria.IDB2BState);
      LoadProperty<int>(IDB2BTaskStateProperty, (int)ToolSupport.GetDial("B2BTaskStateX").GetEntry("Code", String.IsNullOrEmpty(criteria.B2BTaskStateCode) ? "CREATED" : criteria.B2BTaskStateCode).Value);
      LoadProperty<int>(IDUserProperty, criteria.IDUser);

      LoadProperty<B2BTaskValueCollection>(B2BTaskValueCollectionProperty, B2BTaskValueCollection.New(IDB2BTask));
      LoadProperty<B2BTaskLogCollection>(B2BTaskLogCollectionProperty, B2BTaskLogCollection.New(IDB2BTask));
      LoadProperty<B2BTaskLinkCollection>(B2BTaskLinkCollectionProperty, B2BTaskLinkCollection.New(IDB2BTask));
    }

    /// <summary>
    /// Loads the row through the named stored procedure, then the children by the loaded ID.
    /// MarkOld makes the next save an update rather than an insert.
    /// </summary>
    private void Fetch(FetchCriteria criteria)
    {
      Fetch("pB2BTask_S", criteria);
      LoadProperty<int>(IDUserModifyProperty, criteria.IDUser);

      LoadProperty<B2BTaskValueCollection>(B2BTaskValueCollectionProperty, B2BTaskValueCollection.Get(IDB2BTask));
      LoadProperty<B2BTaskLogCollection>(B2BTaskLogCollectionProperty, B2BTaskLogCollection.Get(IDB2BTask));
      LoadProperty<B2BTaskLinkCollection>(B2BTaskLinkCollectionProperty, B2BTaskLinkCollection.Get(IDB2BTask));

      MarkOld();
    }

    /// <summary>
    /// A clean task is skipped completely. A task where only children changed skips the row write
    /// but still saves its children.
    /// </summary>
    internal void Update()
    {
      if (!IsDirty)
        return;

      if (IsSelfDirty)
      {
        int idUser = IDUser != Int32.MinValue ? IDUser : ApplicationContext.User.Identity.IDUser;

        // CreateTime and ModifyTime are passed as typed nulls and read back after the call. They
        // are loaded only if they come back as DateTime.
        DataMap x = new DataMap(4)
        {
          { ("CreateTime", typeof(DateTime)), null },
          { ("ModifyTime", typeof(DateTime)), null },
          { "IDUser", idUser },
        };

        // A new row receives the current state. An existing row passes a typed null, and the value
        // the map holds afterwards is loaded back in at the LoadProperty call further down.
        if (base.IsNew)
          x.Add("IDB2BTaskState", this.ReadProperty(IDB2BTaskStateProperty));
        else
          x.Add(("IDB2BTaskState", typeof(int)), null);

        Update("pB2BTask_IU", x);

        // After an insert, the children are given the task's current ID before their own Update
        // runs, instead of the temporary ID they were created with.
        if (base.IsNew)
        {
          this.B2BTaskValueCollection.IDB2BTask = this.IDB2BTask;
          this.B2BTaskLogCollection.IDB2BTask = this.IDB2BTask;
          this.B2BTaskLinkCollection.IDB2BTask = this.IDB2BTask;
        }

        LoadProperty<int>(IDB2BTaskStateProperty, (int)x["IDB2BTaskState"]);

        if (x["CreateTime"] is DateTime)
        {
          DateTime dtCreate = (DateTime)x["CreateTime"];
          LoadProperty<DateTime>(CreateTimeProperty, dtCreate);
        }

        if (x["ModifyTime"] is DateTime)
        {
          DateTime dtModify = (DateTime)x["ModifyTime"];
          LoadProperty<DateTime>(ModifyTimeProperty, dtModify);
        }
      }

      this.B2BTaskValueCollection.Update();
      this.B2BTaskLogCollection.Update();
      this.B2BTaskLinkCollection.Update();

      MarkOld();
    }

    internal void DeleteSelf()
    {
      // Clean or unsaved tasks return quietly; deleting any other task throws
      // NotSupportedException.
      if (!IsDirty || this.IsNew)
        return;

      throw new NotSupportedException();
    }

    protected override void DataPortalFetch(object criteria)
    {
      Fetch((FetchCriteria)criteria);
    }

    protected override void DataPortalUpdate()
    {
      // Complete is called only if Update returns normally, so a failure leaves the scope
      // uncompleted.
      using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        Update();
        scope.Complete();
      }
    }

    protected override void DataPortalDeleteSelf()
    {
      // The scope is completed only if DeleteSelf returns without throwing.
      using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
      {
        DeleteSelf();
        scope.Complete();
      }
    }
    #endregion

    #region Criterias
    /// <summary>
    /// Carries the New arguments to Create. The chained constructors default the state code to
    /// empty and the user to int.MinValue; despite its name, IDB2BState ends up in IDB2BType.
    /// </summary>
    [Serializable]
    private sealed class CreateCriteria : CriteriaBase<CreateCriteria>
    {
      #region Business Properties

      private static readonly IPropertyInfo<int> IDB2BMethodProperty = RegisterProperty<int>(p => p.IDB2BMethod);
      public int IDB2BMethod
      {
        get { return ReadProperty(IDB2BMethodProperty); }
        private set { LoadProperty(IDB2BMethodProperty, value); }
      }

      private static readonly IPropertyInfo<int> IDB2BStateProperty = RegisterProperty<int>(p => p.IDB2BState);
      public int IDB2BState
      {
        get { return ReadProperty(IDB2BStateProperty); }
        private set { LoadProperty(IDB2BStateProperty, value); }
      }

      private static readonly IPropertyInfo<string> B2BTaskStateCodeProperty = RegisterProperty<string>(p => p.B2BTaskStateCode);
      public string B2BTaskStateCode
      {
        get { return ReadProperty(B2BTaskStateCodeProperty); }
        private set { LoadProperty(B2BTaskStateCodeProperty, value); }
      }

      private static readonly IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser);
      public int IDUser
      {
        get { return ReadProperty(IDUserProperty); }
        private set { LoadProperty(IDUserProperty, value); }
      }

      #endregion

      #region Constructors

      public CreateCriteria(int idB2BMethod, int idB2BState)
        : this(idB2BMethod, idB2BState, String.Empty)
      {
      }

      public CreateCriteria(int idB2BMethod, int idB2BState, string b2bTaskStateCode)
        : this(idB2BMethod, idB2BState, b2bTaskStateCode, int.MinValue)
      {
      }

      public CreateCriteria(int idB2BMethod, int idB2BState, string b2bTaskStateCode, int idUser)
      {
        this.IDB2BMethod = idB2BMethod;
        this.IDB2BState = idB2BState;
        this.B2BTaskStateCode = b2bTaskStateCode;
        this.IDUser = idUser;
      }

      #endregion

      #region Serializer construcor
      private CreateCriteria(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
      { /* Serializer constructor */ }

      #endregion
    }

    /// <summary>
    /// Carries the task ID to Fetch; the user defaults to int.MinValue and ends up in IDUserModify.
    /// </summary>
    [Serializable]
    private sealed class FetchCriteria : CriteriaBase<FetchCriteria>
    {
      #region Business Properties

      private static readonly IPropertyInfo<int> IDB2BTaskProperty = RegisterProperty<int>(p => p.IDB2BTask);
      public int IDB2BTask
      {
        get { return ReadProperty(IDB2BTaskProperty); }
        private set { LoadProperty(IDB2BTaskProperty, value); }
      }

      private static readonly IPropertyInfo<int> IDUserProperty = RegisterProperty<int>(p => p.IDUser);
      public int IDUser
      {
        get { return ReadProperty(IDUserProperty); }
        private set { LoadProperty(IDUserProperty, value); }
      }

      #endregion

      #region Constructors

      public FetchCriteria(int idB2BTask)
        : this(idB2BTask, int.MinValue)
      {
      }

      public FetchCriteria(int idB2BTask, int idUser)
      {
        this.IDB2BTask = idB2BTask;
        this.IDUser = idUser;
      }

      #endregion

      #region Serializer construcor
      private FetchCriteria(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
      { /* Serializer constructor */ }

      #endregion
    }
    #endregion
  }
}
