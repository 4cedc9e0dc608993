using System;
using System.Linq;
using System.Threading.Tasks;
using Pegasus.Common.MessagingInterfaces;
using Unity;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// An engine module that a service host loads: the host initialises, starts and stops it and
    /// hands it every message of its queue.
    /// </summary>
    public abstract class BaseEngineModule
    {
        protected BaseEngineModule(IUnityContainer container)
        {
            Container = container;
        }

        protected IUnityContainer Container { get; }

        public abstract string QueueName { get; }

        public void Initialize()
        {
            DerivedInitialize();
        }

        public Task Start()
        {
            return DerivedServiceStarted();
        }

        public void Stop()
        {
            DerivedServiceStopped();
        }

        /// <summary>
        /// Calls Handle of every IHandle&lt;T&gt; class of the module's assembly whose T the message
        /// is, each resolved from the container.
        /// </summary>
        public async Task Dispatch(object message)
        {
            foreach (var type in GetType().Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var handle in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                                                                       && i.GetGenericArguments()[0].IsInstanceOfType(message)))
                {
                    await (Task)handle.GetMethod(nameof(IHandle<object>.Handle)).Invoke(Container.Resolve(type), new[] { message });
                }
            }
        }

        protected abstract void DerivedInitialize();

        protected abstract Task DerivedServiceStarted();

        protected abstract void DerivedServiceStopped();
    }
}
