// Stand-in for SharePoint, the host program: site collections and webs, read from the content file that the
// SHAREPOINT_CONTENT environment variable names (stubs/content.xml is a sample).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly XDocument Content = XDocument.Load(ContentPath);
        internal readonly XElement Element;
        private readonly string openedUrl;

        public SPSite(string requestUrl)
        {
            Element = Holding(Content.Root.Elements("site"), "", requestUrl);
            if (Element == null)
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            openedUrl = requestUrl;
        }

        public SPSite(Guid id)
        {
            Element = Content.Root.Elements("site").First(s => (Guid)s.Attribute("id") == id);
            openedUrl = Url;
        }

        internal static string ContentPath =>
            Environment.GetEnvironmentVariable("SHAREPOINT_CONTENT") ?? throw new InvalidOperationException("Set SHAREPOINT_CONTENT to the content file.");

        public Guid ID => (Guid)Element.Attribute("id");
        public string Url => (string)Element.Attribute("url");
        public SPWeb RootWeb => new SPWeb(this, Element.Elements("web").First(w => (string)w.Attribute("url") == ""));
        /// <summary>
        /// An ordinary property with no effect here. In SharePoint it decides whether an
        /// access-denied error redirects the browser to the access-denied page.
        /// </summary>
        public bool CatchAccessDeniedException { get; set; }

        public SPWeb OpenWeb() => new SPWeb(this, Holding(Element.Elements("web"), Url, openedUrl));

        /// <summary>
        /// Releases nothing in this stub, unlike SharePoint, where disposing an SPSite frees the
        /// resources it holds.
        /// </summary>
        public void Dispose() { }

        // The element whose URL (prefix + its url attribute) is the longest that holds the given URL.
        private static XElement Holding(IEnumerable<XElement> elements, string prefix, string url) =>
            elements.Where(e =>
            {
                string own = (prefix + (string)e.Attribute("url")).TrimEnd('/');
                return url.Equals(own, StringComparison.OrdinalIgnoreCase) || url.StartsWith(own + "/", StringComparison.OrdinalIgnoreCase);
            }).OrderByDescending(e => ((string)e.Attribute("url")).Length).FirstOrDefault();
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement Element;

        internal SPWeb(SPSite site, XElement element)
        {
            Site = site;
            Element = element;
        }

        public SPSite Site { get; }
        public string Url => Site.Url + (string)Element.Attribute("url");
        internal string ServerRelativeUrl => new Uri(Url).AbsolutePath;
        public bool IsRootWeb => (string)Element.Attribute("url") == "";
        public bool AllowAnonymousAccess => (bool)Element.Attribute("anonymous");

        // The signed-in user of the current request, as IIS hands it on; null for an anonymous visitor.
        public SPUser CurrentUser
        {
            get
            {
                string login = HttpContext.Current?.Request.ServerVariables["LOGON_USER"];
                return string.IsNullOrEmpty(login) ? null : new SPUser { LoginName = login };
            }
        }

        // A web open to anonymous visitors may be viewed by every user; otherwise by the users it names.
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissions) =>
            AllowAnonymousAccess || Element.Elements("user").Any(u => string.Equals((string)u.Attribute("login"), login, StringComparison.OrdinalIgnoreCase));

        public void Dispose() { }
    }

    public class SPUser
    {
        public string LoginName { get; internal set; }
    }

    public enum SPBasePermissions
    {
        ViewPages
    }

    // The site collection and web of the current request's URL.
    public class SPContext
    {
        private SPContext(string url)
        {
            Site = new SPSite(url);
            Web = Site.OpenWeb();
        }

        public static SPContext Current => new SPContext(HttpContext.Current.Request.Url.AbsoluteUri);
        public SPSite Site { get; }
        public SPWeb Web { get; }
    }

    public static class SPSecurity
    {
        /// <summary>
        /// Runs the code under the caller's identity, unlike SharePoint, which runs it with the
        /// application pool account's rights.
        /// </summary>
        public static void RunWithElevatedPrivileges(Action secureCode) => secureCode();
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        Unexpected
    }

    public enum EventSeverity
    {
        Error
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; }
    }

    // The trace log: standard error.
    public class SPDiagnosticsService
    {
        public static SPDiagnosticsService Local { get; } = new SPDiagnosticsService();

        /// <summary>
        /// id and data are ignored, so output is printed unformatted; SharePoint formats data into
        /// output.
        /// </summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data) =>
            Console.Error.WriteLine("{0} {1}: {2}", category.Name, severity, output);
    }
}
