/*
 * Checks the program's shipped defaults. Every embedded resource it reads must be present in the
 * assembly. The shipped key map must come back unchanged after a load and a store. Each of the
 * five shipped templates must read an item without errors. The last two tests run inside an App
 * that is disposed when its using block ends.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Managers;
using reddit_for_blind.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static reddit_for_blind.Tests.App;

namespace reddit_for_blind.Tests
{
    /// <summary>
    /// The default user files shipped inside the program.
    /// </summary>
    public class DefaultFilesTests
    {
        [Fact]
        public void EveryResourceTheProgramReadsIsShipped()
        {
            // These are the fixed resources. GetManifestResourceStream with a type prefixes each
            // name with that type's namespace, so these names are relative to RedditAppConstants'
            // namespace.
            var names = new List<string> { "Storage.Defaults.KeyMap.txt", "Storage.Defaults.Sound_Expandable.wav", "Storage.Defaults.Sound_New_Item.wav",
                "docs.documentation.html", "nvdaControllerClient64.dll" };
            foreach (var kind in new[] { "Post", "Comment", "Message" })
            {
                // Each kind adds one reference file and templates 1 to 5, which is 6 names. The 3
                // kinds give 18 names, plus the 5 above, 23 in all.
                names.Add("Storage.Defaults.Templates." + kind + "TemplateReference.txt");
                for (var i = 1; i <= 5; i++)
                    names.Add("Storage.Defaults.Templates." + kind + "Template" + i + ".txt");
            }
            foreach (var name in names)
                Assert.True(typeof(RedditAppConstants).Assembly.GetManifestResourceStream(typeof(RedditAppConstants), name) != null, name);
        }

        [Fact]
        public void ShippedKeyMapLoadsAsItIsStored()
        {
            using (var app = new App())
            {
                var loaded = new KeyMapLoader().LoadFromPath(FilesManager.GetPath(PersistedID.KeyMap));
                // The resource is stored with CRLF line ends, so they are converted to
                // Environment.NewLine before comparing with what KeyMapStorer writes back.
                var shipped = new KeyMapLoader().GetDefault().Replace("\r\n", Environment.NewLine);
                Assert.Equal(shipped, new KeyMapStorer().KeyMapToString(loaded));
            }
        }

        [Fact]
        public void EveryShippedTemplateReadsItemsWithoutErrors()
        {
            using (var app = new App(StartTests.World, "tok-alice"))
            {
                var templates = new[] { ActionType.Template1, ActionType.Template2, ActionType.Template3, ActionType.Template4, ActionType.Template5 };
                // The steps first open a listing and read its first item with each template.
                // NavigateRight follows, then the five templates again. A new tab, two Downs and
                // Confirm come next, then the five templates a third time.
                var steps = new List<Step> { ActionType.NavigateDown, ActionType.Confirm };
                steps.AddRange(templates.Select(t => (Step)t));
                steps.Add(ActionType.NavigateRight);
                steps.AddRange(templates.Select(t => (Step)t));
                steps.AddRange(new Step[] { ActionType.NewTab, ActionType.NavigateDown, ActionType.NavigateDown, ActionType.Confirm });
                steps.AddRange(templates.Select(t => (Step)t));
                app.Run(steps.ToArray());
                // Blank speech is dropped so the indexes count only real texts. Ranges 3-7, 9-13
                // and 18-22 are the three passes of five template readings, 23 texts in all.
                var spoken = app.Spoken.Where(t => t.Trim() != "").ToList();
                Assert.DoesNotContain("Line ", app.Transcript);
                Assert.All(spoken.GetRange(3, 5), t => Assert.Contains("Span explained", t));
                Assert.All(spoken.GetRange(9, 5), t => Assert.True(t.Contains("alice") || t.Contains("My own note"), t));
                Assert.All(spoken.GetRange(18, 5), t => Assert.True(t.Contains("bob") || t.Contains("At noon"), t));
                Assert.Equal(23, spoken.Count);
            }
        }
    }
}
