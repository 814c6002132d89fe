/*
 * Event-sourced aggregate for one counting session. Each Handle method turns a command into events
 * without touching state, and each Apply method changes state from an event, so state is rebuilt
 * by replaying events in order. A start event must be applied before completion is handled,
 * because completion checks StartedAt; an unstarted session yields only an error event. Abandon
 * makes no such check. Status moves from InProgress to Completed or Abandoned, while the handlers
 * look only at StartedAt, not at Status.
 */
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;
using Inventory.Core.Domain.CountingSession.Commands;
using Inventory.Core.Domain.CountingSession.Events;
using System.Collections.Generic;

namespace Inventory.Core.Domain.CountingSession.Model
{
    public class CountingSession : Aggregate,
        IHandleCommand<StartCountingSession>,
        IHandleCommand<CompleteCountingSession>,
        IHandleCommand<AbandonCountingSession>,
        IApplyEvent<CountingSessionStarted>,
        IApplyEvent<CountingSessionCompleted>,
        IApplyEvent<CountingSessionAbandoned>,
        IApplyEvent<CountingSessionErrorOccurred>
    {
        public string LocationFriendlyID { get; set; }

        public string Platform { get; set; }

        public string Source { get; set; }

        public string CountedBy { get; set; }
        
        public DateTime StartedAt { get; set; }

        public DateTime? CompletedAt { get; set; }

        public CountingSessionStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// HasError is true once any CountingSessionErrorOccurred has been applied, and nothing
        /// here clears ErrorMessage afterwards.
        /// </summary>
        public bool HasError => !String.IsNullOrEmpty(this.ErrorMessage);

        public int ItemsCountedTotal { get; set; }

        public int ItemsWithVariance { get; set; }

        public decimal TotalVarianceValue { get; set; }

        public int ReordersTriggered { get; set; }

        public IEnumerable<DomainEvent> Handle(StartCountingSession c)
        {
            // Platform and Source are trimmed here, so a whitespace-only Platform becomes an empty
            // string and is then rejected by Apply.
            yield return new CountingSessionStarted { ID = Guid.NewGuid(), AggregateID = c.AggregateID, CreatedBy = c.CreatedBy, Created = DateTime.UtcNow, LocationFriendlyID = c.LocationFriendlyID, Platform = c.Platform?.Trim(), Source = c.Source?.Trim() };
        }

        public void Apply(CountingSessionStarted e)
        {
            // Validation happens in Apply, not Handle, so an invalid start event is still produced
            // and only throws when it is applied.
            if(String.IsNullOrEmpty(e.LocationFriendlyID))
            {
                throw new ArgumentNullException(nameof(e.LocationFriendlyID));
            }

            if (String.IsNullOrEmpty(e.Platform))
            {
                throw new ArgumentNullException(nameof(e.Platform));
            }


            this.AggregateID = e.AggregateID;
            this.LocationFriendlyID = e.LocationFriendlyID;
            this.Platform = e.Platform;
            this.Source = e.Source;
            this.CountedBy = e.CreatedBy;
            // StartedAt takes the event's Created time. Completion and abandonment both measure
            // their elapsed time from it.
            this.StartedAt = e.Created;
            this.Status = CountingSessionStatus.InProgress;
        }
        public IEnumerable<DomainEvent> Handle(CompleteCountingSession c)
        {
            // A default StartedAt means no CountingSessionStarted has been applied to this
            // aggregate.
            if (this.StartedAt == default)
            {
                // Only the error event is yielded; an unstarted session is not completed.
                yield return new CountingSessionErrorOccurred
                {
                    ID = Guid.NewGuid(),
                    AggregateID = c.AggregateID,
                    CreatedBy = c.CreatedBy,
                    Created = DateTime.UtcNow,
                    ErrorMessage = Configuration.Constants.ERR_COUNTING_SESSION_NOT_STARTED
                };
                // yield break ends the iterator, so no completion event follows the error event.
                yield break;
            }

            // For example, a session started at 10:00 UTC and completed at 10:45 UTC gets a
            // Duration of 45 minutes.
            TimeSpan duration = DateTime.UtcNow - this.StartedAt;

            yield return new CountingSessionCompleted { ID = Guid.NewGuid(), AggregateID = c.AggregateID, CreatedBy = c.CreatedBy, Created = DateTime.UtcNow, LocationFriendlyID = c.LocationFriendlyID, Platform = c.Platform?.Trim(), Source = c.Source?.Trim(), Duration = duration, ItemsCountedTotal = c.ItemsCountedTotal };
        }

        public void Apply(CountingSessionCompleted e)
        {
            this.CompletedAt = e.Created;
            this.Status = CountingSessionStatus.Completed;
            this.ItemsCountedTotal = e.ItemsCountedTotal;

            // Completion overwrites location, platform, source and CountedBy with the completing
            // command's values, so CountedBy ends up as whoever completed the session, not whoever
            // started it.
            this.LocationFriendlyID = e.LocationFriendlyID;
            this.Platform = e.Platform;
            this.Source = e.Source;
            this.CountedBy = e.CreatedBy;
        }

        public IEnumerable<DomainEvent> Handle(AbandonCountingSession c)
        {
            // There is no start check here: if StartedAt is still default, ElapsedTime measures
            // from DateTime.MinValue.
            TimeSpan elapsedTime = DateTime.UtcNow - this.StartedAt;

            yield return new CountingSessionAbandoned { ID = Guid.NewGuid(), AggregateID = c.AggregateID, CreatedBy = c.CreatedBy, Created = DateTime.UtcNow, Platform = c.Platform?.Trim(), Source = c.Source?.Trim(), ElapsedTime = elapsedTime, Reason = c.Reason?.Trim(), ItemsCountedBeforeAbandonment = c.ItemsCountedBeforeAbandonment };
        }

        public void Apply(CountingSessionAbandoned e)
        {
            // CompletedAt also records the abandonment time, so it marks when the session ended
            // either way.
            this.CompletedAt = e.Created;
            this.Status = CountingSessionStatus.Abandoned;
          
            // The partial count replaces ItemsCountedTotal, so that field holds either the
            // completed total or the abandoned count, depending on how the session ended.
            this.ItemsCountedTotal = e.ItemsCountedBeforeAbandonment;
            this.Source = e.Source;
            this.Platform = e.Platform;
        }

        public void Apply(CountingSessionErrorOccurred e)
        {
           this.ErrorMessage = e.ErrorMessage;
        }
    }
}
