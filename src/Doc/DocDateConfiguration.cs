/*
 * Carries one preset for a document date type: a default date, whether the date is obligatory, and
 * its latest allowed value. Instances are built only through Get and are read-only outside the
 * class. DocDateCollection.Fetch matches each preset to a loaded date by IDDateType and fills in
 * the default only while that date is still DateTime.MinValue. Where no date of that type exists,
 * it adds one only if the preset is obligatory, has a date, or has a MaxDate other than
 * DateTime.MaxValue.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Doc {
    [Serializable]
    public sealed class DocDateConfiguration : ManagedObjectBase<DocDateConfiguration> {

        private static readonly IPropertyInfo<int> IDDateTypeProperty = RegisterProperty<int>(p => p.IDDateType);

        public int IDDateType {
            get => ReadProperty(IDDateTypeProperty);
            private set => LoadProperty(IDDateTypeProperty, value);
        }

        private static readonly IPropertyInfo<DateTime> DateProperty = RegisterProperty<DateTime>(p => p.Date);

        public DateTime Date {
            get => ReadProperty(DateProperty);
            private set => LoadProperty(DateProperty, value);
        }

        private static readonly IPropertyInfo<bool> IsObligatoryProperty = RegisterProperty<bool>(p => p.IsObligatory);

        public bool IsObligatory {
            get => ReadProperty(IsObligatoryProperty);
            private set => LoadProperty(IsObligatoryProperty, value);
        }

        private static readonly IPropertyInfo<DateTime> MaxDateProperty = RegisterProperty<DateTime>(p => p.MaxDate);

        public DateTime MaxDate {
            get => ReadProperty(MaxDateProperty);
            private set => LoadProperty(MaxDateProperty, value);
        }

        /// <summary>
        /// For example, a preset of (type, DateTime.MinValue, false, DateTime.MaxValue) adds
        /// nothing to a collection that lacks that type.
        /// </summary>
        public static DocDateConfiguration Get(int idDateType, DateTime date, bool isObligatory, DateTime maxDate) {
            return new DocDateConfiguration {
                IDDateType = idDateType,
                Date = date,
                IsObligatory = isObligatory,
                MaxDate = maxDate
            };
        }

        private DocDateConfiguration() {
            // prevent direct creation
        }

        private DocDateConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
