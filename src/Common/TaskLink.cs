/*
 * Represents a task row built from a DataMap through the internal Get, with line breaks in four
 * description fields flattened to spaces after the base Fetch. Its OperationCollection is loaded
 * by IDTask on first access. CanAssignTask and CanOpenObject allow actions only on objects that
 * are neither read-only nor new, and additionally check the task state or the object ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using VECTON.Library.Properties;

namespace VELVITO.Library.Common {
	/// <summary>
	/// Legame
	/// </summary>
	[Serializable]
	public sealed class TaskLink : TaskData {
		private static readonly IPropertyInfo<OperationCollection> OperationCollectionProperty = RegisterProperty<OperationCollection>(p => ((TaskLink)p).OperationCollection);

		/// <summary>
		/// Raccolta delle operazioni svolte
		/// </summary>
		public OperationCollection OperationCollection {
			get {
				// Loaded once on first read; later reads reuse the stored collection.
				if (!FieldManager.FieldHasValue(OperationCollectionProperty))
					LoadProperty(OperationCollectionProperty, VELVITO.Library.Common.OperationCollection.Get(IDTask));
				return ReadProperty(OperationCollectionProperty);
			}
		}

		/// <summary>
		/// Assegna il task all'operatore corrente.
		/// </summary>
		public bool CanAssignTask() {
			if (IsReadOnly)
				return false;

			if (IsNew)
				return false;

			// Only states 0 and 1 allow assignment; for example, IDTaskState 2 returns false.
			if ((IDTaskState != 0) && (IDTaskState != 1))
				// Controlla che non abbia uno stato avanzato
				return false;

			return true;
		}

		/// <summary>
		/// Attiva l'oggetto mappto nel ticket.
		/// </summary>
		public bool CanOpenObject() {
			if (IsReadOnly)
				return false;

			if (IsNew)
				return false;

			// int.MinValue means no object ID is set.
			if (IDObject == int.MinValue)
				return false;

			return true;
		}

		protected override void AddBusinessRules() {

		}

		internal static TaskLink Get(DataMap map) {
			return new TaskLink(map);
		}

		private TaskLink(DataMap map) {
			Fetch(map);

			//For the nice grid
			LoadProperty(ObjectDescriptionProperty, ReadProperty(ObjectDescriptionProperty).Replace(Environment.NewLine, " ").Replace("\n", " "));
			// Environment.NewLine is replaced before "\n", so on Windows "a\r\nb" becomes "a b"
			// with a single space, and a stray "\n" is still caught.
			LoadProperty(TicketDescriptionProperty, ReadProperty(TicketDescriptionProperty).Replace(Environment.NewLine, " ").Replace("\n", " "));
			LoadProperty(DescriptionProperty, ReadProperty(DescriptionProperty).Replace(Environment.NewLine, " ").Replace("\n", " "));
			LoadProperty(LastOperationDescriptionProperty, ReadProperty(LastOperationDescriptionProperty).Replace(Environment.NewLine, " ").Replace("\n", " "));
		}

		private TaskLink(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		protected override void Fetch(DataMap map) {
			base.Fetch(map);
		}
	}
}
