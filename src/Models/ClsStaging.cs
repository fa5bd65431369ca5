using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WebiDEAL.Models
{
    /// <summary>
    /// One Metadata row of a staging file: its Code and Value.
    /// </summary>
    public class ClsStaging
    {
        public string PropPubStrCode { get; set; }
        public string PropPubStrValue { get; set; }

        public IEnumerable<ClsStaging> FunPubSelectAllMetadata(XDocument xdoc)
        {
            return xdoc.Descendants("Metadata").Elements("Row").Select(r => new ClsStaging()
            {
                PropPubStrCode = (string)r.Attribute("Code"),
                PropPubStrValue = (string)r.Attribute("Value"),
            }).ToList();
        }
    }
}
