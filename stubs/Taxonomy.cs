// Stand-in for SharePoint's managed metadata (Microsoft.SharePoint.Taxonomy): term stores, groups, term sets and
// terms from the content file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyItem
    {
        internal readonly XElement Element;

        internal TaxonomyItem(XElement element)
        {
            Element = element;
        }

        public string Name => (string)Element.Attribute("name");
    }

    public class TaxonomyItemCollection<T> : List<T> where T : TaxonomyItem
    {
        internal TaxonomyItemCollection(IEnumerable<T> items) : base(items) { }

        public T this[string name] =>
            this.FirstOrDefault(i => i.Name == name) ?? throw new ArgumentOutOfRangeException(nameof(name), name, "No item of this name.");
    }

    public class TaxonomySession
    {
        public TaxonomySession(SPSite site)
        {
            TermStores = new TaxonomyItemCollection<TermStore>(site.Content.Root.Elements("termStore").Select(e => new TermStore(e)));
        }

        public TaxonomyItemCollection<TermStore> TermStores { get; }
    }

    public class TermStore : TaxonomyItem
    {
        internal TermStore(XElement element) : base(element) { }

        public TaxonomyItemCollection<Group> Groups => new TaxonomyItemCollection<Group>(Element.Elements("group").Select(e => new Group(e)));
    }

    public class Group : TaxonomyItem
    {
        internal Group(XElement element) : base(element) { }

        public TaxonomyItemCollection<TermSet> TermSets => new TaxonomyItemCollection<TermSet>(Element.Elements("termSet").Select(e => new TermSet(e)));
    }

    public class TermSet : TaxonomyItem
    {
        internal TermSet(XElement element) : base(element) { }

        public TermCollection Terms => new TermCollection(Element.Elements("term").Select(e => new Term(e, null)));
    }

    public class TermCollection : TaxonomyItemCollection<Term>
    {
        internal TermCollection(IEnumerable<Term> terms) : base(terms) { }
    }

    public class Term : TaxonomyItem
    {
        internal readonly Term Parent;

        internal Term(XElement element, Term parent) : base(element)
        {
            Parent = parent;
        }

        public TermCollection Terms => GetTerms(int.MaxValue);
        public int TermsCount => Element.Elements("term").Count();
        public IDictionary<string, string> CustomProperties => Properties("customProperty");
        public IDictionary<string, string> LocalCustomProperties => Properties("localCustomProperty");

        public TermCollection GetTerms(int pagingLimit) =>
            new TermCollection(Element.Elements("term").Take(pagingLimit).Select(e => new Term(e, this)));

        private IDictionary<string, string> Properties(string kind) =>
            Element.Elements(kind).ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
    }
}
