using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using reddit_for_blind;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Telemetry;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using ITelemetry = reddit_for_blind.Interfaces.ITelemetry;

namespace RedditForBlindWPF
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private DateTime startupTime;
		private ITelemetry Telemetry;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			startupTime = DateTime.Now;
			// The scrubber acts both as an initializer and as a processor in the chain. Items are
			// buffered in memory until Flush.
			var configuration = new TelemetryConfiguration(
				RedditAppConstants.AppInsightsInstrumentationKey,
				new InMemoryChannel()
			)
			{
				TelemetryInitializers =
				{
					new AppInsightsScrubber()
				}
			};
			configuration.TelemetryProcessorChainBuilder.Use( p => new AppInsightsScrubber(p)).Build();
			ITelemetry telemetry = new AppInsightsTelemetry(new TelemetryClient(configuration));
			telemetry.SetSessionID(Guid.NewGuid().ToString());
			telemetry.SetApplicationVersion(RedditAppConstants.Version);
			// Debug runs are marked through this property rather than by using a separate key.
#if DEBUG
			telemetry.AddOrUpdateContextProperties(PropertyNames.IsDebug, "true");
#else
			telemetry.AddOrUpdateContextProperties(PropertyNames.IsDebug, "false");
#endif
			telemetry.TrackEvent(EventNames.Startup);
			Telemetry = telemetry;

			// The folders must exist before the default files below are written into them.
			Directory.CreateDirectory(RedditAppConstants.UserConfigBasePath);
			Directory.CreateDirectory(RedditAppConstants.SoundsBasePath);
			Directory.CreateDirectory(RedditAppConstants.TemplatesBasePath);
			// Default sounds are copied only when missing, so files the user has replaced are
			// kept.
			var file = Path.Combine(RedditAppConstants.SoundsBasePath, "Sound_Expandable.wav");
			if (!File.Exists(file))
			{
				var stream = new FileStream(file, FileMode.CreateNew);
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "Storage.Defaults.Sound_Expandable.wav").CopyTo(stream);
				stream.Flush();
				stream.Close();
			}

			var file2 = Path.Combine(RedditAppConstants.SoundsBasePath, "Sound_New_Item.wav");
			if (!File.Exists(file2))
			{
				var stream2 = new FileStream(file2, FileMode.CreateNew);
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "Storage.Defaults.Sound_New_Item.wav").CopyTo(stream2);
				stream2.Flush();
				stream2.Close();
			}

			// Documentation and the template reference files are overwritten on every start so
			// they match the bundled copies.
			using (var stream = new FileStream(Path.Combine(RedditAppConstants.DocumentationBasePath, "documentation.html"), FileMode.Create))
			{
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "docs.documentation.html").CopyTo(stream);
			}

			using (var stream = new FileStream(Path.Combine(RedditAppConstants.TemplatesBasePath, "PostTemplateReference.txt"), FileMode.Create))
			{
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "Storage.Defaults.Templates.PostTemplateReference.txt").CopyTo(stream);
			}

			using (var stream = new FileStream(Path.Combine(RedditAppConstants.TemplatesBasePath, "CommentTemplateReference.txt"), FileMode.Create))
			{
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "Storage.Defaults.Templates.CommentTemplateReference.txt").CopyTo(stream);
			}

			using (var stream = new FileStream(Path.Combine(RedditAppConstants.TemplatesBasePath, "MessageTemplateReference.txt"), FileMode.Create))
			{
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "Storage.Defaults.Templates.MessageTemplateReference.txt").CopyTo(stream);
			}
			// Written to a relative path, which is the working directory. This happens before
			// Tolk.Load so the controller library is in place when Tolk loads.
			using (var stream = new FileStream("nvdaControllerClient64.dll", FileMode.Create))
			{
				typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), "nvdaControllerClient64.dll").CopyTo(stream);
			}

			DavyKager.Tolk.Load();

			var window = new MainWindow(telemetry);
			window.Show();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// The duration is measured in minutes since OnStartup. Flush sends the buffered
			// in-memory items before the process ends.
			Telemetry.TrackEvent(EventNames.Shutdown,
				PropertyNames.DurationMinutes, (DateTime.Now - startupTime).TotalMinutes
			);
			Telemetry.Flush();
			base.OnExit(e);

			DavyKager.Tolk.Unload();
		}
	}
}
