/*
 * Entity for a build configuration of one branch, found through BranchId, with a metadata path and
 * an Order value.
 */
namespace Cordova.DB;


public class BuildConfiguration
{
    public int BuildConfigId { get; set; }

    public string BuildConfigDesc { get; set; } = null!;

    public string MetadataPath { get; set; } = null!;

    public int Order { get; set; }

    public int BranchId { get; set; }

    public virtual Branch Branch { get; set; } = null!;
}
