/*
 * Abstract, serializable base for collections of REST-store flow items, where T is the concrete
 * collection type itself and C is the item type; both constructors only defer to the base
 * collection.
 */
using System;
using System.Runtime.Serialization;
using VELVITO.Library.Doc;

namespace VELVITO.Library.Store
{
    [Serializable()]
    public abstract class FlowItemRestStoreCollection<T, C> : FlowItemCollection<T, C> where T : FlowItemRestStoreCollection<T, C> where C : FlowItemRestStore<C>
    {

        #region " Constructors  "

        protected FlowItemRestStoreCollection() : base()
        {

        }
        /// <summary>
        /// Hands the serialization data unchanged to the base constructor.
        /// </summary>
        protected FlowItemRestStoreCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

        #endregion
    }
}
