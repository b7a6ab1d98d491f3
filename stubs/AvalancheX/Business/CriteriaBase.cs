// Stand-in for the AvalancheX framework (not available): criteria and command objects, written from the callers in
// src/ (see ../shared/reference/avalanchex-api.md §4.1 CriteriaBase<T>, CommandBase<T>).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace AvalancheX
{
    /// <summary>Parameter object: its registered properties become procedure parameters (by mapping name).</summary>
    [Serializable]
    public abstract class CriteriaBase<T> : ManagedObjectBase<T>, ICriteria
        where T : CriteriaBase<T>
    {
        protected CriteriaBase()
        {
        }

        protected CriteriaBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>The registered properties that were loaded, by mapping name (a property never loaded is not sent).</summary>
        public virtual DataMap GetParameters()
        {
            var map = new DataMap();
            foreach (IPropertyInfo property in RegisteredProperties)
            {
                if (Fields.FieldExists(property)) map.Add(property.DataMapping, ReadCore(property));
            }
            return map;
        }

        /// <summary>GetParameters() with <paramref name="additionalParameters"/> added (they win).</summary>
        public virtual DataMap GetParameters(DataMap additionalParameters)
        {
            DataMap map = GetParameters();
            if (additionalParameters != null)
            {
                foreach (KeyValuePair<DataMapping, object> entry in additionalParameters) map.Add(entry.Key, entry.Value);
            }
            return map;
        }

        DataMap ICriteria.GetParameterMap() => GetParameters();
    }

    /// <summary>Command object run by DataPortal.Execute; results are read from the returned instance.</summary>
    [Serializable]
    public abstract class CommandBase<T> : ManagedObjectBase<T>, IDataPortalTarget
        where T : CommandBase<T>
    {
        protected CommandBase()
        {
        }

        protected CommandBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected virtual void DataPortalExecute()
        {
            throw new NotSupportedException($"{GetType().Name} does not implement DataPortalExecute.");
        }

        void IDataPortalTarget.PortalExecute(object criteria) => DataPortalExecute();
        void IDataPortalTarget.PortalCreate(object criteria) => throw new NotSupportedException($"{GetType().Name} is a command; run it with DataPortal.Execute.");
        void IDataPortalTarget.PortalFetch(object criteria) => throw new NotSupportedException($"{GetType().Name} is a command; run it with DataPortal.Execute.");
        void IDataPortalTarget.PortalUpdate() => throw new NotSupportedException($"{GetType().Name} is a command; run it with DataPortal.Execute.");
        void IDataPortalTarget.PortalDeleteSelf() => throw new NotSupportedException($"{GetType().Name} is a command; run it with DataPortal.Execute.");
        object IDataPortalTarget.PortalSave() => throw new NotSupportedException($"{GetType().Name} is a command; run it with DataPortal.Execute.");
    }
}
