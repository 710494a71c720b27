/*
 * Holds one row of the build errors list: model, path and message.
 */
namespace Cordova.Forms.BuildErrors
{
    public class BuildError
    {
        public string Model { get; set; }
        public string Path { get; set; }
        public string Message { get; set; }
    }
}
