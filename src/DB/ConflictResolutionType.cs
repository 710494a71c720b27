/*
 * Lookup entity naming a conflict resolution type; each MergeLogConflict refers to one through
 * ConflictResolutionTypeId.
 */
namespace Cordova.DB;

using System.Collections.Generic;

public class ConflictResolutionType
{
    public int ConflictResolutionTypeId { get; set; }

    public string ConflictResolutionTypeDesc { get; set; } = null!;

    public virtual ICollection<MergeLogConflict> MergeLogConflicts { get; set; } = new HashSet<MergeLogConflict>();
}
