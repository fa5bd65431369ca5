namespace WebiDEAL.Models
{
    /// <summary>
    /// A submission's status with the full paths of its files.
    /// </summary>
    public class ClsReturnStatus
    {
        public int PropPubIntStatus { get; set; }
        public string PropPubStrInstancePath { get; set; }
        public string PropPubStrEncryptPath { get; set; }
        public string PropPubStrErrorPath { get; set; }
        public string PropPubStrRenderPath { get; set; }
    }
}
