using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
  /// <summary>
  /// ContactTypeCommand (command object).<br/>
  /// This is a generated base class of <see cref="ContactTypeCommand"/> business object.
  /// </summary>
  [Serializable]
  public sealed partial class ContactTypeCommand : CommandBase<ContactTypeCommand>
  {
    #region Properties

    /// <summary>
    /// Set only by the factory before execution; carried to the server with the command.
    /// </summary>
    private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
    /// <summary>
    /// Gets the ID Contact.
    /// </summary>
    /// <value>The ID Contact.</value>
    public int IDContact
    {
      get { return ReadProperty(IDContactProperty); }
      private set { LoadProperty(IDContactProperty, value); }
    }

    /// <summary>
    /// Filled in by Execute and returned to the caller after the round trip.
    /// </summary>
    private static IPropertyInfo<string> ContactTypeProperty = RegisterProperty<string>(p => p.ContactType);
    /// <summary>
    /// Gets the Contact Type.
    /// </summary>
    /// <value>The Contact Type.</value>
    public string ContactType
    {
      get { return ReadProperty(ContactTypeProperty); }
      private set { LoadProperty(ContactTypeProperty, value); }
    }
    #endregion

    /// <summary>
    /// Execute a <see cref="ContactTypeCommand"/> command object.
    /// </summary>
    public static string Execute(int idContact)
    {
      var result = new ContactTypeCommand() { IDContact = idContact };
      // On the client the lookup runs in-process; elsewhere the command is sent through the data
      // portal and the returned copy replaces the local one.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
        result.Execute();
      else
        result = DataPortal.Execute<ContactTypeCommand>(result);
      return result.ContactType;
    }

    /// <summary>
    /// Execute a <see cref="ContactTypeCommand"/> command object asynchonously.
    /// </summary>
    public static async Task<string> ExecuteAsync(int idContact)
    {
      var result = new ContactTypeCommand() { IDContact = idContact };
      // Unlike Execute, this always goes through the data portal, whatever the execution location.
      result = await DataPortal.ExecuteAsync<ContactTypeCommand>(result);
      return result.ContactType;
    }
    #region Private Constructor

    private ContactTypeCommand() { /* force use of factory methods */ }
    private ContactTypeCommand(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* force use of factory methods */ }

    #endregion

    #region Server side methods

    /// <summary>
    /// Runs the lookup and stores the code on this instance so it travels back with the command.
    /// </summary>
    private void Execute()
    {
      var persister = ServiceProvider.GetService<IPersister>();
      var map = new DataMap { { "IDContact", IDContact } };
      var sprocResults = persister.Fetch("pContactType_S",
                                          new DataMapping[] {
                                              ("Code", typeof(string))},
                                          map, -1);

      // Exactly one row yields its Code; no rows or more than one give an empty string, so callers
      // never receive null from this branch.
      ContactType = sprocResults.Length == 1 ? (string)sprocResults[0]["Code"] : string.Empty;
    }

    #endregion

    #region DataPortal partial methods

    /// <summary>
    /// Execute the <see cref="ContactTypeCommand"/> command object.
    /// </summary>
    protected override void DataPortalExecute()
    {
      Execute();
    }

    #endregion

  }
}
