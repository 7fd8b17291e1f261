// Stand-in for SharePoint Server publishing (Microsoft.SharePoint.Publishing): image renditions, friendly URLs and
// navigation terms, from the content file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Taxonomy;

namespace Microsoft.SharePoint.Publishing
{
    public class ImageRendition
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class ImageRenditionCollection : List<ImageRendition>
    {
        private readonly SPSite site;

        internal ImageRenditionCollection(SPSite site) : base(site.Element.Elements("rendition").Select(r => new ImageRendition
        {
            Name = (string)r.Attribute("name"),
            Width = (int)r.Attribute("width"),
            Height = (int)r.Attribute("height")
        }))
        {
            this.site = site;
        }

        // Saves the collection as the site collection's renditions.
        public void Update()
        {
            site.Element.Elements("rendition").Remove();
            site.Element.Add(this.Select(r => new XElement("rendition", new XAttribute("name", r.Name), new XAttribute("width", r.Width), new XAttribute("height", r.Height))));
            site.Content.Save(SPSite.ContentPath);
        }
    }

    public static class SiteImageRenditions
    {
        public static ImageRenditionCollection GetRenditions(SPSite site) => new ImageRenditionCollection(site);
    }
}

namespace Microsoft.SharePoint.Publishing.Navigation
{
    // Friendly URLs: a request for a path that is no file of the site renders the site's page, and that path is the
    // resolved display URL of the request.
    public class FriendlyUrlModule : IHttpModule
    {
        internal const string Key = "FriendlyUrl";

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) =>
            {
                HttpContext context = application.Context;
                if (File.Exists(context.Request.PhysicalPath))
                    return;
                if (!Directory.Exists(context.Request.PhysicalPath))
                    context.Items[Key] = context.Request.Path;
                context.RewritePath("~/default.aspx");
            };
        }

        public void Dispose() { }
    }

    public class TaxonomyNavigationContext
    {
        public static TaxonomyNavigationContext Current => new TaxonomyNavigationContext();

        public string ResolvedDisplayUrl => HttpContext.Current.Items[FriendlyUrlModule.Key] as string ?? HttpContext.Current.Request.Path;
    }

    public enum NavigationLinkType
    {
        SimpleLink,
        FriendlyUrl
    }

    public class NavigationTermProperty
    {
        internal NavigationTermProperty(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public abstract class NavigationTermSetItem
    {
        public string Title { get; internal set; }
    }

    // A term's navigation settings from the content file: url (its friendly URL segment), link (a simple link),
    // hover and exclude (from global navigation).
    public class NavigationTerm : NavigationTermSetItem
    {
        private readonly Term term;
        private readonly SPWeb web;

        private NavigationTerm(Term term, SPWeb web)
        {
            this.term = term;
            this.web = web;
            Title = term.Name;
        }

        /// <summary>
        /// siteMapProviderName is ignored and the term is wrapped as it stands. In SharePoint this
        /// method resolves the term's navigation settings through the named site map provider.
        /// </summary>
        public static NavigationTerm GetAsResolvedByWeb(Term term, SPWeb web, string siteMapProviderName) => new NavigationTerm(term, web);

        public NavigationTermProperty FriendlyUrlSegment =>
            new NavigationTermProperty((string)term.Element.Attribute("url") ?? term.Name.ToLower().Replace(' ', '-'));

        public string HoverText => (string)term.Element.Attribute("hover");
        public bool ExcludeFromGlobalNavigation => (bool?)term.Element.Attribute("exclude") ?? false;
        public NavigationLinkType LinkType => term.Element.Attribute("link") == null ? NavigationLinkType.FriendlyUrl : NavigationLinkType.SimpleLink;
        public NavigationTerm Parent => term.Parent == null ? null : new NavigationTerm(term.Parent, web);

        private string FriendlyUrl => (Parent == null ? web.ServerRelativeUrl.TrimEnd('/') : Parent.FriendlyUrl) + "/" + FriendlyUrlSegment.Value;

        public string GetResolvedDisplayUrl(string browserQueryString) =>
            (LinkType == NavigationLinkType.SimpleLink ? (string)term.Element.Attribute("link") : FriendlyUrl)
            + (string.IsNullOrEmpty(browserQueryString) ? "" : "?" + browserQueryString);
    }
}
