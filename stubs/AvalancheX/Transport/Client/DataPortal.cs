// Stand-in for the AvalancheX framework (not available): the data portal, run locally in this process, written from
// the callers in src/ (see ../shared/reference/avalanchex-api.md §4.6).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using AvalancheX.Business;

namespace AvalancheX.Transport.Client
{
    /// <summary>The outcome of a Begin* call: the object, or the error.</summary>
    public class DataPortalResult<T> : EventArgs
    {
        public DataPortalResult(T obj, Exception error)
        {
            Object = obj;
            Error = error;
        }

        public T Object { get; }
        public Exception Error { get; }
    }

    /// <summary>
    /// Makes objects through their non-public parameterless constructor and calls their DataPortal* methods in this
    /// process; Execute runs the command itself and returns it. The *Async forms run synchronously and return a
    /// completed task; the Begin* forms call the callback before returning.
    /// </summary>
    public static class DataPortal
    {
        public static T Create<T>() => Create<T>(null);

        public static T Create<T>(object criteria)
        {
            T obj = New<T>();
            Target(obj).PortalCreate(criteria);
            return obj;
        }

        public static T Fetch<T>() => Fetch<T>(null);

        public static T Fetch<T>(object criteria)
        {
            T obj = New<T>();
            Target(obj).PortalFetch(criteria);
            return obj;
        }

        /// <summary>Runs the command's (or a business object's) DataPortalExecute and returns the same instance.</summary>
        public static T Execute<T>(T command)
        {
            Target(command).PortalExecute(null);
            return command;
        }

        public static Task<T> CreateAsync<T>() => Run(() => Create<T>(null));

        public static Task<T> CreateAsync<T>(object criteria) => Run(() => Create<T>(criteria));

        public static Task<T> FetchAsync<T>() => Run(() => Fetch<T>(null));

        public static Task<T> FetchAsync<T>(object criteria) => Run(() => Fetch<T>(criteria));

        public static Task<T> ExecuteAsync<T>(T command) => Run(() => Execute(command));

        public static void BeginCreate<T>(object criteria, EventHandler<DataPortalResult<T>> callback) => Begin(() => Create<T>(criteria), callback);

        public static void BeginFetch<T>(EventHandler<DataPortalResult<T>> callback) => Begin(() => Fetch<T>(null), callback);

        public static void BeginFetch<T>(object criteria, EventHandler<DataPortalResult<T>> callback) => Begin(() => Fetch<T>(criteria), callback);

        public static void BeginExecute<T>(T command, EventHandler<DataPortalResult<T>> callback) => Begin(() => Execute(command), callback);

        private static T New<T>()
        {
            try
            {
                return (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static IDataPortalTarget Target(object obj)
        {
            return obj as IDataPortalTarget ?? throw new NotSupportedException($"{obj?.GetType().Name ?? "null"} is not a business object, list or command.");
        }

        private static Task<T> Run<T>(Func<T> operation)
        {
            try
            {
                return Task.FromResult(operation());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        private static void Begin<T>(Func<T> operation, EventHandler<DataPortalResult<T>> callback)
        {
            T result = default(T);
            Exception error = null;
            try
            {
                result = operation();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            callback?.Invoke(null, new DataPortalResult<T>(result, error));
        }
    }
}
