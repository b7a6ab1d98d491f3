using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq.Expressions;

namespace VELVITO.Library.Core
{
  /// <summary>
  /// ContactUser (read only object).<br/>
  /// This is a generated base class of <see cref="ContactUser"/> business object.
  /// </summary>
  [Serializable]
  public sealed partial class ContactUser : BusinessBase<ContactUser>
  {


    #region Properties

    /// <summary>
    /// The Mapping ties IDContact to the "ID" column, so FetchValues fills it from that column
    /// rather than from one named IDContact.
    /// </summary>
    private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, new PropertyMetadata.Mapping("ID"));
    /// <summary>
    /// Gets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public int IDContact
    {
      get { return ReadProperty(IDContactProperty); }
    }

    private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
    /// <summary>
    /// Gets the Code.
    /// </summary>
    /// <value>The Code.</value>
    public string Code
    {
      get { return ReadProperty(CodeProperty); }
    }

    private static IPropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
    /// <summary>
    /// Gets the Name.
    /// </summary>
    /// <value>The Name.</value>
    public string Name
    {
      get { return ReadProperty(NameProperty); }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Items are built only from a data row by the collection fetch; there is no public way to
    /// create one.
    /// </summary>
    internal static ContactUser Get(DataMap map)
    {
      return new ContactUser(map);
    }
    #endregion
    #region Constructor

    private ContactUser(DataMap map) : this() { Fetch(map); }
    private ContactUser() { /* Prevent direct creation */ }
    private ContactUser(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { /* require use of factory method */ }
    #endregion
    #region Data Access
    /// <summary>
    /// MarkOld follows the load so a freshly read item does not count as new or changed.
    /// </summary>
    private void Fetch(DataMap map)
    {
      // value properties
      FetchValues(map);

      // mark clean
      MarkOld();
    }
    #endregion /Data Acces
  }
}
