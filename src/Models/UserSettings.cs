/*
 * Holds the user's preferences as one object that Newtonsoft.Json reads and writes. Every property
 * carries a DefaultValue. JsonProperty with DefaultValueHandling.Populate fills in that value when
 * a saved file lacks the key, so a file written before a property existed still loads with usable
 * values. Enum properties go through StringEnumConverter, so they are stored as member names
 * rather than numbers. DisplayName supplies a human-readable label for each property.
 */
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using reddit_for_blind.Enums;
using reddit_for_blind.Utils;

namespace reddit_for_blind.Models
{
    public class UserSettings
    {

        /// <summary>
        /// Off by default and stored as the YesNo member name, so renaming YesNo members would
        /// leave existing files with names the converter cannot map back.
        /// </summary>
        [DefaultValue(YesNo.No)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Monitor inbox on app start")]
        public YesNo MonitorInbox { get; set; }


        /// <summary>
        /// Falls back to Stay when the key is absent from the saved JSON.
        /// </summary>
        [DefaultValue(MonitorFocusBehavior.Stay)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Monitor feed focus behavior")]
        public MonitorFocusBehavior MonitorFocusBehavior { get; set; }



        /// <summary>
        /// Slow unless the saved file names another MonitorSpeed member.
        /// </summary>
        [DefaultValue(MonitorSpeed.Slow)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Monitor refresh rate, faster means less bandwidth for your regular use")]
        public MonitorSpeed MonitorSpeed { get; set; }

        /// <summary>
        /// Sound is on by default, unlike inbox monitoring, which is off.
        /// </summary>
        [DefaultValue(YesNo.Yes)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Monitor plays sound notification")]
        public YesNo MonitorNotificationSound { get; set; }


        /// <summary>
        /// Template numbers are plain ints written as numbers in JSON, not names. Between(1, 5)
        /// marks the span, and DefaultValue(1) picks its start; an int left at its zero value would
        /// fall outside that span.
        /// </summary>
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [Between(1, 5)]
        [DisplayName("Default post template")]
        public int DefaultPostTemplate { get; set; }

        /// <summary>
        /// Same 1 to 5 span and default of 1 as the post template.
        /// </summary>
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [Between(1, 5)]
        [DisplayName("Default comment template")]
        public int DefaultCommentTemplate { get; set; }

        /// <summary>
        /// Same 1 to 5 span and default of 1 as the other templates.
        /// </summary>
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [Between(1, 5)]
        [DisplayName("Default message template")]
        public int DefaultMessageTemplate { get; set; }

        /// <summary>
        /// The front page and subreddit listings share the SubredditPostsSort type, and both
        /// default to New.
        /// </summary>
        [DefaultValue(SubredditPostsSort.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default Reddit front page sort")]
        public SubredditPostsSort DefaultRedditFrontPageSort { get; set; }

        [DefaultValue(SubredditPostsSort.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default subreddit posts sort")]
        public SubredditPostsSort DefaultSubredditPostsSort { get; set; }

        /// <summary>
        /// Comment sorting uses its own enum, PostCommentsSort, so its values are not
        /// interchangeable with the post sorts.
        /// </summary>
        [DefaultValue(PostCommentsSort.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default comment sort")]
        public PostCommentsSort DefaultPostCommentsSort { get; set; }

        /// <summary>
        /// Search has its own PostSearchSort enum, also defaulting to New.
        /// </summary>
        [DefaultValue(PostSearchSort.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default post search sort")]
        public PostSearchSort DefaultPostSearchSort { get; set; }

        /// <summary>
        /// Post history and overview use HistorySortWithNewForced, while comment history uses
        /// HistorySort; the types differ, so a value cannot be copied between them without
        /// conversion.
        /// </summary>
        [DefaultValue(HistorySortWithNewForced.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default post history sort")]
        public HistorySortWithNewForced DefaultPostHistorySort { get; set; }

        /// <summary>
        /// Timeframe paired with the post history sort, defaulting to All.
        /// </summary>
        [DefaultValue(TopTimeframe.All)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default post history top timeframe")]
        public TopTimeframe DefaultPostHistoryTopSortTimeframe { get; set; }

        /// <summary>
        /// Submitted is the filter used when the key is missing.
        /// </summary>
        [DefaultValue(PostHistoryFilter.Submitted)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default post history filter")]
        public PostHistoryFilter DefaultPostHistoryFilter { get; set; }

        /// <summary>
        /// Comment history is the one history setting typed as HistorySort.
        /// </summary>
        [DefaultValue(HistorySort.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default comment history sort")]
        public HistorySort DefaultCommentHistorySort { get; set; }

        /// <summary>
        /// Timeframe paired with the comment history sort, defaulting to All.
        /// </summary>
        [DefaultValue(TopTimeframe.All)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default comment history top timeframe")]
        public TopTimeframe DefaultCommentHistoryTopSortTimeframe { get; set; }

        [DefaultValue(HistorySortWithNewForced.New)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default overview sort")]
        public HistorySortWithNewForced DefaultOverviewSort { get; set; }

        /// <summary>
        /// Timeframe paired with the overview sort, defaulting to All.
        /// </summary>
        [DefaultValue(TopTimeframe.All)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [DisplayName("Default overview top timeframe")]
        public TopTimeframe DefaultOverviewTopSortTimeframe { get; set; }

        /// <summary>
        /// DefaultValue attributes set nothing on a new object by themselves. This call is what
        /// keeps a settings object built in code from starting with zero enums and templates at 0.
        /// </summary>
        public UserSettings()
        {
            this.InitializePropertyDefaultValues();
        }
    }
}
