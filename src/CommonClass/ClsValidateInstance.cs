/*
 * Checks a generated instance against the ClsReturn row it was built for, and writes the messages
 * to an XML error file when anything fails. FunPubValidateInstance loads the file and passes the
 * root's children to FunProValidate. Being virtual, it lets a subclass feed different items
 * through the same checks. The result says whether errors exist and, if so, gives the bare name of
 * the error file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WebiDEAL.Models;

namespace CommonClass
{
    /// <summary>
    /// The instance's own checks against its return. Errors go to "XBRLError_name" beside the
    /// instance, one Row each.
    /// </summary>
    public class ClsValidateInstance
    {
        public virtual ClsValidationReturnStatus FunPubValidateInstance(string strInstancePath, ClsReturn objReturn)
        {
            return FunProValidate(strInstancePath, XDocument.Load(strInstancePath).Root.Elements(), objReturn);
        }

        /// <summary>
        /// Checks the root's children in one pass: the schemaRef is the return's Href, every fact
        /// is in its taxonomy namespace, names a context and (if any) a unit, and a fact with a
        /// unit holds a number; every identifier's scheme is the return's namespace.
        /// </summary>
        protected ClsValidationReturnStatus FunProValidate(string strInstancePath, IEnumerable<XElement> items, ClsReturn objReturn)
        {
            XNamespace xnsXbrli = ClsCreateInstance.XNsPubXbrli;
            List<string> lstErrors = new List<string>();
            HashSet<string> setContexts = new HashSet<string>();
            HashSet<string> setUnits = new HashSet<string>();
            // A fact may come before the context or unit it names, so its references are kept here
            // and checked only after the whole pass.
            List<XElement> lstRefsLater = new List<XElement>();
            string strHref = null;
            foreach (XElement objItem in items)
            {
                // Items are sorted by name into context, unit and schemaRef. Any other element
                // counts as a fact only if it has contextRef; the rest are ignored.
                if (objItem.Name == xnsXbrli + "context")
                {
                    setContexts.Add((string)objItem.Attribute("id"));
                    // Each identifier with a foreign scheme adds its own error.
                    foreach (XElement objIdentifier in objItem.Descendants(xnsXbrli + "identifier").Where(i => (string)i.Attribute("scheme") != objReturn.PropPubStrInstanceNameSpace))
                    {
                        lstErrors.Add("Context '" + (string)objItem.Attribute("id") + "' has identifier scheme '" + (string)objIdentifier.Attribute("scheme") + "'");
                    }
                }
                else if (objItem.Name == xnsXbrli + "unit")
                {
                    setUnits.Add((string)objItem.Attribute("id"));
                }
                else if (objItem.Name == ClsCreateInstance.XNsPubLink + "schemaRef")
                {
                    // If there are several schemaRef elements, the last one's href is the one
                    // compared.
                    strHref = (string)objItem.Attribute(ClsCreateInstance.XNsPubXlink + "href");
                }
                else if (objItem.Attribute("contextRef") != null)
                {
                    if (objItem.Name.NamespaceName != objReturn.PropPubStrTaxonomyNameSpace)
                    {
                        lstErrors.Add("Fact '" + objItem.Name.ToString() + "' is not in the taxonomy namespace");
                    }
                    // Float with the invariant culture accepts a sign, a '.' decimal point and an
                    // exponent, but no grouping. So '1500' and '1.5E3' pass, while '12a' and
                    // '1,500' fail. Facts without unitRef are not checked.
                    if (objItem.Attribute("unitRef") != null && !decimal.TryParse(objItem.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    {
                        lstErrors.Add("Fact '" + objItem.Name.LocalName + "' is not a number: '" + objItem.Value + "'");
                    }
                    // Keeps only the name and the two reference attributes; a missing unitRef adds
                    // nothing.
                    lstRefsLater.Add(new XElement(objItem.Name, objItem.Attribute("contextRef"), objItem.Attribute("unitRef")));
                }
            }
            // A missing schemaRef leaves strHref null, which is an error unless the return's Href
            // is null too.
            if (strHref != objReturn.PropPubStrHref)
            {
                lstErrors.Add("schemaRef '" + strHref + "' is not '" + objReturn.PropPubStrHref + "'");
            }
            foreach (XElement objFact in lstRefsLater)
            {
                if (!setContexts.Contains((string)objFact.Attribute("contextRef")))
                {
                    lstErrors.Add("Fact '" + objFact.Name.LocalName + "' names no context '" + (string)objFact.Attribute("contextRef") + "'");
                }
                if (objFact.Attribute("unitRef") != null && !setUnits.Contains((string)objFact.Attribute("unitRef")))
                {
                    lstErrors.Add("Fact '" + objFact.Name.LocalName + "' names no unit '" + (string)objFact.Attribute("unitRef") + "'");
                }
            }
            // When every check passes, no file is written.
            if (lstErrors.Count == 0)
            {
                return new ClsValidationReturnStatus() { IsHasError = false };
            }
            // The error file sits in the instance's folder, named XBRLError_ plus the instance
            // file name, and replaces any earlier file of that name.
            string strErrorFileName = "XBRLError_" + Path.GetFileName(strInstancePath);
            new XDocument(new XElement("Error", lstErrors.Select(s => new XElement("Row", new XAttribute("ErrorDesc", s)))))
                .Save(Path.Combine(Path.GetDirectoryName(strInstancePath), strErrorFileName));
            return new ClsValidationReturnStatus() { IsHasError = true, StrErrorFileName = strErrorFileName };
        }
    }
}
