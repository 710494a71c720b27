/*
 * Plain model for a build form row: a checked flag with a name, description and references.
 */
namespace Cordova.Forms.Build
{
    public class Model
    {
        public bool Checked { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? References { get; set; }
    }
}
