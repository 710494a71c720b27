/*
 * Pairs a file name with a file type string.
 */
namespace Cordova.Utility
{
    public class UFile
    {
        public string FileName { get; set; }
        public string FileType { get; set; }
    }
}
