/*
 * Renders Bootstrap-style navigation markup for a SharePoint page from a managed metadata term
 * set, in one of three modes set by the navigationType attribute: a main dropdown menu, a
 * left-hand list or a breadcrumb. Page_Load reads its settings from the control's attributes and
 * puts a Home-only list in the literal. When Source mentions the term store, it hands off to
 * getMainNav, getLeftNav or getBreadcrumbNav. These fetch the term set through getNavigationTerms
 * and walk it with buildNavigation or getPathInfo, which append to the shared navigationHTML field
 * and can drop links through checkPermissions. Only the main menu is cached, and Page_Load wraps
 * the final literal in a nav container.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;

namespace VelnoRa.CONTROLTEMPLATES.Navigation
{
    /// <summary>
    /// Settings come from the control's Attributes, the attributes written on the control's tag,
    /// and are read again on every load.
    /// </summary>
    public class VelnoRa : UserControl
    {
        protected Panel pnlNavigationControl;
        protected Literal litNavigation;

        /// <summary>
        /// Accumulator shared by buildNavigation and getPathInfo, which only ever append to it. A
        /// build must therefore start from an empty string, and getMainNav sets it back to "" once
        /// the HTML has been used or cached.
        /// </summary>
        protected string navigationHTML = "";
        /// <summary>
        /// Set only by getLeftNav to the last URL segment, lowercased, with hyphens turned into
        /// spaces. buildNavigation compares lowercased term titles against it to mark the current
        /// left-hand item.
        /// </summary>
        protected string currentTerm = "";

        /// <summary>
        /// Filled from attributes on each Page_Load. attrTermGroup may then be rewritten to a
        /// site-collection group name before any lookup.
        /// </summary>
        public string attrTermStore;
        public string attrTermGroup;
        public string attrTermSet;
        public string attrCSS;
        public string attrNavType;


        protected void Page_Load(object sender, EventArgs e)
        {
            // Term store navigation is built only when this value contains "term store" in any
            // letter case.
            string strSource = Attributes["Source"];

            attrTermStore = Attributes["TermStoreName"];
            attrTermGroup = Attributes["TermStoreGroup"];
            attrTermSet = Attributes["TermSet"];
            attrCSS = Attributes["CssClass"];
            attrNavType = Attributes["navigationType"];

            // Without a value the mode defaults to MAIN. Otherwise the value is uppercased so
            // that, for example, "left" matches NavigationType.Left. A value that matches none of
            // the three constants skips both switches below, so only the empty nav wrapper is
            // output.
            if (String.IsNullOrEmpty(attrNavType))
                attrNavType = NavigationType.Main;
            else
                attrNavType = attrNavType.ToUpper();

            // These strings are not used as list tags. They wrap whatever the literal holds at the
            // very end of Page_Load.
            string ul = "<nav class='navbar navbar-default'> <div class='nav-collapse'>";
            string endUl = "</div></nav>";

            if (attrTermGroup == "~Site Collection~")
            {
                attrTermGroup = SPContext.Current.Site.RootWeb.Url;
                attrTermGroup = attrTermGroup.Replace("http://", "");
                attrTermGroup = attrTermGroup.Replace("https://", "");
                attrTermGroup = "Site Collection - " + attrTermGroup;
            }

            //Create Nav Root Ul
            switch (attrNavType)
            {
                // Each mode first gets a Home-only list. It stays as the output when Source does
                // not select the term store, or when a builder throws before it sets the literal.
                case NavigationType.Main:
                    litNavigation.Text = "<ul class='nav " + attrCSS + "'><li class='dropdown'><a href='/'>Home</a></li></ul>";
                    break;
                case NavigationType.Left:
                    litNavigation.Text = "<ul class='leftnav " + attrCSS + "'><li><a href='/'>Home</a></li></ul>";
                    break;
                case NavigationType.Breadcrumb:
                    litNavigation.Text = "<ul class='breadcrumb " + attrCSS + "'><li><a href='/'>Home</a></li></ul>";
                    break;
            }

            if (strSource.IndexOf("term store", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try
                {
                    // A new SPSite and SPWeb are opened from the current web's URL and disposed
                    // when this block ends. The builders use them for navigation-term resolution
                    // and for reading the site collection URL.
                    using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            bool attrSecurityTrimming = false;
                            // Trimming is on when the SecurityTrimming attribute contains "true"
                            // in any case.
                            if (Attributes["SecurityTrimming"].IndexOf("true", StringComparison.OrdinalIgnoreCase) >= 0) { attrSecurityTrimming = true; }
                            // The login name becomes part of cache keys and is passed to
                            // checkPermissions. "Anonymous" acts as a marker that checkPermissions
                            // recognises, and for it the web's anonymous-access setting is used in
                            // place of a user permission check.
                            string currentUserName = "";
                            if (web.CurrentUser != null)
                            {
                                currentUserName = web.CurrentUser.LoginName;
                            }
                            else
                            {
                                currentUserName = "Anonymous";
                            }

                            switch (attrNavType)
                            {
                                case NavigationType.Main:
                                    getMainNav(web, site, attrSecurityTrimming, currentUserName);
                                    break;
                                case NavigationType.Left:
                                    getLeftNav(web, site, attrSecurityTrimming, currentUserName);
                                    break;
                                case NavigationType.Breadcrumb:
                                    getBreadcrumbNav(web, site, attrSecurityTrimming, currentUserName);
                                    break;
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building is written to the SharePoint trace log twice, and
                    // the page still renders with the Home-only list in place.
                    SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("My Category", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                    SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("My Category", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.StackTrace, new object[] { ex.StackTrace });
                }
            }


            // This wrapping runs for every mode and also after a failure, so the output always
            // sits inside the nav container.
            litNavigation.Text = ul + litNavigation.Text + endUl;
        }

        #region GetSetNavigation
        /// <summary>
        /// Builds the main dropdown menu, using the ASP.NET application cache for the finished
        /// HTML. The active top item is marked on every request, because it depends on the current
        /// URL and not on the cached markup.
        /// </summary>
        private void getMainNav(SPWeb web, SPSite site, bool attrSecurityTrimming, string currentUserName)
        {
            string key;
            // A missing attribute converts to 0, which gives cache entries that expire as they are
            // inserted. A non-numeric value throws, and Page_Load logs the exception.
            int cacheHours = Convert.ToInt32(Attributes["CacheTimeoutInHours"]);

            if (attrSecurityTrimming)
            {
                // With trimming, the markup differs per user, so the key starts with the login
                // name, for example "user1 - Group - Set". ClearApplicationCache relies on that
                // prefix when clearing one user's entries.
                key = string.Format("{0} - {1} - {2}", currentUserName, attrTermGroup, attrTermSet);
            }
            else
            {
                key = string.Format("Navigation - {0} - {1}", attrTermGroup, attrTermSet);
            }


            // The value "All" empties the whole application cache, including entries that this
            // control did not make. Any other value removes only keys that begin with the current
            // login name. Both then redirect to the bare path, so the query flag is not applied
            // again on the next load.
            if (Request.QueryString["RefreshGlobalManagedNavigation"] != null)
            {
                var strRefresh = Request.QueryString["RefreshGlobalManagedNavigation"];
                switch (strRefresh)
                {
                    case "All":
                        ClearApplicationCache();
                        Response.Redirect(Request.Path);
                        break;
                    default:
                        ClearApplicationCache(currentUserName);
                        Response.Redirect(Request.Path);
                        break;
                }


            }

            //If key is in the cache
            if ((navigationHTML = (string)Cache[key]) != null)
            {
                // The cached HTML is stored without an active marker, so SelectedTopNavItem is
                // applied to each copy that is served.
                litNavigation.Text = SelectedTopNavItem(navigationHTML);
                navigationHTML = "";
            }
            else //Key isn't in cache, create it
            {
                string siteurl = web.Site.Url;
                TermSet termset = getNavigationTerms(site, attrTermStore, attrTermGroup, attrTermSet);

                // On a fresh control instance navigationHTML starts empty, so after this call it
                // holds only this term set's items.
                buildNavigation(termset.Terms, web, attrSecurityTrimming, currentUserName, siteurl);

                navigationHTML = "<ul class='nav " + attrCSS + "'>" + navigationHTML + "</ul>";

                litNavigation.Text = SelectedTopNavItem(navigationHTML);
                // The entry uses absolute expiry only, so it is rebuilt cacheHours after insertion
                // however often it is read.
                Cache.Insert(key, navigationHTML, null, DateTime.Now.AddHours(cacheHours), System.Web.Caching.Cache.NoSlidingExpiration);
                navigationHTML = "";
            }
        }

        /// <summary>
        /// Adds "active" to the top-level dropdown item whose link begins with the first segment of
        /// the current URL. For "/products/shoes/red", IndexOf("/", 1) returns 9, which gives
        /// "/products", and the first element with href='/products... is located.
        /// </summary>
        private string SelectedTopNavItem(string navigationHTML)
        {
            var rdUrl = TaxonomyNavigationContext.Current.ResolvedDisplayUrl;
            var slashIndex = 0;
            // An empty URL keeps slashIndex at 0. A URL with no second slash, such as "/about",
            // gets -1 back. Both cases keep the URL whole.
            if (rdUrl != "")
            {
                slashIndex = rdUrl.IndexOf("/", 1);
            }
            if (slashIndex > 0)
            {
                rdUrl = rdUrl.Substring(0, slashIndex);
            }

            var index = navigationHTML.IndexOf("href='" + rdUrl);

            if (!String.IsNullOrEmpty(rdUrl))
            {
                // A match at 0 is not possible because the HTML opens with a ul tag. So only a
                // positive index, meaning the link was found, changes anything.
                if (index > 0)
                {
                    var startString = navigationHTML.Substring(0, index);
                    String endString = navigationHTML.Substring(index);

                    // Finds the nearest li before the matched link whose class begins with
                    // "dropdown". Because val is the last such occurrence, tempVal contains
                    // exactly one of them for the Replace below.
                    var val = startString.LastIndexOf("<li class='dropdown");
                    if (val > 0)
                    {
                        String tempVal = startString.Substring(val);
                        startString = startString.Substring(0, val);

                        tempVal = tempVal.Replace("<li class='dropdown", "<li class='dropdown active");

                        navigationHTML = startString + tempVal + endString;
                    }
                }
            }

            return navigationHTML;
        }


        /// <summary>
        /// Builds the left-hand list from the children of the top term that matches the first URL
        /// segment. For "/products/shoes/red-boots?x=1", the split gives ["", "products", "shoes",
        /// "red-boots?x=1"], the top node is "products" and currentTerm becomes "red boots".
        /// </summary>
        private void getLeftNav(SPWeb web, SPSite site, bool attrSecurityTrimming, string currentUserName)
        {
            TaxonomyNavigationContext currentNode = TaxonomyNavigationContext.Current;
            string currentTopLevelNode = "";
            string[] currentParents = currentNode.ResolvedDisplayUrl.Split('/');
            int currentLeftSize = currentParents.Length - 1;

            // A leading slash leaves an empty first element, so the top-level segment sits at
            // index 1.
            if (currentNode.ResolvedDisplayUrl.StartsWith("/"))
                currentTopLevelNode = currentParents[1].ToLower();
            else
                currentTopLevelNode = currentParents[0].ToLower();

            this.currentTerm = currentParents[currentLeftSize].Replace("-", " ").ToLower();

            // Any query string and then any fragment are cut off, so that only the segment text is
            // compared with term titles.
            var index = currentTerm.IndexOf("?");

            if (index != -1)
                currentTerm = currentTerm.Substring(0, index);

            index = currentTerm.IndexOf("#");

            if (index != -1)
                currentTerm = currentTerm.Substring(0, index);


            var termSet = getNavigationTerms(site, attrTermStore, attrTermGroup, attrTermSet);
            TermCollection terms = null;

            // Each top term is resolved as a navigation term, and its friendly URL segment is
            // compared case-insensitively with the top-level node.
            foreach (var topTerm in termSet.Terms)
            {
                var navTerm = NavigationTerm.GetAsResolvedByWeb(topTerm, web, "GlobalNavigationTaxonomyProvider");
                //Match the top level breadcrum to the parent object

                if ((navTerm.FriendlyUrlSegment.Value.ToLower() == currentTopLevelNode.ToLower()))
                {
                    // The matched term's children are fetched with a paging limit of 50. If no top
                    // term matches, terms stays null and the build below throws, which Page_Load
                    // logs.
                    terms = topTerm.GetTerms(50);
                    break;
                }
            }

            string siteurl = web.Site.Url;

            //Call Recursive Function to Generate Navigation
            buildNavigation(terms, web, attrSecurityTrimming, currentUserName, siteurl);

            // The heading text is the parent of the first child term, which is the matched top
            // term.
            var level = NavigationTerm.GetAsResolvedByWeb(terms[0], web, "GlobalNavigationTaxonomyProvider");

            litNavigation.Text = "<ul class='nav nav-list " + attrCSS + "'>" +
                "<li class=\"heading\">" + level.Parent.Title + "</li>" +
                navigationHTML + "</ul>";

        }

        /// <summary>
        /// Builds a breadcrumb by matching each URL segment, level by level, against the term tree.
        /// For "/products/shoes", the leading slash is removed and the path becomes ["products",
        /// "shoes"].
        /// </summary>
        private void getBreadcrumbNav(SPWeb web, SPSite site, bool attrSecurityTrimming, string currentUserName)
        {

            TaxonomyNavigationContext currentNode = TaxonomyNavigationContext.Current;
            string[] currentPath = null;
            string resolvedUrl = currentNode.ResolvedDisplayUrl;

            if (resolvedUrl.StartsWith("/"))
                resolvedUrl = resolvedUrl.Substring(1);

            currentPath = resolvedUrl.Split('/');

            TermSet termSet = getNavigationTerms(site, attrTermStore, attrTermGroup, attrTermSet);

            string siteurl = web.Site.Url;

            getPathInfo(termSet.Terms, currentPath, 0, web, siteurl, attrSecurityTrimming, currentUserName);

            // Home is always the first crumb, followed by the divider. The items that getPathInfo
            // appended come after it.
            litNavigation.Text = "<ul class='breadcrumb " + attrCSS + "'><li><a href='/'>Home</a><span class='divider'>&gt;</span></li>" + navigationHTML + "</ul>";
        }

        /// <summary>
        /// At each depth, this scans the terms for one whose friendly URL segment equals
        /// path[index]. A matched segment that is not the last becomes a link with a divider, and
        /// the search then recurses into that term's children at the next index. The last segment
        /// becomes an unlinked active item. index is only advanced while it is below the last
        /// position, so path[index] stays in range.
        /// </summary>
        private void getPathInfo(TermCollection tc, string[] path, int index, SPWeb web, string webAppUrl, bool securityTrim, string currUser)
        {
            foreach (Term tNav in tc)
            {
                NavigationTerm nt = NavigationTerm.GetAsResolvedByWeb(tNav, web, "GlobalNavigationTaxonomyProvider");
                if (nt.FriendlyUrlSegment.Value.ToLower() == path[index].ToLower())
                {
                    bool hide = false;
                    // The HideNavigation key hides the term when it is present in either shared or
                    // local custom properties. Its value is never read.
                    if (tNav.LocalCustomProperties.Count > 0 || tNav.CustomProperties.Count > 0)
                    {
                        var p = tNav.LocalCustomProperties;
                        var p1 = tNav.CustomProperties;
                        if (p1.ContainsKey("HideNavigation") || p.ContainsKey("HideNavigation"))
                            hide = true;
                    }
                    if (nt.ExcludeFromGlobalNavigation || hide)
                    {
                        continue;
                    }
                    var relativeLink = nt.GetResolvedDisplayUrl("");

                    if (securityTrim)
                    {
                        var linktoCheck = "";
                        bool permission = false;
                        //make sure we're not on an external site
                        if (relativeLink.StartsWith("/"))
                        {
                            // A site-relative link is made absolute with the site collection URL
                            // so that checkPermissions can open it. Any other link is checked as
                            // it stands.
                            linktoCheck = webAppUrl + relativeLink;
                            permission = checkPermissions(currUser, linktoCheck);
                        }
                        else
                        {
                            linktoCheck = relativeLink;
                            permission = checkPermissions(currUser, linktoCheck);
                        }
                        if (!permission)
                        {

                            continue;
                        }
                    }

                    // A term with no resolved URL is still shown, but its link points to "#".
                    if (relativeLink == "")
                    {
                        relativeLink = "#";
                    }
                    if (index == (path.Length - 1))
                    {
                        this.navigationHTML = this.navigationHTML + "<li class='active'>" + tNav.Name + "</li>";
                    }
                    else
                    {
                        this.navigationHTML = this.navigationHTML + "<li><a href='" + relativeLink + "'>" + tNav.Name + "</a> <span class='divider'>&gt;</span></li>";
                        if (tNav.Terms != null)
                        {
                            index++;
                            getPathInfo(tNav.Terms, path, index, web, webAppUrl, securityTrim, currUser);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Removes entries from the application cache. With no name it removes every entry; with a
        /// name it removes those whose key starts with it, ignoring case. Keys built without
        /// trimming start with "Navigation - ", so a per-user refresh leaves them in place. All
        /// keys are collected first and removed in a separate pass.
        /// </summary>
        private void ClearApplicationCache(string asUsername = null)
        {
            List<String> keys = new List<String>();

            // retrieve application Cache enumerator
            IDictionaryEnumerator enumerator = Cache.GetEnumerator();

            // copy all keys that currently exist in Cache
            while (enumerator.MoveNext())
            {
                keys.Add(enumerator.Key.ToString());
            }

            // delete the matching keys from cache
            for (int i = 0; i < keys.Count; i++)
            {
                if (asUsername != null)
                {
                    if (keys[i].StartsWith(asUsername, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Cache.Remove(keys[i]);
                    }
                }
                else
                {
                    Cache.Remove(keys[i]);
                }
            }
        }

        /// <summary>
        /// Decides whether a link is shown when trimming is on. The method opens the site and web
        /// behind the URL and asks whether the user has ViewPages there. For "Anonymous" it returns
        /// whether that web allows anonymous access.
        /// </summary>
        private bool checkPermissions(string user, string url)
        {
            bool permissions = false;
            try
            {
                using (SPSite site = new SPSite(url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // With this set to false, an access-denied error reaches this method as an
                        // exception instead of being handled by SharePoint.
                        site.CatchAccessDeniedException = false;
                        if (user != "Anonymous")
                        {
                            permissions = web.DoesUserHavePermissions(user, SPBasePermissions.ViewPages);
                            return permissions;
                        }
                        else
                        {
                            permissions = web.AllowAnonymousAccess;
                            return permissions;
                        }
                    }
                }
            }
            catch (System.UnauthorizedAccessException)
            {
                //80070005: Unauthorized, so False should be returned.
                permissions = false;
                // An unauthorized-access error counts as no permission, so the link is dropped.
                return permissions;
            }
            catch
            {
                //Anything else should mean the user is trying to access 
                //a page that can't be found and who cares.
                permissions = true;
                // Any other failure, such as a URL that SharePoint cannot open, counts as
                // permitted, so such links stay in the menu.
                return permissions;
            }
        }

        /// <summary>
        /// Looks up the term set by store, group and set name under elevated privileges. The SPSite
        /// is reopened by ID inside the elevated block so that the taxonomy session runs as the
        /// elevated identity. The result is returned through the captured local variable.
        /// </summary>
        private TermSet getNavigationTerms(SPSite site, string termstore, string groupName, string termset)
        {
            TermSet termSet = null;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite elevatedSite = new SPSite(site.ID))
                {
                    var everyoneTaxSite = new TaxonomySession(elevatedSite);
                    TermStore ts = everyoneTaxSite.TermStores[termstore];
                    Group gr = ts.Groups[groupName];
                    termSet = gr.TermSets[termset];
                }
            });

            return termSet;
        }

        /// <summary>
        /// Recursively appends list markup for each visible term. For every term it resolves the
        /// navigation term, reads the HideNavigation, liClass and aClass properties, skips hidden
        /// or excluded terms, works out the link, and optionally trims it by permission. Terms with
        /// no parent open a top-level item. Child terms become a submenu only when they have
        /// visible children.
        /// </summary>
        private void buildNavigation(TermCollection terms, SPWeb web, bool securityTrim, string currUser, string webAppUrl)
        {
            foreach (Term tNav in terms)
            {

                NavigationTerm nt = NavigationTerm.GetAsResolvedByWeb(tNav, web, "GlobalNavigationTaxonomyProvider");
                bool hide = false;
                string liClass = "";
                string aClass = "";

                if (tNav.LocalCustomProperties.Count > 0 || tNav.CustomProperties.Count > 0)
                {
                    var p = tNav.LocalCustomProperties;
                    var p1 = tNav.CustomProperties;
                    if (p1.ContainsKey("HideNavigation") || p.ContainsKey("HideNavigation")) hide = true;
                    // A shared custom property takes priority over a local one of the same name.
                    if (p1.ContainsKey("liClass"))
                        liClass = p1["liClass"];
                    else if (p.ContainsKey("liClass"))
                        liClass = p["liClass"];
                    if (p1.ContainsKey("aClass"))
                        aClass = p1["aClass"];
                    else if (p.ContainsKey("aClass"))
                        aClass = p["aClass"];
                }

                if (nt.ExcludeFromGlobalNavigation || hide)
                {
                    continue;
                }

                // Only the ampersand is escaped in the title. The escaped text is also what the
                // left-mode comparison with currentTerm uses.
                string text = nt.Title.ToString();
                text = text.Replace("&", "&amp;");

                string nl = nt.LinkType.ToString();
                var relativeLink = "";

                switch (nl)
                {
                    case "FriendlyUrl":
                        relativeLink = nt.GetResolvedDisplayUrl("");

                        // On a subsite, the first path segment is removed from friendly URLs, so
                        // "/sub/products/shoes" becomes "sub/products/shoes" and then
                        // "/products/shoes".
                        if (!web.IsRootWeb)
                        {
                            relativeLink = relativeLink.Substring(1);
                            var ind = relativeLink.IndexOf('/');
                            relativeLink = relativeLink.Substring(ind);
                        }
                        break;
                    default:
                        relativeLink = nt.GetResolvedDisplayUrl("");
                        break;
                }

                if (securityTrim)
                {
                    var linktoCheck = "";
                    bool permission = false;
                    //make sure we're not on an external site
                    if (relativeLink.StartsWith("/"))
                    {
                        linktoCheck = webAppUrl + relativeLink;
                        permission = checkPermissions(currUser, linktoCheck);
                    }
                    else
                    {
                        linktoCheck = relativeLink;
                        permission = checkPermissions(currUser, linktoCheck);
                    }
                    if (!permission)
                    {

                        continue;
                    }
                }

                String hoverText = nt.HoverText;
                //If the resolved display url is empty make it #
                if (relativeLink == "")
                {
                    relativeLink = "#";
                }

                // The markup depends on the mode. There is no Breadcrumb case, because
                // buildNavigation is only reached from the main and left builders.
                if (nt.Parent == null) //top-level term (MegaMenu)
                {
                    var ul = "";
                    switch (attrNavType)
                    {
                        case NavigationType.Main:
                            ul = "dropdown-menu";
                            navigationHTML = navigationHTML + "<li class='dropdown " + liClass + "'><a title='" + hoverText + "' href='" + relativeLink + "' class='dropdown-toggle " + aClass + "' data-toggle='dropdown'>" + text + "</a>";
                            break;
                        case NavigationType.Left:
                            ul = "nav-list";
                            navigationHTML = navigationHTML + "<li class='" + liClass + "'><a title='" + hoverText + "' href='" + relativeLink + "'>" + text + "</a>";
                            break;
                    }

                    // TermsCount counts every child, hidden ones included, so a top item whose
                    // children are all hidden still gets an empty list. Child terms, by contrast,
                    // count only their visible children below.
                    if (tNav.TermsCount > 0)
                    {

                        navigationHTML = navigationHTML + "<ul class='" + ul + "'>";
                        buildNavigation(tNav.Terms, web, securityTrim, currUser, webAppUrl);
                        navigationHTML = navigationHTML + "</ul></li>";
                    }
                    else //The term is displayed as an item
                    {
                        navigationHTML = navigationHTML + "</li>";
                    }

                }
                else //the term has a parent
                {

                    // Only children that are neither excluded nor marked HideNavigation are
                    // counted. Security trimming plays no part in this count.
                    var subTermCount = 0;
                    foreach (var tNavSubCount in tNav.Terms)
                    {

                        bool hideTwo = false;
                        NavigationTerm ntSubCount = NavigationTerm.GetAsResolvedByWeb(tNavSubCount, web, "GlobalNavigationTaxonomyProvider");
                        if (tNavSubCount.LocalCustomProperties.Count > 0 || tNavSubCount.CustomProperties.Count > 0)
                        {
                            var p = tNavSubCount.LocalCustomProperties;
                            var p1 = tNavSubCount.CustomProperties;
                            if (p1.ContainsKey("HideNavigation") || p.ContainsKey("HideNavigation"))
                            {
                                hideTwo = true;
                            }
                        }
                        if (!ntSubCount.ExcludeFromGlobalNavigation && !hideTwo)
                        {
                            subTermCount = subTermCount + 1;
                        }
                    }


                    if (subTermCount > 0)
                    {
                        switch (attrNavType)
                        {
                            case NavigationType.Main:
                                navigationHTML = navigationHTML + "<li class='dropdown-submenu " + liClass + "'><a title='" + hoverText + "' class='" + aClass + "' href='" + relativeLink + "'>" + text + "</a>";
                                navigationHTML = navigationHTML + "<ul class='dropdown-menu'>";
                                break;
                            case NavigationType.Left:

                                var colourIdentifier = "";
                                // In left mode, a submenu item is marked " active " when its
                                // lowercased title equals currentTerm, so the title "Red Boots"
                                // matches the segment "red-boots". Otherwise it is marked "
                                // inactive ".
                                if (text.ToLower() == this.currentTerm)
                                    colourIdentifier = " active ";
                                else
                                    colourIdentifier = " inactive ";

                                navigationHTML = navigationHTML + "<li class='" + liClass + colourIdentifier + "'><a title='" + hoverText + "' class='" + aClass + "' href='" + relativeLink + "'>" + text + "</a>";
                                navigationHTML = navigationHTML + "<ul class='nav nav-list'>";

                                break;
                        }
                        buildNavigation(tNav.Terms, web, securityTrim, currUser, webAppUrl);
                        navigationHTML = navigationHTML + "</ul></li>";
                    }
                    else
                    {
                        switch (attrNavType)
                        {
                            case NavigationType.Main:
                                navigationHTML = navigationHTML + "<li class='" + liClass + "'><a title='" + hoverText + "' class='" + aClass + "' href='" + relativeLink + "'>" + text + "</a></li>";
                                break;
                            case NavigationType.Left:
                                var col = "";
                                // Left-mode leaf items get only the active marker and never an
                                // inactive one.
                                if (text.ToLower() == this.currentTerm)
                                    col = " active ";

                                navigationHTML = navigationHTML + "<li class='" + liClass + col + "'><a title='" + hoverText + "' class='" + aClass + "' href='" + relativeLink + "'>" + text + "</a></li>";

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uppercase mode names, compared against the uppercased navigationType attribute in
        /// Page_Load.
        /// </summary>
        protected static class NavigationType
        {
            public const string Main = "MAIN";
            public const string Left = "LEFT";
            public const string Breadcrumb = "BREADCRUMB";
        }
    }
}
