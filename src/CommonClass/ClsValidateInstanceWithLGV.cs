using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using WebiDEAL.Models;

namespace CommonClass
{
    /// <summary>
    /// The checks of ClsValidateInstance for large returns: the instance is read in one forward
    /// pass, one child of the root at a time, instead of being loaded whole.
    /// </summary>
    public class ClsValidateInstanceWithLGV : ClsValidateInstance
    {
        public override ClsValidationReturnStatus FunPubValidateInstance(string strInstancePath, ClsReturn objReturn)
        {
            return FunProValidate(strInstancePath, FunPriReadItems(strInstancePath), objReturn);
        }

        private static IEnumerable<XElement> FunPriReadItems(string strInstancePath)
        {
            using (XmlReader objReader = XmlReader.Create(strInstancePath))
            {
                objReader.MoveToContent();
                objReader.Read();
                while (!objReader.EOF)
                {
                    if (objReader.NodeType == XmlNodeType.Element)
                    {
                        yield return (XElement)XNode.ReadFrom(objReader);
                    }
                    else
                    {
                        objReader.Read();
                    }
                }
            }
        }
    }
}
