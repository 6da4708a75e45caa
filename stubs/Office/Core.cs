// Stand-in for Office's core library (Microsoft.Office.Core): the ribbon interfaces, custom XML
// parts and the task pane dock settings, with only the members that the add-in and WordHost call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNoChange = 1
    }

    /// <summary>A document's custom XML parts; SelectByNamespace gives a view of some of them.</summary>
    public class CustomXMLParts
    {
        private readonly List<CustomXMLPart> store;
        private readonly string namespaceURI;

        public CustomXMLParts() : this(new List<CustomXMLPart>(), null)
        {
        }

        private CustomXMLParts(List<CustomXMLPart> store, string namespaceURI)
        {
            this.store = store;
            this.namespaceURI = namespaceURI;
        }

        private List<CustomXMLPart> Parts => store.Where(p => namespaceURI == null || p.NamespaceURI == namespaceURI).ToList();

        public int Count => Parts.Count;

        /// <summary>1-based, as every Office collection.</summary>
        public CustomXMLPart this[int index] => Parts[index - 1];

        public CustomXMLParts SelectByNamespace(string NamespaceURI) => new CustomXMLParts(store, NamespaceURI);

        public CustomXMLPart Add(string XML)
        {
            var part = new CustomXMLPart(store, XML);
            store.Add(part);
            return part;
        }
    }

    public class CustomXMLPart
    {
        private readonly List<CustomXMLPart> store;

        internal CustomXMLPart(List<CustomXMLPart> store, string xml)
        {
            this.store = store;
            NamespaceURI = XDocument.Parse(xml).Root.Name.NamespaceName;
        }

        public string NamespaceURI { get; }

        public void Delete() => store.Remove(this);
    }
}
