/*
 * Internal plain model holding Timestamp, TcuID and Features, all as strings.
 */
namespace NorsaLix.BaseKit.DTOs
{
    internal class TcuFeature
    {
    #region Public Properties

        public string Timestamp { get; set; }
        public string TcuID { get; set; }
        public string Features { get; set; }

    #endregion
    }
}
