/*
 * Telemetry sink that sets user, session and version ids and context properties, records named
 * events with values and exceptions, and flushes.
 */
using System;

namespace reddit_for_blind.Interfaces
{
    public interface ITelemetry
    {
        void AddOrUpdateContextProperties(string property, string value);

        void SetUserID(string id);

        void SetSessionID(string id);

        void SetApplicationVersion(string version);

        void TrackEvent(string eventName, params object[] propertyValues);

        void TrackException(Exception e);

        void Flush();
    }
}
