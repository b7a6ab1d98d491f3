/*
 * Looks up a contact ID from a country ID and an identification number by running a stored
 * procedure through a command object. The static Execute and ExecuteAsync build the command from
 * the two inputs. On the server they run the private Execute in place; elsewhere they send the
 * command through the data portal and read IDContact from the copy that comes back. The private
 * Execute puts the inputs and an int-typed IDContact entry into a DataMap, calls the procedure,
 * and reads IDContact back from the same map.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;
using AvalancheX.Services;

namespace VELVITO.Library.Core
{
  [Serializable]
  public sealed class ContactCompanyIDSelect : CommandBase<ContactCompanyIDSelect>
  {
    private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
    public int IDCountry
    {
      get { return base.ReadProperty<int>(IDCountryProperty); }
      private set { base.LoadProperty(IDCountryProperty, value); }
    }
    
    private static IPropertyInfo<string> NumIDProperty = RegisterProperty<string>(p => p.NumID);
    public string NumID
    {
      get { return base.ReadProperty<string>(NumIDProperty); }
      private set { base.LoadProperty(NumIDProperty, value); }
    }
    
    private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
    public int IDContact
    {
      get { return base.ReadProperty<int>(IDContactProperty); }
      private set { base.LoadProperty(IDContactProperty, value); }
    }
    
    public static int Execute(int idCountry, string numID)
    {
      var cmd = new ContactCompanyIDSelect { IDCountry = idCountry, NumID = numID };
      // On the server the command runs in-process, so cmd stays the same object and Execute sets
      // its IDContact directly.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        cmd.Execute();
      else
        cmd = DataPortal.Execute(cmd);
      // In the remote case cmd was replaced by the instance returned from the data portal, so this
      // reads the value set where the procedure ran.
      return cmd.IDContact;
    }
    
    public static async Task<int> ExecuteAsync(int idCountry, string numID)
    {
      var cmd = new ContactCompanyIDSelect { IDCountry = idCountry, NumID = numID };
      // Same split as the synchronous Execute; only the remote branch is awaited, and the server
      // branch runs synchronously.
      if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        cmd.Execute();
      else
        cmd = await DataPortal.ExecuteAsync(cmd);
      return cmd.IDContact;
    }
    
    private ContactCompanyIDSelect() { /* Prevent direct creation */ }
    private ContactCompanyIDSelect(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* Allow creation by deserialization */ }
    private void Execute()
    {
      IPersister persister = ServiceProvider.GetService<IPersister>();
      // IDContact is added with an explicit int mapping under the same key that is read back after
      // the call, so the procedure's value comes back through the map.
      DataMap dm = new DataMap
      {
        { "IDCountry", IDCountry },
        { "NumID", NumID },
        { new AvalancheX.Data.DataMapping("IDContact", typeof(int)), IDContact }
      };
      persister.Execute("pContactCompany_ID_S", dm,-1, false);
      // The unboxing cast needs an int under IDContact after the call; a null there throws.
      IDContact = (int)dm["IDContact"];
    }

    /// <summary>
    /// Data portal entry point; it delegates to the private Execute so the local and remote paths
    /// share one body.
    /// </summary>
    protected override void DataPortalExecute()
    {
      this.Execute();
    }

  }
}
