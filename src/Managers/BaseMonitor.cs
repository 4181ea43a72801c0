/*
 * Defines the common shape of a monitor that hands each batch of new items to a collector
 * callback, and a monitor that watches unread private messages. Toggling checks whether monitoring
 * is currently on, attaches or detaches the event handler to match, and then asks the message
 * controller to switch its polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reddit.Controllers;
using Reddit.Controllers.EventArgs;
using Reddit.Things;

namespace reddit_for_blind.Managers
{
    public abstract class BaseMonitor
    {
        public virtual DateTime UTCStartMonitor { get; set; }
        /// <summary>
        /// Receives each batch of new items. It stays null until SetCollector is called, and while
        /// it is null the inbox handler drops every batch.
        /// </summary>
        public virtual Action<List<object>> Collector { get; protected set; }
        public abstract void SetCollector(Action<List<object>> collector);
        public abstract bool IsMonitoring { get; }
        public abstract bool ToggleMonitoring(int refreshRate);
        public abstract string HumanReadableWhatIsBeingTracked { get; }
        public abstract string UniqueKey { get; }
    }

    public class InboxMonitor : BaseMonitor
    {
        public InboxMonitor(PrivateMessages PM)
        {
            this.PM = PM;
        }

        public override void SetCollector(Action<List<object>> collector)
        {
            Collector = collector;
        }

        private void RegisterHandler()
        {
            this.PM.UnreadUpdated += NewStuff;
        }
        private void UnregisterHandler()
        {
            this.PM.UnreadUpdated -= NewStuff;
        }
        private void NewStuff(object sender, MessagesUpdateEventArgs e)
        {
            if (e == null || e.Added == null || this.Collector == null)
                return;
            // Null entries are removed and the batch is passed on as a plain object list, so the
            // collector needs no knowledge of message types.
            this.Collector(e.Added.Where(o => o != null).Cast<object>().ToList());
        }

        public override bool IsMonitoring => this.PM.PrivateMessagesUnreadIsMonitored();
        public override string HumanReadableWhatIsBeingTracked => "Your inbox";
        public override string UniqueKey => "Inbox";
        public PrivateMessages PM { get; }

        public override bool ToggleMonitoring(int RefreshRate)
        {
            // Stamped on every call, whether monitoring starts or stops.
            this.UTCStartMonitor = DateTime.UtcNow;
            if (!IsMonitoring)
            {
                RegisterHandler();
            }
            else
            {
                UnregisterHandler();
            }
            // The handler is attached before this call when monitoring was off, so no batch from
            // the newly started polling is missed.
            return this.PM.MonitorUnread(null, RefreshRate, null, null, null, true);
        }
    }
}
