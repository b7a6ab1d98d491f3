/*
 * Holds a timestamped snapshot of raw register items, each a code, a label and an untyped value,
 * copied from the service reply or created empty. ContactVehicleRegister stores it as JSON text,
 * and the OnGetState and OnSetState overrides carry the same fields when the object is serialized
 * by its base class. Deserialization tolerates missing keys: a missing Items key becomes an empty
 * array, and other missing keys keep their defaults.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;   
using Newtonsoft.Json;
using System.Text;

namespace VELVITO.Library.Contact
{
   [Serializable]
    public sealed class ContactVehicleRegisterData : MobileObject
    {
        /// <summary>
        /// DateTime.MinValue marks an empty snapshot; a snapshot built from the service carries the
        /// local time of the fetch.
        /// </summary>
        public DateTime Date { get; set; }

        public ContactVehicleRegisterItem[] Items { get; set; }

        /// <summary>
        /// Gives a zero-length Items array rather than null, so callers can enumerate it without
        /// checks.
        /// </summary>
        public static ContactVehicleRegisterData Empty()
        {
            return new ContactVehicleRegisterData()
            {
                Date = DateTime.MinValue,
                Items = new ContactVehicleRegisterItem[0]
            };
        }

        /// <summary>
        /// Maps each service item: name becomes Code, label becomes Name and value becomes Value,
        /// keeping the service's order.
        /// </summary>
        public static ContactVehicleRegisterData Get(BRATEREX.Library.B2B.RVMDCR.VehicleInfo vehicleInfo)
        {
            return new ContactVehicleRegisterData()
            {
                Date = DateTime.Now,
                Items = vehicleInfo.Items.Select(i => { return new ContactVehicleRegisterItem() { Code = i.name, Name = i.label, Value = i.value }; }).ToArray()
            };
        }
               


        private ContactVehicleRegisterData()
        { }


        private ContactVehicleRegisterData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #region Serialization

        /// <summary>
        ///  Serialize properties
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue(nameof(Date), Date);
            info.AddValue(nameof(Items), Items);
        }

        /// <summary>
        /// Deserialize properties
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            // The key set is read first so that each field is restored only when it was written.
            var names = info.GetNameSet();
            base.OnSetState(info);
            if (names.Contains(nameof(Date)))
                Date = info.GetValue<DateTime>(nameof(Date));
            
            // Falls back to an empty array, so Items is non-null after this restore, even for
            // state written without it.
            Items = names.Contains(nameof(Items)) ? info.GetValue<ContactVehicleRegisterItem[]>(nameof(Items)) : new ContactVehicleRegisterItem[0];
        }

        #endregion
    }

    [Serializable]
    public sealed class ContactVehicleRegisterItem : MobileObject
    {
        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Declared as object because the service value is passed through untyped.
        /// </summary>
        public object Value { get; set; }

        public ContactVehicleRegisterItem()
        { }


        private ContactVehicleRegisterItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #region Serialization

        /// <summary>
        ///  Serialize properties
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue(nameof(Code), Code);
            info.AddValue(nameof(Name), Name);
            info.AddValue(nameof(Value), Value);            
        }

        /// <summary>
        /// Deserialize properties
        /// </summary>
        protected override void OnSetState(SerializationInfo info)
        {
            // Keys that are missing leave the matching property null.
            var names = info.GetNameSet();
            base.OnSetState(info);
            if (names.Contains(nameof(Code)))
                Code = info.GetString(nameof(Code));
            if (names.Contains(nameof(Name)))
                Name = info.GetString(nameof(Name));
            if (names.Contains(nameof(Value)))
                Value = info.GetValue<object>(nameof(Value));           
        }

        #endregion
    }
}
