// Stand-in for the AvalancheX framework (not available): the interfaces and event arguments of business objects,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.2).
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AvalancheX.Business
{
    /// <summary>An object that can sit inside another one (list item, child object).</summary>
    public interface IChild
    {
        bool TryGetParent<P>(out P parent);
    }

    public interface IEditableBusinessObject
    {
        bool SuppressReadOnly { get; set; }
    }

    public interface IEditableBusinessObjectList
    {
        bool IsReadOnly { get; }
    }

    public interface IManagedObject
    {
        bool IsReadOnly { get; }
    }

    /// <summary>Fills a text template with values taken from an object (default: AvalancheX.Business.TemplateService).</summary>
    public interface ITemplateService
    {
        string Apply(string template, object data);
    }

    /// <summary>A change below an object: a property of a child object, or the items of a child list.</summary>
    public class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(object childObject, PropertyChangedEventArgs propertyChangedArgs, NotifyCollectionChangedEventArgs collectionChangedArgs)
        {
            ChildObject = childObject;
            PropertyChangedArgs = propertyChangedArgs;
            CollectionChangedArgs = collectionChangedArgs;
        }

        public object ChildObject { get; }
        public PropertyChangedEventArgs PropertyChangedArgs { get; }
        public NotifyCollectionChangedEventArgs CollectionChangedArgs { get; }
    }

    /// <summary>Property-level permissions; this stand-in has no permission source, so everything is allowed.</summary>
    public class AuthorizationRules
    {
        internal AuthorizationRules()
        {
        }

        public bool IsWriteAllowed(string propertyName) => true;
    }

    /// <summary>What lists, parents and the data portal need of an editable object or list (framework-internal).</summary>
    internal interface IBusinessNode
    {
        object NodeParent { get; set; }
        bool NodeIsDirty { get; }
        bool NodeIsValid { get; }
        bool NodeIsNew { get; }
        bool NodeIsDeleted { get; }
        void NodeMarkDeleted();
        void NodeUndelete();
        void NodeChildChanged(ChildChangedEventArgs e);
        /// <summary>The texts of the broken Error rules in the graph.</summary>
        System.Collections.Generic.IEnumerable<string> NodeBrokenRules();
    }

    /// <summary>The protected DataPortal* methods, reached by the local data portal (framework-internal).</summary>
    internal interface IDataPortalTarget
    {
        void PortalCreate(object criteria);
        void PortalFetch(object criteria);
        void PortalUpdate();
        void PortalDeleteSelf();
        void PortalExecute(object criteria);
        object PortalSave();
    }

    /// <summary>A criteria object that turns into procedure parameters (framework-internal).</summary>
    internal interface ICriteria
    {
        AvalancheX.Data.DataMap GetParameterMap();
    }
}
