/*
 * Entity for one conflict in a merge log entry, with its resolution type and optional file names
 * for the result, base, source server and target local copies.
 */
namespace Cordova.DB;


public class MergeLogConflict
{
    public int MergeLogConflictId { get; set; }

    public int MergeLogId { get; set; }

    public int ConflictResolutionTypeId { get; set; }

    public string? FileName { get; set; }
    public string? FileNameResult { get; set; }

    public string? FileNameBase { get; set; }

    public string? FileNameSourceServer { get; set; }

    public string? FileNameTargetLocal { get; set; }

    public virtual ConflictResolutionType ConflictResolutionType { get; set; } = null!;

    public virtual MergeLog MergeLog { get; set; } = null!;
}
