namespace Cordova.Utility
{
    /// <summary>
    /// Utility class for the file types configuration
    /// </summary>
    public class UFileType
    {
        /// <summary>
        /// Holds a FileTypeDef together with two strings, all null until assigned.
        /// </summary>
        public FileTypeDef FileTypeConfig { get; set; }
        public string FileTypeFind { get; set; }
        public string FileType { get; set; }
    }
}
