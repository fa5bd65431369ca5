/*
 * Turns the Data rows of a staging XML file into an XBRL instance string, and separately thins a
 * saved instance file of second-half facts. FunPubCreateInstanceDoc reads only Row elements under
 * Data. The caller must set the bank, date, namespace and schema properties first. Its output is
 * left in PropPubStrXBRLtags rather than written to disk. Remove2ndHalfYrlyElements works on a
 * file already on disk and rewrites it. The renderers and the instance validator use the three
 * public namespaces to find contexts, units and the schemaRef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CommonClass
{
    /// <summary>
    /// Builds the XBRL 2.1 instance of a return from the Data rows of its staging file.
    /// </summary>
    public class ClsCreateInstance
    {
        /// <summary>
        /// Shared with the renderers and ClsValidateInstance, which look up xbrli context and unit
        /// elements through it.
        /// </summary>
        public static readonly XNamespace XNsPubXbrli = "http://www.xbrl.org/2003/instance";
        public static readonly XNamespace XNsPubLink = "http://www.xbrl.org/2003/linkbase";
        public static readonly XNamespace XNsPubXlink = "http://www.w3.org/1999/xlink";

        public DateTime PropPubDTAsOfDate { get; set; }
        public string PropPubStrBankCode { get; set; }
        public string PropPubStrBankName { get; set; }
        public string PropPubStrInstanceNameSpace { get; set; }
        public int PropPubIntReturnId { get; set; }
        public string PropPubStrSchemaRef { get; set; }
        public string PropPubStrTaxonomyNameSpace { get; set; }
        public string PropPubStrVersion { get; set; }
        /// <summary>
        /// Holds the generated document text, declaration first; it stays null until
        /// FunPubCreateInstanceDoc has run.
        /// </summary>
        public string PropPubStrXBRLtags { get; set; }

        /// <summary>
        /// One context for the rows without RowNo and one per RowNo, one unit per distinct Unit
        /// and one fact per Data row; a row with a Unit gives a numeric fact.
        /// </summary>
        public void FunPubCreateInstanceDoc(string strInputPath)
        {
            XNamespace xnsTaxonomy = PropPubStrTaxonomyNameSpace;
            List<XElement> lstRows = XDocument.Load(strInputPath).Descendants("Data").Elements("Row").ToList();
            // Distinct RowNo values in order of first appearance, with a missing RowNo counting as
            // the empty string. A value's index becomes its context id. For example, a row without
            // RowNo followed by a RowNo 1 row gives C0 (no scenario) and C1. The no-RowNo context
            // is C0 only when such a row comes first.
            List<string> lstRowNos = lstRows.Select(r => (string)r.Attribute("RowNo") ?? "").Distinct().ToList();
            XElement objRoot = new XElement(XNsPubXbrli + "xbrl",
                new XAttribute(XNamespace.Xmlns + "xbrli", XNsPubXbrli),
                new XAttribute(XNamespace.Xmlns + "link", XNsPubLink),
                new XAttribute(XNamespace.Xmlns + "xlink", XNsPubXlink),
                new XAttribute(XNamespace.Xmlns + "iso4217", "http://www.xbrl.org/2003/iso4217"),
                new XAttribute(XNamespace.Xmlns + "tx", xnsTaxonomy),
                new XElement(XNsPubLink + "schemaRef", new XAttribute(XNsPubXlink + "type", "simple"), new XAttribute(XNsPubXlink + "href", PropPubStrSchemaRef)));
            // All contexts share the entity (bank code under the instance namespace scheme) and
            // the instant. They differ only by the scenario's RowNo, which the empty key leaves
            // out.
            for (int i = 0; i < lstRowNos.Count; i++)
            {
                objRoot.Add(new XElement(XNsPubXbrli + "context", new XAttribute("id", "C" + i.ToString()),
                    new XElement(XNsPubXbrli + "entity", new XElement(XNsPubXbrli + "identifier", new XAttribute("scheme", PropPubStrInstanceNameSpace), PropPubStrBankCode)),
                    new XElement(XNsPubXbrli + "period", new XElement(XNsPubXbrli + "instant", PropPubDTAsOfDate.ToString("yyyy-MM-dd"))),
                    lstRowNos[i] == "" ? null : new XElement(XNsPubXbrli + "scenario", new XElement(xnsTaxonomy + "RowNo", lstRowNos[i]))));
            }
            // One unit per distinct non-empty Unit, with the Unit text itself as the id, so facts
            // can use the raw Unit as unitRef.
            foreach (string strUnit in lstRows.Select(r => (string)r.Attribute("Unit")).Where(u => !string.IsNullOrEmpty(u)).Distinct())
            {
                objRoot.Add(new XElement(XNsPubXbrli + "unit", new XAttribute("id", strUnit), new XElement(XNsPubXbrli + "measure", "iso4217:" + strUnit)));
            }
            foreach (XElement objRow in lstRows)
            {
                string strUnit = (string)objRow.Attribute("Unit");
                // Each row becomes one fact named by its Code in the taxonomy namespace. The
                // context id comes from the same RowNo list, so it always names a context built
                // above. A row with a Unit gets unitRef and decimals INF. Rows sharing Code and
                // RowNo give repeated facts.
                objRoot.Add(new XElement(xnsTaxonomy + (string)objRow.Attribute("Code"),
                    new XAttribute("contextRef", "C" + lstRowNos.IndexOf((string)objRow.Attribute("RowNo") ?? "").ToString()),
                    string.IsNullOrEmpty(strUnit) ? null : new[] { new XAttribute("unitRef", strUnit), new XAttribute("decimals", "INF") },
                    (string)objRow.Attribute("Value")));
            }
            XDocument objDoc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XComment(" Bank: " + PropPubStrBankName + ", Version: " + PropPubStrVersion + " "), objRoot);
            // XDocument.ToString leaves out the declaration, so it is prepended here.
            PropPubStrXBRLtags = objDoc.Declaration.ToString() + Environment.NewLine + objDoc.ToString();
        }

        /// <summary>
        /// PDR2 takes one half year: drops each fact ending in H2 whose H1 twin stands in the
        /// same context, and saves the file in place.
        /// </summary>
        public void Remove2ndHalfYrlyElements(string strInstancePath)
        {
            XDocument objDoc = XDocument.Load(strInstancePath);
            // Example: XH1 and XH2 in C0, XH2 in C1, YH2 in C0. Only the C0 XH2 goes: the C1 one
            // has no XH1 in its context, and YH2 has no YH1 at all. The twin is sought in the same
            // namespace under the name with H2 swapped for H1.
            objDoc.Root.Elements()
                .Where(e => e.Name.LocalName.EndsWith("H2")
                            && objDoc.Root.Elements(e.Name.Namespace + (e.Name.LocalName.Substring(0, e.Name.LocalName.Length - 2) + "H1"))
                                   .Any(h => (string)h.Attribute("contextRef") == (string)e.Attribute("contextRef")))
                .ToList().Remove();
            // Overwrites the input file.
            objDoc.Save(strInstancePath);
        }
    }
}
