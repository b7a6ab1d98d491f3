/*
 * Wraps the contact role code that the user collection's factory methods send through the data
 * portal. Its Fetch passes a map holding the current user's ID to the criteria's GetParameters,
 * then runs the list stored procedure with the result.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using System;
using System.Linq.Expressions;

namespace VELVITO.Library.Core
{

  public sealed partial class ContactUserCollection
  {
    #region Criteria

    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {

      private static IPropertyInfo<string> ContactRoleCodeProperty = RegisterProperty<string>(p => p.ContactRoleCode);
      /// <summary>
      /// Gets the Contact Role Code.
      /// </summary>
      public string ContactRoleCode
      {
        get { return ReadProperty(ContactRoleCodeProperty); }
        // Set only by the constructor, so the code stays fixed afterwards.
        private set { LoadProperty(ContactRoleCodeProperty, value); }
      }


      public Criteria(string contactRoleCode) : base()
      {
        ContactRoleCode = contactRoleCode;
      }
      private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    #endregion /Criteria
  }
}
