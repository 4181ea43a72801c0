/*
 * Implements the app's telemetry interface on top of an Application Insights TelemetryClient. The
 * context setters write session, user, version and global properties onto the client's context, so
 * they apply to later telemetry from that client. TrackEvent takes a flat list of alternating
 * names and values and sorts each value into either string properties or numeric metrics.
 */
using Microsoft.ApplicationInsights;
using reddit_for_blind.Interfaces;
using System;
using System.Collections.Generic;

namespace reddit_for_blind.Telemetry
{
    public class AppInsightsTelemetry : ITelemetry
    {

        public AppInsightsTelemetry(TelemetryClient client)
        {
            Client = client;
        }

        private TelemetryClient Client { get; }

        public void AddOrUpdateContextProperties(string property, string value)
        {
            Client.Context.GlobalProperties[property] = value;
        }

        public void Flush() => Client.Flush();

        public void SetApplicationVersion(string version)
        {
            Client.Context.Component.Version = version;
        }

        public void SetSessionID(string id)
        {
            Client.Context.Session.Id = id;
        }

        public void SetUserID(string id)
        {
            Client.Context.User.Id = id;
        }

        public void TrackEvent(string eventName, params Object[] propertyValues)
        {
            // An odd count leaves a name without a value, and the event is dropped without being
            // sent.
            if(propertyValues.Length % 2 != 0)
            {
                return;
            }

            else if(propertyValues.Length == 0)
            {
                // With no pairs, the event is sent without properties or metrics.
                Client.TrackEvent(eventName, null, null);
                return;
            }

            var properties = new Dictionary<string, string>();
            var metrics = new Dictionary<string, double>();

            // Steps by two: index kvp holds the name and kvp+1 its value. For example, ("count",
            // 3, "mode", "dark") gives the metric count=3.0 and the property mode=dark.
            for (int kvp = 0; kvp < propertyValues.Length; kvp += 2)
            {
                // A non-string name throws even if earlier pairs were valid, and nothing is sent.
                if (!(propertyValues[kvp] is string propertyName))
                {
                    throw new InvalidOperationException(message: $"tememetry property name must be a string, instead got {propertyValues[kvp]?.GetType()}");
                }
                var val = propertyValues[kvp + 1];

                switch (val)
                {
                    case string stringValue:
                        // Dictionary.Add throws ArgumentException when a name repeats within one
                        // call.
                        properties.Add(propertyName, stringValue);
                        break;
                    case char charValue:
                        properties.Add(propertyName, charValue.ToString());
                        break;
                    case double doubleValue:
                        metrics.Add(propertyName, doubleValue);
                        break;
                    case int intValue:
                        metrics.Add(propertyName, (double)intValue);
                        break;
                    case float floatValue:
                        metrics.Add(propertyName, (double)floatValue);
                        break;
                    case decimal decimalValue:
                        metrics.Add(propertyName, Convert.ToDouble(decimalValue));
                        break;
                    case uint uintValue:
                        metrics.Add(propertyName, uintValue);
                        break;
                    case short shortValue:
                        metrics.Add(propertyName, shortValue);
                        break;
                    case byte byteValue:
                        metrics.Add(propertyName, byteValue);
                        break;
                    // Any other type, including null, long and bool, throws NotSupportedException.
                    default:
                        throw new NotSupportedException(message: $"Telemetry value must be string or double, instead got {propertyValues[kvp+1]?.GetType()}");
                }
            }

            Client.TrackEvent(eventName, properties, metrics);
        }

        public void TrackException(Exception e)
        {
            Client.TrackException(e);
        }
    }
}
