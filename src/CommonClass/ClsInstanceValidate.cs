using System.Linq;
using System.Xml.Linq;

namespace CommonClass
{
    /// <summary>
    /// The duplicate-fact check of an instance.
    /// </summary>
    public class ClsInstanceValidate
    {
        /// <summary>
        /// False when two facts share name, contextRef and unitRef.
        /// </summary>
        public static bool FunPubValidInstanceForDuplicate(string strInstancePath)
        {
            return !XDocument.Load(strInstancePath).Root.Elements()
                .Where(e => e.Attribute("contextRef") != null)
                .GroupBy(e => e.Name.ToString() + "|" + (string)e.Attribute("contextRef") + "|" + (string)e.Attribute("unitRef"))
                .Any(g => g.Count() > 1);
        }
    }
}
