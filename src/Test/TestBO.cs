/*
 * Test business object with one string property that the data portal fills with fixed text on
 * create and on fetch. NewAsync and GetAsync send a Criteria carrying a contact id, but neither
 * portal method reads it.
 */
using AvalancheX;
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Test
{
	[Serializable]
	public class TestBO : BusinessBase<TestBO>
	{
		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> TestProperty = RegisterProperty<string>(bo => bo.Test);
		public string Test
		{
			get => ReadProperty(TestProperty);
			// The setter stores the value with LoadProperty rather than SetProperty.
			set => LoadProperty(TestProperty, value);
		}

		private TestBO() { }
		private TestBO(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{ }

		public static Task<TestBO> NewAsync()
		{
			// The contact id 5 travels with the request, but DataPortalCreate does not read it.
			return AvalancheX.Transport.Client.DataPortal.CreateAsync<TestBO>(new Criteria(5));
		}

		public static Task<TestBO> GetAsync(int idContact)
		{
			return AvalancheX.Transport.Client.DataPortal.FetchAsync<TestBO>(new Criteria(idContact));
		}
		/// <summary>
		/// Ignores the criteria, so every contact id yields the same text.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			Test = "Hello Martians!";
		}

		protected override void DataPortalCreate(object criteria)
		{
			Test = "New Martian";
		}


		[Serializable]
		protected class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
			/// <summary>
			/// The private setter means the id is fixed by the constructor.
			/// </summary>
			public int IDContact
			{
				get => ReadProperty(IDContactProperty);
				private set => LoadProperty(IDContactProperty, value);
			}

			public Criteria(int idContact)
			{
				IDContact = idContact;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			{
			}
		}
	}
}
