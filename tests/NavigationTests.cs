/*
 * Renders pages of the example site through Host.exe and compares the exact HTML of each
 * navigation. Nav cuts one navigation's markup out of a page by its id. Most tests render one page
 * per process. The caching test keeps one process and feeds it paths on standard input, so every
 * request runs in the same application.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    // The example site's page, whose three VelnoRa tags render the main (id top), breadcrumb and left navigations.
    public class NavigationTests : Programs
    {
        /// <summary>
        /// The HR entry appears only for the signed-in user that the hr web names, as
        /// SecurityTrimmingShowsTheWebOnlyToItsUser shows.
        /// </summary>
        private const string HrLink = "<li class='dropdown '><a title='' href='/hr' class='dropdown-toggle ' data-toggle='dropdown'>HR</a></li>";

        /// <summary>
        /// The slice runs from the first id="…" to the next &lt;/nav&gt;. If the id is absent,
        /// IndexOf gives -1 and Substring throws, so the test fails rather than passing on the
        /// wrong text.
        /// </summary>
        private static string Nav(string page, string id) => page.Substring(page.IndexOf("id=\"" + id + "\"")).Split(new[] { "</nav>" }, 2, 0)[0];

        [Fact]
        public void MainNavigationMarksTheCurrentSectionAndLeavesOutHiddenTerms()
        {
            string main = Nav(Host("/about/our-team")[0], "top");

            Assert.Contains("<ul class='nav navbar-nav'><li class='dropdown active '><a title='Who we are' href='/about' class='dropdown-toggle ' data-toggle='dropdown'>About</a>" +
                "<ul class='dropdown-menu'><li class='dropdown-submenu '><a title='' class='' href='/about/our-team'>Our Team</a>", main);
            Assert.Contains("<li class='dropdown news-item'><a title='' href='/news' class='dropdown-toggle news-link' data-toggle='dropdown'>News</a>", main);
            Assert.DoesNotContain("Careers", main);
            Assert.DoesNotContain("Drafts", main);
        }

        [Fact]
        public void LeftNavigationShowsTheCurrentSectionUnderItsHeading()
        {
            string left = Nav(Host("/news/events")[0], "left");

            Assert.Contains("<ul class='nav nav-list sidebar'><li class=\"heading\">News</li><li class=' inactive '>" +
                "<a title='' class='' href='/news/press-releases'>Press Releases</a>", left);
            Assert.Contains("<li class=' active '><a title='' class='' href='/news/events'>Events</a></li></ul>", left);
            Assert.DoesNotContain("About", left);
        }

        [Fact]
        public void BreadcrumbFollowsThePathOfTheCurrentPage()
        {
            Assert.Contains("<ul class='breadcrumb crumbs'><li><a href='/'>Home</a><span class='divider'>&gt;</span></li>" +
                "<li><a href='/news'>News</a> <span class='divider'>&gt;</span></li><li><a href='/news/press-releases'>Press Releases</a> " +
                "<span class='divider'>&gt;</span></li><li class='active'>Archive</li></ul>", Nav(Host("/news/press-releases/archive")[0], "breadcrumb"));
        }

        [Fact]
        public void AMissingTermSetRendersHomeAndIsTraced()
        {
            // Renaming the term set means no term set named Navigation is found; only this test's
            // temporary copy is changed.
            File.WriteAllText(Content, File.ReadAllText(Content).Replace("termSet name=\"Navigation\"", "termSet name=\"Other\""));

            string[] run = Host("/about");

            // run[1] is standard error, where the trace log writes "category severity: message".
            Assert.Contains("<ul class='nav navbar-nav'><li class='dropdown'><a href='/'>Home</a></li></ul>", Nav(run[0], "top"));
            Assert.Contains("My Category Unexpected: ", run[1]);
        }

        [Fact]
        public void SecurityTrimmingShowsTheWebOnlyToItsUser()
        {
            string anonymous = Host("/about")[0];
            // The quotes keep the backslashed login as one argument, so Main reads --user and then
            // the login before the path.
            string named = Host("--user \"contoso\\jane\" /about")[0];

            Assert.DoesNotContain("href='/hr'", anonymous);
            Assert.Contains(HrLink, named);
            Assert.Contains("href='http://partners.example.com/'", anonymous);
            // Removing the HR link from the signed-in page must give the anonymous page exactly,
            // so signing in changes nothing else.
            Assert.Equal(anonymous, named.Replace(HrLink, ""));
        }

        [Fact]
        public void MainNavigationIsCachedUntilRefreshed()
        {
            // No paths are given, so Host reads them from standard input and renders every request
            // in one application. Anything cached in memory therefore survives from one page to
            // the next.
            using (var host = Start(HostExe, ""))
            {
                string Page(string path)
                {
                    host.StandardInput.WriteLine(path);
                    var page = new StringBuilder();
                    // A page is read up to its "</html>" line, which is consumed but not kept, so
                    // the next read starts at the next page. A null ends the loop if the process
                    // exits.
                    for (string line; (line = host.StandardOutput.ReadLine()) != null && line != "</html>";)
                        page.AppendLine(line);
                    return page.ToString();
                }

                Assert.Contains(">History<", Nav(Page("/about"), "top"));
                File.WriteAllText(Content, File.ReadAllText(Content).Replace("\"History\"", "\"Our Story\""));
                // The file on disk now says Our Story, yet the page still shows History, so the
                // navigation was not read again.
                Assert.Contains(">History<", Nav(Page("/about"), "top"));
                // This request only triggers the refresh; its page is read and thrown away so the
                // output stays in step.
                Page("/about?RefreshGlobalManagedNavigation=All");
                Assert.Contains(">Our Story<", Nav(Page("/about"), "top"));
                // Closing standard input ends Host's loop over lines, so the process exits.
                host.StandardInput.Close();
            }
        }
    }
}
