using HtmlAgilityPack;
using System.Collections.Generic;

namespace reddit_for_blind.Utils
{
    public class LinkExtractor
    {
        public LinkExtractor(string html)
        {
            Html = html;
        }

        public string Html { get; }

        /// <summary>
        /// The result is (URL, Description)
        /// </summary>
        public List<(string, string)> GetLinks()
        {
            if (Html == null)
            {
                return null;
            }

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(Html);

            List<(string, string)> links = new List<(string, string)>();
            // Only anchors that carry an href are selected; InnerText becomes the description,
            // with any tags inside stripped. Both are read with their HTML entities decoded.
            HtmlNodeCollection documentNodes = document.DocumentNode.SelectNodes("//a[@href]");
            if (documentNodes == null)
                return null;

            foreach (var aTags in documentNodes)
            {
                HtmlAttribute urlAtribute = aTags.Attributes["href"];
                links.Add((urlAtribute.DeEntitizeValue, HtmlEntity.DeEntitize(aTags.InnerText)));
            }
            return links;
        }
    }
}
