// Stand-in of Prism (not served by the registry here): only the members the module calls, plus a
// container over Microsoft.Extensions.DependencyInjection and an event aggregator for the host.
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);

        void OnInitialized(Prism.Ioc.IContainerProvider containerProvider);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
        /// <summary>The registered service, or null where nothing is registered.</summary>
        T Resolve<T>();
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        void Populate(IServiceCollection services);
    }

    /// <summary>Collects registrations and builds the service provider on the first Resolve.</summary>
    public sealed class ServiceCollectionContainerExtension : IContainerExtension
    {
        private readonly IServiceCollection _services = new ServiceCollection();
        private ServiceProvider? _provider;

        public void Populate(IServiceCollection services)
        {
            foreach (ServiceDescriptor descriptor in services)
            {
                _services.Add(descriptor);
            }
        }

        public T Resolve<T>() => (_provider ??= _services.BuildServiceProvider()).GetService<T>()!;
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    /// <summary>One instance of each event type, shared by publishers and subscribers.</summary>
    public sealed class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            if (!_events.TryGetValue(typeof(TEvent), out object? existing))
            {
                _events[typeof(TEvent)] = existing = new TEvent();
            }

            return (TEvent)existing;
        }
    }

    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new();

        public void Subscribe(Action<TPayload> action) => _subscribers.Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> subscriber in _subscribers.ToList())
            {
                subscriber(payload);
            }
        }
    }
}
