// Stand-in for COM+ (Windows' Component Services), the host that runs serviced components,
// which has no Linux version and which Mono's System.EnterpriseServices does not run.
// It keeps only the members that src/EntServCS.cs uses, and does what COM+ does with them:
// activation after `new`, deactivation when a call marks its work done, and per-class pools.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Runtime.Serialization;

namespace System.EnterpriseServices {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ObjectPoolingAttribute : Attribute {
        public ObjectPoolingAttribute(bool enabled, int minPoolSize, int maxPoolSize) {
            Enabled = enabled;
        }
        public bool Enabled { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute {
    }

    [ComponentHost]
    public class ServicedComponent : ContextBoundObject {
        protected internal virtual void Activate() { }
        protected internal virtual void Deactivate() { }
        protected internal virtual bool CanBePooled() { return (false); }
        // The caller lets the instance go: it is deactivated as this call returns, like a call's
        // finished work, and goes back to its pool where it may.
        public void Dispose() { ContextUtil.SetComplete(); }
    }

    public static class ContextUtil {
        // Set by the call under way when its work is done; read by the host as the call returns.
        [ThreadStatic] internal static bool deactivateOnReturn;
        public static void SetComplete() { deactivateOnReturn = true; }
        // Nothing here commits a transaction, so the vote against it only ends the work.
        public static void SetAbort() { deactivateOnReturn = true; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    sealed class ComponentHostAttribute : ProxyAttribute {
        public override MarshalByRefObject CreateInstance(Type serverType) {
            return (MarshalByRefObject)new ComponentProxy(serverType).GetTransparentProxy();
        }
    }

    /// <summary>
    /// Stands between a component's caller and its instance: activates an instance for the
    /// reference, and deactivates it, back to its class's pool where it may go, when a call ends
    /// its work.
    /// </summary>
    sealed class ComponentProxy : RealProxy {
        static readonly Dictionary<Type, Stack<ServicedComponent>> pools =
            new Dictionary<Type, Stack<ServicedComponent>>();
        readonly Type type;
        readonly bool pooled;
        ServicedComponent instance;

        static ComponentProxy() {
            // COM+ releases its pools when the application shuts down, while output still works.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => {
                pools.Clear();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            };
        }

        public ComponentProxy(Type type) : base(type) {
            this.type = type;
            pooled = type.GetCustomAttribute<ObjectPoolingAttribute>()?.Enabled == true;
        }

        public override IMessage Invoke(IMessage msg) {
            IConstructionCallMessage ctorMsg = msg as IConstructionCallMessage;
            if (ctorMsg != null) {
                Activate();
                return EnterpriseServicesHelper.CreateConstructionReturnMessage(
                    ctorMsg, (MarshalByRefObject)GetTransparentProxy());
            }
            if (instance == null) Activate();
            bool outer = ContextUtil.deactivateOnReturn;
            ContextUtil.deactivateOnReturn = false;
            IMessage answer = RemotingServices.ExecuteMessage(instance, (IMethodCallMessage)msg);
            if (ContextUtil.deactivateOnReturn) Deactivate();
            ContextUtil.deactivateOnReturn = outer;
            return answer;
        }

        void Activate() {
            Stack<ServicedComponent> pool;
            if (pools.TryGetValue(type, out pool) && pool.Count > 0) {
                instance = pool.Pop();
            } else {
                instance = (ServicedComponent)FormatterServices.GetUninitializedObject(type);
                type.GetConstructor(Type.EmptyTypes).Invoke(instance, null);
            }
            instance.Activate();
        }

        void Deactivate() {
            instance.Deactivate();
            if (pooled && instance.CanBePooled()) {
                Stack<ServicedComponent> pool;
                if (!pools.TryGetValue(type, out pool)) pools[type] = pool = new Stack<ServicedComponent>();
                pool.Push(instance);
            }
            instance = null;
        }
    }
}
