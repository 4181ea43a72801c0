using System.Collections.Generic;
using System.Linq;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using Reddit;
using reddit_for_blind.Interfaces;
using Reddit.Controllers;

namespace reddit_for_blind.Managers
{
    /// <summary>
    /// This class will manage monitors. Requesting a monitor for a resource that already
    /// has one toggles the existing monitor instead of creating a new one.
    /// </summary>
    public class MonitorManager : IPersistedMonitor<UserSettings>
    {
        /// <summary>
        /// Starts as the settings value at construction and is then updated only through
        /// FileUpdated. Each monitor gets it only when toggled.
        /// </summary>
        public int MonitorRefreshRateInMilliSeconds;
        private bool Sound;

        public Reddit.RedditClient Reddit { get; private set; }
        public ISettingsManager SettingsManager { get; }
        public ISoundPlayer SoundPlayer { get; }
        public StreamedContainer<object> Feed { get; }


        /// <summary>
        /// Stores all monitors that the user currently requested to run.
        /// </summary>
        
        public List<BaseMonitor> ActiveMonitors => AllMonitors.Select(m => m.Value).Where(m => m.IsMonitoring || !MonitorsEnabled).OrderByDescending(m => m.UTCStartMonitor).ToList();
        public bool MonitorsEnabled { get; private set; }
        /// <summary>
        /// Keyed by BaseMonitor.UniqueKey, so one resource never has two monitors.
        /// </summary>
        public Dictionary<string, BaseMonitor> AllMonitors = new Dictionary<string, BaseMonitor>();
        public MonitorManager(Reddit.RedditClient reddit, ISettingsManager settingsManager, ISoundPlayer soundPlayer)
        {
            Reddit = reddit;
            SettingsManager = settingsManager;
            SoundPlayer = soundPlayer;
            Feed = new StreamedContainer<object>(new List<object>());
            MonitorRefreshRateInMilliSeconds = GetRefreshRate(SettingsManager.UserSettings.MonitorSpeed);
            Sound = SettingsManager.UserSettings.MonitorNotificationSound == YesNo.Yes;
            MonitorsEnabled = true;
        }

        private int GetRefreshRate(MonitorSpeed monitorSpeed)
        {
            switch (monitorSpeed)
            {
                case MonitorSpeed.VerySlow:
                    return 20_000;
                case MonitorSpeed.Slow:
                    return 10_000;
                case MonitorSpeed.Medium:
                    return 4_000;
                case MonitorSpeed.Fast:
                    return 2_000;
                case MonitorSpeed.VeryFast:
                    return 1_333;
            }
            // Used for any unknown speed value, the same as VerySlow.
            return 20_000;
        }

        public void AddItems(List<object> newItems)
        {
            if (newItems.IsNullOrEmpty())
                return;
            // New items go to the start, so the newest are read first.
            Feed.AddRangeToStart(newItems);
            if (Sound)
            {
                SoundPlayer.Play(SoundType.NewItem);
            }
        }

        /// <summary>
        /// Toggles monitoring of a subreddit, reusing the existing <see cref="BaseMonitor"/> if there is one.
        /// </summary>
        public bool MonitorSubreddit(Subreddit sr, SubredditPostsSort sort)
        {
            // A new monitor is built only to get its key. If one with that key exists, the new
            // instance is dropped and the existing one is toggled.
            BaseMonitor m = new SubredditMonitor(sr, sort);
            if (!AllMonitors.ContainsKey(m.UniqueKey))
            {
                //If we don't have a monitor, we create one.
                AllMonitors.Add(m.UniqueKey, m);
                // The collector is set only once, when the monitor is added.
                m.SetCollector(AddItems);
            }
            else
                m = AllMonitors[m.UniqueKey];
            m.ToggleMonitoring(MonitorRefreshRateInMilliSeconds);
            return m.IsMonitoring;
        }


        public bool MonitorPostForComments(Post p, PostCommentsSort sort)
        {
            BaseMonitor m = new PostMonitor(p, sort);
            if (!AllMonitors.ContainsKey(m.UniqueKey))
            {
                //If we don't have a monitor, we create one.
                AllMonitors.Add(m.UniqueKey, m);
                m.SetCollector(AddItems);
            }
            else
                m = AllMonitors[m.UniqueKey];
            m.ToggleMonitoring(MonitorRefreshRateInMilliSeconds);
            return m.IsMonitoring;
        }

        public bool MonitorCommentForComments(Comment c, PostCommentsSort sort)
        {
            BaseMonitor m = new CommentMonitor(c, sort);
            if (!AllMonitors.ContainsKey(m.UniqueKey))
            {
                //If we don't have a monitor, we create one.
                AllMonitors.Add(m.UniqueKey, m);
                m.SetCollector(AddItems);
            }
            else
                m = AllMonitors[m.UniqueKey];
            m.ToggleMonitoring(MonitorRefreshRateInMilliSeconds);
            return m.IsMonitoring;
        }

        /// <summary>
        /// We need to get notification of changes in the monitoring speed. To do such, we need to implement this interface.
        /// 
        /// If the refresh rate got changed, we need to disable all the monitors, so the APIController's refresh rate gets updated
        /// and then enable it again.
        /// </summary>
        public void FileUpdated(PersistedID id, UserSettings newValue)
        {
            var newRefreshRate = GetRefreshRate(newValue.MonitorSpeed);
            if (MonitorRefreshRateInMilliSeconds == newRefreshRate)
                return; //Nothing changed.
            MonitorRefreshRateInMilliSeconds = newRefreshRate;
            // ToList takes a snapshot of the monitors before any toggling changes IsMonitoring.
            // The first loop stops them and the second starts them again with the new rate.
            var toRestore = AllMonitors.Where(p => p.Value.IsMonitoring).ToList();
            foreach (var monitor in toRestore)
                monitor.Value.ToggleMonitoring(newRefreshRate);
            foreach (var monitor in toRestore)
                monitor.Value.ToggleMonitoring(newRefreshRate);
        }

        internal void CloseAll()
        {
            foreach (var m in this.AllMonitors)
            {
                if (m.Value.IsMonitoring)
                    m.Value.ToggleMonitoring(this.MonitorRefreshRateInMilliSeconds);
            }
        }

        public bool MonitorUnread()
        {
            BaseMonitor m = new InboxMonitor(Reddit.Account.Messages);
            if (!AllMonitors.ContainsKey(m.UniqueKey))
            {
                AllMonitors.Add(m.UniqueKey, m);
                m.SetCollector(AddItems);
            }
            else
                m = AllMonitors[m.UniqueKey];

            m.ToggleMonitoring(MonitorRefreshRateInMilliSeconds);
            return m.IsMonitoring;
        }

        public bool ToggleSound()
        {
            Sound = !Sound;
            return Sound;
        }

        public bool ToggleMonitors()
        {
            //Remove all non-monitoring monitors.
            if (MonitorsEnabled)
            {
                // Paused monitors are removed before the global disable, so the enable later
                // restarts only the ones that were running.
                var kvs = AllMonitors.Where(m => !m.Value.IsMonitoring).Select(m=>m.Key).ToList();
                foreach (var m in kvs)
                    AllMonitors.Remove(m);

            }

            // When disabling, this stops the running monitors. When enabling, it starts the
            // stopped ones, which is every monitor kept.
            foreach (var m in AllMonitors.Where(a => a.Value.IsMonitoring == MonitorsEnabled).Select(a => a.Value))
                m.ToggleMonitoring(MonitorRefreshRateInMilliSeconds);
            MonitorsEnabled = !MonitorsEnabled;
            return MonitorsEnabled;
        }
    }
}
