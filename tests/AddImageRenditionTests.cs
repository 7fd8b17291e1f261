/*
 * Runs AddImageRendition.exe under mono against this test's own copy of the sample content, then
 * loads that copy again to see what was saved. xUnit makes a new instance for each test, so each
 * test starts from a fresh copy, and the base class deletes it afterwards.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class AddImageRenditionTests : Programs
    {
        private string[] Add(string arguments) => Run(Path.Combine(System.AppContext.BaseDirectory, "AddImageRendition.exe"), arguments);

        /// <summary>
        /// Descendants searches the whole document, so a rendition of this name in any site
        /// collection is counted.
        /// </summary>
        private XElement[] Renditions(string name) =>
            XDocument.Load(Content).Descendants("rendition").Where(r => (string)r.Attribute("name") == name).ToArray();

        [Fact]
        public void ANewNameIsAddedAndSaved()
        {
            string output = Add("http://localhost/news Thumbnail 120 90")[0];

            Assert.Contains("Adding existing Image Rendition with name \"Thumbnail\"...", output);
            XElement saved = Assert.Single(Renditions("Thumbnail"));
            Assert.Equal("120", (string)saved.Attribute("width"));
            Assert.Equal("90", (string)saved.Attribute("height"));
        }

        [Fact]
        public void AnExistingNameIsReportedAndNotAddedAgain()
        {
            string output = Add("http://localhost Banner 300 100")[0];

            Assert.Contains("Image Rendition with name \"Banner\" already exists.", output);
            Assert.DoesNotContain("Adding", output);
            // 900 is the width the content already held, not the 300 passed, so the existing
            // rendition was left as it was.
            Assert.Equal("900", (string)Assert.Single(Renditions("Banner")).Attribute("width"));
        }

        [Fact]
        public void FewerThanFourArgumentsPrintTheUsageLine()
        {
            // Equal rather than Contains: the usage line must be the whole of standard output.
            Assert.Equal("Please enter the URL, Image Rendition name, length, and width\n", Add("http://localhost Thumbnail 120")[0]);
        }
    }
}
