using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommonClass
{
    /// <summary>
    /// The instance of forms 1007, 1039 and 1021: the same document as ClsCreateInstance, handed
    /// back as fragments (one a line) that concatenate to it.
    /// </summary>
    public class ClsCreateInstanceCRILC : ClsCreateInstance
    {
        public List<string> FunPubCreateInstanceDoc(string strInputPath, int ReturnId)
        {
            FunPubCreateInstanceDoc(strInputPath);
            return Regex.Split(PropPubStrXBRLtags, "(?<=\n)").ToList();
        }
    }
}
