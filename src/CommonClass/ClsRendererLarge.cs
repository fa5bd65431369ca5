/*
 * Replaces the base sheet layout with a grid: a header of fact names, then one row per context in
 * document order, headed by its RowNo.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CommonClass
{
    /// <summary>
    /// Renders a table return as a grid: one row per context with its RowNo, one column per
    /// element.
    /// </summary>
    public class ClsRendererLarge : ClsRenderer
    {
        protected override void FunProFill(IXLWorksheet objSheet, XElement objRoot)
        {
            List<XElement> lstFacts = objRoot.Elements().Where(e => e.Attribute("contextRef") != null).ToList();
            // Columns follow the first appearance of each fact name, but the header shows only the
            // local name.
            List<XName> lstColumns = lstFacts.Select(f => f.Name).Distinct().ToList();
            ILookup<string, XElement> objFactsByContext = lstFacts.ToLookup(f => (string)f.Attribute("contextRef"));
            FunProWriteRow(objSheet, 1, new[] { "RowNo" }.Concat(lstColumns.Select(c => c.LocalName)));
            int intRow = 2;
            foreach (XElement objContext in objRoot.Elements(ClsCreateInstance.XNsPubXbrli + "context"))
            {
                // A context with no facts gets an empty sequence from the lookup, so its row is
                // blank apart from RowNo.
                IEnumerable<XElement> objFacts = objFactsByContext[(string)objContext.Attribute("id")];
                string strRowNo = (string)objContext.Descendants().FirstOrDefault(e => e.Name.LocalName == "RowNo") ?? "";
                // Only the first fact of a name in a context is shown. A context lacking a name
                // gets an empty cell, e.g. 3|Beta| when row 3 has no Exposure.
                FunProWriteRow(objSheet, intRow++, new[] { strRowNo }.Concat(lstColumns.Select(c => (string)objFacts.FirstOrDefault(f => f.Name == c) ?? "")));
            }
        }
    }
}
