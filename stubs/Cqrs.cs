// Stand-in for the maker's framework (B3.CQRS.Core.*): the command, event and aggregate types that
// Inventory.Core builds on, written from how it calls them. Not the maker's code.
using System.Reflection;
using B3.CQRS.Core.CQRS;
using B3.CQRS.Core.EventStore;

namespace B3.CQRS.Core.Base
{
    public abstract class DomainCommand
    {
        public Guid ID { get; set; }
        public Guid AggregateID { get; set; }
        public string CreatedBy { get; set; }
    }

    public abstract class DomainEvent
    {
        public Guid ID { get; set; }
        public Guid AggregateID { get; set; }
        /// <summary>UTC; the command sender stamps it where a handler left it unset.</summary>
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public bool IsArchived { get; set; }
    }

    public abstract class Aggregate
    {
        public Guid AggregateID { get; set; }
    }

    public abstract class ValueObject<T> where T : ValueObject<T>
    {
    }

    public static class AggregateFactory
    {
        /// <summary>
        /// A new T with every stored event of the aggregate applied in order; with no events its
        /// AggregateID stays Guid.Empty.
        /// </summary>
        public static async Task<T> GetHydratedAggregate<T>(Guid aggregateID, string tenantCode, IEventStore eventStore, CancellationToken ct = default)
            where T : Aggregate, new()
        {
            var aggregate = new T();
            foreach (var e in await eventStore.LoadEventsFor<T>(aggregateID, tenantCode, ct))
            {
                ApplyEvent(aggregate, e);
            }
            return aggregate;
        }

        internal static async Task<Aggregate> GetHydratedAggregate(Type aggregateType, Guid aggregateID, string tenantCode, IEventStore eventStore, CancellationToken ct)
        {
            var method = typeof(AggregateFactory).GetMethod(nameof(GetHydratedAggregate), 1, [typeof(Guid), typeof(string), typeof(IEventStore), typeof(CancellationToken)])!
                .MakeGenericMethod(aggregateType);
            var task = (Task)method.Invoke(null, [aggregateID, tenantCode, eventStore, ct]);
            await task;
            return (Aggregate)task.GetType().GetProperty("Result")!.GetValue(task);
        }

        /// <summary>Applies the event through the aggregate's IApplyEvent of its type, where it has one.</summary>
        internal static void ApplyEvent(Aggregate aggregate, DomainEvent e)
        {
            var applyType = typeof(IApplyEvent<>).MakeGenericType(e.GetType());
            if (applyType.IsInstanceOfType(aggregate))
            {
                applyType.GetMethod("Apply")!.Invoke(aggregate, BindingFlags.DoNotWrapExceptions, null, [e], null);
            }
        }
    }
}

namespace B3.CQRS.Core.CQRS
{
    using B3.CQRS.Core.Base;

    public interface IHandleCommand<TCommand> where TCommand : DomainCommand
    {
        IEnumerable<DomainEvent> Handle(TCommand c);
    }

    public interface IApplyEvent<TEvent> where TEvent : DomainEvent
    {
        void Apply(TEvent e);
    }

    public interface ICommandSender
    {
        Task SendCommand(DomainCommand command, string tenantCode, CancellationToken ct);
    }

    /// <summary>A rule checked on each event that a command produces; throwing rejects the command.</summary>
    public abstract class CommandPolicyBase<TCommand, TAggregate>
        where TCommand : DomainCommand
        where TAggregate : Aggregate
    {
        public abstract Task CheckAsync(TCommand command, TAggregate aggregateAfterApplyingNewEvents, DomainEvent newlyProducedEvent, string tenantCode, CancellationToken ct);
    }
}

namespace B3.CQRS.Core.ReadModel
{
    using B3.CQRS.Core.Base;

    public interface ISubscribeToAsync<TEvent> where TEvent : DomainEvent
    {
        Task Apply(TEvent e, string tenantCode);
    }
}
