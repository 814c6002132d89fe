// Stand-in for the maker's framework (B3.CQRS.Core.CQRS): a working command sender, written from how
// Inventory.Core and its callers use one. Not the maker's code.
using System.Collections.Concurrent;
using System.Reflection;
using B3.Common.Logging;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using B3.CQRS.Core.ReadModel;

namespace B3.CQRS.Core.CQRS
{
    /// <summary>
    /// Hydrates the aggregate that handles a command, runs Handle, applies the new events and runs the
    /// registered policies on each; any exception rejects the command with nothing stored. Otherwise
    /// the events are stored and every registered subscriber of each event is awaited, in
    /// registration order, before SendCommand returns.
    /// </summary>
    public class CommandSender : ICommandSender
    {
        private readonly IEventStoreFactory _eventStoreFactory;
        private readonly IErrorLogger _errorLogger;
        private readonly List<object> _subscribers = new();
        private readonly List<object> _policies = new();
        private readonly ConcurrentDictionary<Guid, SemaphoreSlim> _aggregateLocks = new();
        private static readonly ConcurrentDictionary<Type, Type> AggregateTypes = new();

        public CommandSender(IEventStoreFactory eventStoreFactory, IErrorLogger errorLogger)
        {
            _eventStoreFactory = eventStoreFactory;
            _errorLogger = errorLogger;
        }

        /// <summary>Registers an ISubscribeToAsync subscriber or a CommandPolicyBase policy.</summary>
        public CommandSender Register(object subscriberOrPolicy)
        {
            (PolicyBase(subscriberOrPolicy.GetType()) != null ? _policies : _subscribers).Add(subscriberOrPolicy);
            return this;
        }

        public async Task SendCommand(DomainCommand command, string tenantCode, CancellationToken ct)
        {
            var commandType = command.GetType();
            var aggregateType = AggregateTypes.GetOrAdd(commandType, FindAggregateType);
            var aggregateLock = _aggregateLocks.GetOrAdd(command.AggregateID, _ => new SemaphoreSlim(1, 1));

            List<DomainEvent> events;
            await aggregateLock.WaitAsync(ct);
            try
            {
                var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger);
                var aggregate = await AggregateFactory.GetHydratedAggregate(aggregateType, command.AggregateID, tenantCode, eventStore, ct);
                var handle = typeof(IHandleCommand<>).MakeGenericType(commandType).GetMethod("Handle")!;
                events = ((IEnumerable<DomainEvent>)handle.Invoke(aggregate, BindingFlags.DoNotWrapExceptions, null, [command], null)!).ToList();

                var policies = _policies.Where(p => IsPolicyFor(p.GetType(), commandType, aggregateType)).ToList();
                foreach (var e in events)
                {
                    if (e.Created == default)
                    {
                        e.Created = DateTime.UtcNow;
                    }
                    AggregateFactory.ApplyEvent(aggregate, e);
                    foreach (var policy in policies)
                    {
                        var check = policy.GetType().GetMethod("CheckAsync")!;
                        await (Task)check.Invoke(policy, BindingFlags.DoNotWrapExceptions, null, [command, aggregate, e, tenantCode, ct], null)!;
                    }
                }

                await eventStore.SaveEvents(aggregateType, command.AggregateID, events, tenantCode);
            }
            finally
            {
                aggregateLock.Release();
            }

            foreach (var e in events)
            {
                var subscriberType = typeof(ISubscribeToAsync<>).MakeGenericType(e.GetType());
                var apply = subscriberType.GetMethod("Apply")!;
                foreach (var subscriber in _subscribers.Where(subscriberType.IsInstanceOfType))
                {
                    await (Task)apply.Invoke(subscriber, BindingFlags.DoNotWrapExceptions, null, [e, tenantCode], null)!;
                }
            }
        }

        private static Type FindAggregateType(Type commandType)
        {
            var handlerType = typeof(IHandleCommand<>).MakeGenericType(commandType);
            return commandType.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(Aggregate).IsAssignableFrom(t) && handlerType.IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"No aggregate handles the command '{commandType.Name}'.");
        }

        private static bool IsPolicyFor(Type policyType, Type commandType, Type aggregateType) =>
            PolicyBase(policyType)?.GenericTypeArguments is [var policyCommand, var policyAggregate]
            && policyCommand == commandType && policyAggregate == aggregateType;

        /// <summary>The CommandPolicyBase that the type derives from, or null when it is no policy.</summary>
        private static Type PolicyBase(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CommandPolicyBase<,>))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
