/*
 * Base class for document flow rows kept in a tree. Each row has registered properties, and its
 * state lives in IDState: 0 is open, 1 is closed and -1 is deleted, as the checks below read them.
 * Create gives a new row a temporary negative ID. Update writes the row through pFlow_IU and
 * replaces that temporary ID with the key returned in the same parameter map. DeleteSelf saves
 * first and then calls pFlow_D. Close, DeleteFlow and StornoFlow each check their guard property
 * and throw InvalidOperationException when it is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Validation;

namespace VELVITO.Library.Doc
{
	/// <summary>
	/// Predstavlja tok dokumenta.
	/// </summary>
	[Serializable]
	public abstract class Flow<T> : TreeBase<T>, IFlow, IChild, ILogChange
		where T : Flow<T>
	{
		/// <summary>
		/// Being static in a generic class, there is one counter for each closed Flow&lt;T&gt;
		/// type. Create decrements it before use, so successive new rows of one type get -1, -2, -3
		/// and so on, and the counter is never reset.
		/// </summary>
		protected static int _lastNewIDFlow;

		#region Properties

		/// <summary>
		/// The Insert(false) and Update(false) metadata does not keep this value out of saves,
		/// because Update below adds IDObjectType to its parameter map by hand.
		/// </summary>
		protected static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType, Resources.Flow_IDType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		protected static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, Resources.Flow_IDState);

		protected static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Resources.Flow_IDUserCreate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		protected static IPropertyInfo<int> IDUserModifyProperty = RegisterProperty<int>(p => p.IDUserModify, Resources.Flow_IDUserModify, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		protected static IPropertyInfo<string> CreateUserNameProperty = RegisterProperty<string>(p => p.CreateUserName, Resources.Flow_IDUserCreate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		protected static IPropertyInfo<string> ModifyUserNameProperty = RegisterProperty<string>(p => p.ModifyUserName, Resources.Flow_IDUserModify, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		protected static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.Flow_CreateTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		protected static IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty<DateTime>(p => p.ModifyTime, Resources.Flow_ModifyTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

		/// <summary>
		/// This flag is loaded by no fetch and is not sent by Update. Only StornoFlow sets it, just
		/// before the row leaves its collection.
		/// </summary>
		protected static IPropertyInfo<bool> IsFlowStornoProperty = RegisterProperty<bool>(p => p.IsFlowStorno, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false));

		protected static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc, Resources.Flow_IDDoc);

		protected static IPropertyInfo<int> RowNumberProperty = RegisterProperty<int>(p => p.RowNumber, Resources.Flow_RowNumber);

		/// <summary>
		/// Predstavlja tip zapisa toka dokumenta.
		/// </summary>
		public int IDObjectType
		{
			get { return ReadProperty(IDObjectTypeProperty); }
		}

		/// <summary>
		/// Stanje zapisa u sistemu.
		/// </summary>
		public int IDState
		{
			get { return ReadProperty(IDStateProperty); }
		}

		/// <summary>
		/// Identifikator korisnika koji je kreirao zapis.
		/// </summary>
		public int IDUserCreate
		{
			get { return ReadProperty(IDUserCreateProperty); }
		}

		/// <summary>
		/// Identifikator korisnika koji je izvršio poslednju izmenu zapisa.
		/// </summary>
		public int IDUserModify
		{
			get { return ReadProperty(IDUserModifyProperty); }
		}

		/// <summary>
		/// Korisničko ime korisnika koji je kreirao zapis.
		/// </summary>
		public string CreateUserName
		{
			get { return ReadProperty(CreateUserNameProperty); }
		}

		/// <summary>
		/// Korisničko ime korisnika koji je izvršio poslednju izmenu zapisa.
		/// </summary>
		public string ModifyUserName
		{
			get { return ReadProperty(ModifyUserNameProperty); }
		}

		/// <summary>
		/// Datum i vreme kreiranja zapisa.
		/// </summary>
		public DateTime CreateTime
		{
			get { return ReadProperty(CreateTimeProperty); }
		}

		/// <summary>
		/// Datum i vreme poslednje izmene zapisa.
		/// </summary>
        public DateTime ModifyTime
        {
            get { return ReadProperty(ModifyTimeProperty); }
        }

        /// <summary>
        /// Identifikator dokumenta.
        /// </summary>
        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            internal set { SetProperty(IDDocProperty, value); }
        }

        /// <summary>
        /// Redni broj unutar dokumenta.
        /// </summary>
        public int RowNumber
        {
            get { return ReadProperty(RowNumberProperty); }
            set { SetProperty(RowNumberProperty, value); }
        }

		/// <summary>
		/// Osnovni tok.
		/// </summary>
		public bool IsMainFlow
		{
			// int.MinValue is the "no parent" value. A row created from a Criteria with
			// IDFlowParent int.MinValue is therefore a main flow.
			get { return IDParent == int.MinValue; }
		}

		/// <summary>
		/// Kolekcija podređenih tokova.
		/// </summary>
		public T[] ChildFlows
		{
			// Only direct children are returned, found by scanning the siblings in the parent
			// collection for IDParent equal to this ID. For example, a row with ID -3 returns the
			// siblings whose IDParent is -3. When Parent is not an IEnumerable<T>, the result is
			// null, not an empty array.
			get { return Parent is IEnumerable<T> collection ? collection.Where(f => f.IDParent == ID).ToArray() : null; }
		}

        /// <summary>
        /// The state is loaded rather than set, and the change event is raised by hand so that
        /// bound views refresh. Close and Open load the state without raising this event.
        /// </summary>
        public void SetIDState(int idState)
        {
            LoadProperty(IDStateProperty, idState);
            OnPropertyChanged(IDStateProperty.Name);
        }
        #endregion

        #region Close

        protected virtual String CloseProcedureName => "pFlow_Close";

        /// <summary>
        /// A row can be closed only while it is open (state 0) and passes every business rule.
        /// </summary>
        public virtual bool IsClosable => IsValid && ReadProperty(IDStateProperty) == 0;

        public bool IsClosed => ReadProperty(IDStateProperty) == 1;

        /// <summary>
        /// A saved row is closed in the database through CloseProcedureName; a new row carries
        /// state 1 into its first insert. As in Open, the state is loaded, so closing does not mark
        /// the row dirty by itself; the closed row becomes read-only.
        /// </summary>
        public virtual void Close()
        {
            if (!IsClosable) throw new InvalidOperationException("Cannot close flow.");

            if (!IsNew)
            {
                var persister = ServiceProvider.GetService<IPersister>();
                var parameters = new DataMap
                {
                    {"IDFlow", ID},
                    {"IDUser", ApplicationContext.User.Identity.IDUser}
                };
                // raiseError is true and the procedure runs before the state changes. If the call
                // throws, the row stays open and editable.
                persister.Execute(CloseProcedureName, parameters, raiseError: true);
            }

            LoadProperty(IDStateProperty, 1);
            IsReadOnly = true;
        }

		#endregion Close

		#region Open

		public virtual bool IsOpenable => true;

		public bool IsOpened => ReadProperty(IDStateProperty) == 0;

		public virtual void Open()
		{
			// IsOpenable is always true here, so unless a subclass overrides it, Open succeeds
			// from any state, including 1 or -1.
			if (!IsOpenable) throw new InvalidOperationException("Cannot open flow.");

		    IsReadOnly = false;
            // No procedure runs here, unlike Close. The reopened state exists only in memory until
            // a later save sends IDState.
            LoadProperty(IDStateProperty, 0);
		}

		#endregion Open

		#region Delete

		/// <summary>
		/// Deletion needs four conditions: the row is open, it is a main flow, it has a parent that
		/// is an editable list, and that list is not read-only. Child flows can never be deleted
		/// through DeleteFlow.
		/// </summary>
		public virtual bool IsFlowDeletable => ReadProperty(IDStateProperty) == 0 && IsMainFlow && TryGetParent<IEditableBusinessObjectList>(out var collection) && !collection.IsReadOnly;

		/// <summary>
		/// Nothing in this class sets state -1. It is only read here.
		/// </summary>
		public bool IsFlowDeleted => ReadProperty(IDStateProperty) == -1;

		public virtual void DeleteFlow()
		{
			if (!IsFlowDeletable) throw new InvalidOperationException("Cannot delete flow.");

			((ObservableCollection<T>) (object) Parent).Remove((T) this);
		}

		#endregion Delete

		#region Storno

		/// <summary>
		/// The base returns false, so StornoFlow always throws unless a subclass overrides this
		/// property.
		/// </summary>
		public virtual bool IsFlowStornable => false;

		public bool IsFlowStorno => ReadProperty(IsFlowStornoProperty);

		/// <summary>
		/// The flag is set before the removal, so the detached object still records that it was
		/// reversed. After removal, its state no longer follows the document.
		/// </summary>
		public virtual void StornoFlow()
		{
			if (!IsFlowStornable)
				throw new InvalidOperationException("Cannot storno flow.");

			// Flag IsFlowStorno serves to show, in internal value of flow that it is flow's storno,
			// because it becomes detached from doc and it doesn't have up to date state.
			SetProperty(IsFlowStornoProperty, true);

			// Delete storno dok
			((ObservableCollection<T>) (object) Parent).Remove((T) this);
		}

		#endregion Storno

		#region Logging


		public LogType LogType
		{
			get { return LogType.Transaction; }
		}

		#endregion Logging

		#region Validation

		/// <summary>
		/// These rules feed IsValid, which IsClosable requires, so a row with any of these four
		/// values missing cannot be closed.
		/// </summary>
		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDObjectTypeProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDStateProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDDocProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(RowNumberProperty));
		}

		#endregion Validation

		/// <summary>
		/// The parameterless constructor runs first. Fetch then loads the values from the map and
		/// marks the row as already saved.
		/// </summary>
		protected Flow(DataMap map) : this()
		{
			Fetch(map);
		}

        protected Flow()
        {
        }

        public abstract decimal Amount { get; set; }

		#region Serialization

        protected Flow(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

		#endregion Serialization

		#region DataPortal

		/// <summary>
		/// Kriterijum za učitavanje toka dokumenta.
		/// </summary>
		[Serializable]
		protected class Criteria : CriteriaBase<Criteria>
		{
			#region Properties

			/// <summary>
			/// These properties are private to the criteria. They are filled only through the
			/// constructor and read by Create.
			/// </summary>
			private static IPropertyInfo<int> IDFlowParentProperty = RegisterProperty<int>(p => p.IDFlowParent);
			private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
			private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
			private static IPropertyInfo<int> RowNumberProperty = RegisterProperty<int>(p => p.RowNumber);

			public int RowNumber
			{
				get { return ReadProperty(RowNumberProperty); }
				private set { LoadProperty(RowNumberProperty, value); }
			}
			public int IDDoc
			{
				get { return ReadProperty(IDDocProperty); }
				private set { LoadProperty(IDDocProperty, value); }
			}

			public int IDObjectType
			{
				get { return ReadProperty(IDObjectTypeProperty); }
				private set { LoadProperty(IDObjectTypeProperty, value); }
			}

			/// <summary>
			/// Identifikator roditeljskog toka dokumenta.
			/// </summary>
			public int IDFlowParent
			{
				get { return ReadProperty(IDFlowParentProperty); }
				private set { LoadProperty(IDFlowParentProperty, value); }
			}

			#endregion Properties

			#region Constructors
            /// <summary>
            /// Inicijalizuje instancu obekta kriterijuma.
            /// </summary>
            /// <param name="idFlowParent">Identifikator roditeljskog toka dokumenta.</param>
            /// <param name="idObjectType">Tip stavke dokumenta.</param>
            /// <param name="idDoc">Identifikator dokumenta.</param>
            /// <param name="rowNumber">Redni broj unutar dokumenta.</param>
            public Criteria(int idFlowParent, int idObjectType, int idDoc, int rowNumber)
			{
				// The setters are private and use LoadProperty, so a criteria object is fixed once
				// it is built.
				IDFlowParent = idFlowParent;
				IDObjectType = idObjectType;
				IDDoc = idDoc;
				RowNumber = rowNumber;
            }
			protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{ }

			#endregion Constructors
		}

		protected virtual void Create(Criteria criteria)
		{
			// The counter is decremented before use. The first row created gets -1, the second -2,
			// and so on, until Update replaces the ID with the stored key.
			LoadProperty(IDProperty, --Flow<T>._lastNewIDFlow);
			LoadProperty(IDParentProperty, criteria.IDFlowParent);
			LoadProperty(IDObjectTypeProperty, criteria.IDObjectType);
			// A new row always starts open (state 0) and records the current user as its creator.
			LoadProperty(IDStateProperty, 0);
			LoadProperty(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
			LoadProperty(IDDocProperty, criteria.IDDoc);
			LoadProperty(RowNumberProperty, criteria.RowNumber);

			// MarkNew makes the next Update send a null IDFlow, so the row is inserted instead of
			// updated.
			MarkNew();
		}

        internal virtual void Update()
        {
			// If IsDirty is true but IsSelfDirty is false, the method returns without calling the
			// procedure.
			if (!IsDirty) return;

			if (this.IsSelfDirty)
			{
				var persister = ServiceProvider.GetService<IPersister>();
				// IDFlow is mapped with an explicit int type so that a null value can be sent for
				// a new row. After the call, the code reads the new key back from this same map
				// entry.
				var parameters = new DataMap
				{
					{new DataMapping("IDFlow", typeof(int)), IsNew ? null : (object) ID},
					{"IDObjectType", ReadProperty(IDObjectTypeProperty)},
					{"IDDoc", ReadProperty(IDDocProperty)},
					{"RowNumber", ReadProperty(RowNumberProperty)},
					{"IDState", ReadProperty(IDStateProperty)},
					{"IDUser", ApplicationContext.User.Identity.IDUser}
				};

				persister.Execute("pFlow_IU", parameters, raiseError: true);

				if (IsNew)
					UpdateIDAndReferences((int) parameters["IDFlow"]);
			}
		}

        internal virtual void DeleteSelf()
        {
			// A saved row that is not dirty also returns here, without calling pFlow_D.
			if (!IsDirty || IsNew) return; // nothing was saved yet

			Update(); // update changes before deleting (logging...)

			var persister = ServiceProvider.GetService<IPersister>();
			var parameters = new DataMap
			{
				{"IDFlow", ID},
				{"IDUser", ApplicationContext.User.Identity.IDUser}
			};

			// raiseError is true, so a failed delete throws before MarkNew runs, and the row keeps
			// its saved status.
			persister.Execute("pFlow_D", parameters, raiseError: true);
			// After the delete, the row counts as new again. A later Update would insert it with a
			// null IDFlow and receive a fresh key.
			MarkNew();
		}

		/// <summary>
		/// Učitava podatke o toku dokumenta i inicijalizuje instancu objekta.
		/// </summary>
		/// <param name="map">Mape podataka koje sadrže podatke od interesa.</param>
		protected virtual void Fetch(DataMap map)
		{
			this.FetchValues(map);

			// MarkOld comes after the values are loaded, so the loaded data counts as already
			// saved and not as a change.
			this.MarkOld();
		}

		/// <summary>
		/// The base ignores flowData. It marks the row new and open, so the next Update inserts it
		/// as a separate record and the procedure assigns a fresh key.
		/// </summary>
		internal virtual void Copy(IFlowData flowData)
		{
			this.MarkNew();
			this.SetIDState(0);
        }

		/// <summary>
		/// Any criteria object that is not a Flow&lt;T&gt;.Criteria fails this cast with an
		/// InvalidCastException.
		/// </summary>
		protected override void DataPortalCreate(object criteria)
		{
			this.Create((Criteria) criteria);
		}

		#endregion DataPortal
	}
}
