// The example's host, in place of IIS and SharePoint: runs this site in ASP.NET in process and prints the page for
// each URL path given on the command line (else read from standard input, one a line), in order, in one application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace Example
{
    /// <summary>
    /// The host is created in the new application domain for this site and handed back as a proxy,
    /// so Render runs inside ASP.NET there.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        static void Main(string[] args)
        {
            // --user LOGIN renders the pages as that signed-in user; else the visitor is anonymous.
            string user = args.Length > 1 && args[0] == "--user" ? args[1] : null;
            // The parent of the directory this program runs from, e.g. ".../example/bin/" gives
            // ".../example", so the site's bin holds this assembly.
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            string[] paths = args.Skip(user == null ? 0 : 2).ToArray();
            // Standard input is read lazily, so each page is printed before the next path is read,
            // and one application keeps its state across them.
            foreach (string path in paths.Length > 0 ? paths : Lines(Console.In))
                Console.WriteLine(host.Render(path, user));
        }

        static IEnumerable<string> Lines(TextReader reader)
        {
            for (string line; (line = reader.ReadLine()) != null;)
                yield return line;
        }

        public string Render(string url, string user)
        {
            var output = new StringWriter();
            string[] parts = url.Split(new[] { '?' }, 2);
            // The page path must be relative to the application root, and the query goes without
            // its '?'. Only the first '?' splits, so "a?b?c" gives query "b?c".
            HttpRuntime.ProcessRequest(new Request(parts[0].TrimStart('/'), parts.Length > 1 ? parts[1] : "", output, user));
            return output.ToString();
        }

        class Request : SimpleWorkerRequest
        {
            private readonly string user;

            public Request(string page, string query, TextWriter output, string user) : base(page, query, output)
            {
                this.user = user;
            }

            public override string GetServerName() => "localhost";

            // IIS hands the signed-in user on as LOGON_USER.
            public override string GetServerVariable(string name) => name == "LOGON_USER" ? user : base.GetServerVariable(name);
        }
    }
}
