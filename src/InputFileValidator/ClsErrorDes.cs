namespace InputFileValidator
{
    /// <summary>
    /// One error found in the Data rows of a staging file.
    /// </summary>
    public class ClsErrorDes
    {
        public enum errortype
        {
            Mandatory,
            Duplicate
        }

        public string RowNo { get; set; }
        public string ErrorColumn { get; set; }
        public string ErrorValue { get; set; }
        public string ErrorDesc { get; set; }
        public errortype ErrorType { get; set; }
    }
}
