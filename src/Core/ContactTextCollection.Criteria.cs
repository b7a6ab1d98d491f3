/*
 * Carries the single contact ID that the collection's factory methods send through the data
 * portal. The collection's Fetch loads stored rows when this ID is above zero, and otherwise
 * builds one entry per dial item.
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

  public sealed partial class ContactTextCollection
  {
    #region Criteria

    [Serializable]
    private sealed class Criteria : CriteriaBase<Criteria>
    {

      private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
      /// <summary>
      /// The ID Contact.
      /// </summary>
      public int IDContact
      {
        get { return ReadProperty(IDContactProperty); }
        // The private setter is called only by the constructor, so the ID stays fixed once the
        // criteria object is created.
        private set { LoadProperty(IDContactProperty, value); }
      }


      public Criteria(int idContact) : base()
      {
        IDContact = idContact;
      }
      private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    #endregion /Criteria
  }
}
