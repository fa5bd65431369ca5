using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CommonClass
{
    /// <summary>
    /// Gives the generated instance's contexts the ids of the reference instance.
    /// </summary>
    public class ClsContextIdGenerator
    {
        /// <summary>
        /// A context takes the id of the reference context with the same scenario and segment
        /// content, and the facts' contextRef follow. Unmatched contexts keep their ids. The
        /// result is saved as "name_modified.xml" beside the generated file.
        /// </summary>
        public void FunReadInstance(string strGeneratedPath, string strReferencePath)
        {
            XNamespace xnsXbrli = ClsCreateInstance.XNsPubXbrli;
            Dictionary<string, string> dicReferenceIds = new Dictionary<string, string>();
            foreach (XElement objContext in XDocument.Load(strReferencePath).Root.Elements(xnsXbrli + "context"))
            {
                dicReferenceIds.TryAdd(FunPriKey(objContext), (string)objContext.Attribute("id"));
            }
            XDocument objDoc = XDocument.Load(strGeneratedPath);
            Dictionary<string, string> dicNewIds = new Dictionary<string, string>();
            foreach (XElement objContext in objDoc.Root.Elements(xnsXbrli + "context"))
            {
                if (dicReferenceIds.TryGetValue(FunPriKey(objContext), out string strId))
                {
                    dicNewIds.Add((string)objContext.Attribute("id"), strId);
                    objContext.SetAttributeValue("id", strId);
                }
            }
            foreach (XAttribute objRef in objDoc.Root.Elements().Attributes("contextRef"))
            {
                if (dicNewIds.TryGetValue(objRef.Value, out string strId))
                {
                    objRef.Value = strId;
                }
            }
            objDoc.Save(Path.Combine(Path.GetDirectoryName(strGeneratedPath), Path.GetFileNameWithoutExtension(strGeneratedPath) + "_modified.xml"));
        }

        private static string FunPriKey(XElement objContext)
        {
            return string.Join("|", objContext.Descendants()
                .Where(e => e.Name.LocalName == "scenario" || e.Name.LocalName == "segment")
                .SelectMany(e => e.Elements())
                .Select(e => e.Name.ToString() + string.Concat(e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => "@" + a.Value)) + "=" + e.Value)
                .OrderBy(s => s, StringComparer.Ordinal));
        }
    }
}
