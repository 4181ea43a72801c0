/*
 * Blanks the device, cloud role and user account fields on Application Insights telemetry and sets
 * a fixed user agent. The class works both as an initializer and as a link in a processor chain.
 * As a processor, it scrubs each item and then passes it to the next processor.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace reddit_for_blind.Telemetry
{
    public class AppInsightsScrubber : ITelemetryInitializer, ITelemetryProcessor
    {
        private ITelemetryProcessor p;

        public AppInsightsScrubber()
        {

        }

        public AppInsightsScrubber(ITelemetryProcessor p)
        {
            this.p = p;
        }

        public void Initialize(ITelemetry telemetry)
        {
            telemetry.Context.Device.Model = "";
            telemetry.Context.Device.NetworkType = "";
            telemetry.Context.Device.OemName = "";
            telemetry.Context.Device.ScreenResolution = "";
            telemetry.Context.Device.Type = "";

            telemetry.Context.Cloud.RoleInstance = "";
            telemetry.Context.Cloud.RoleName = "";

            telemetry.Context.User.AccountId = "";
            telemetry.Context.User.UserAgent = "WPFApp";
        }

        public void Process(ITelemetry item)
        {
            Initialize(item);

            // Forwarding after scrubbing lets the rest of the chain handle the cleaned item.
            p.Process(item);
        }
    }
}
