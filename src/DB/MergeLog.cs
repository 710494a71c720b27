/*
 * Entity recording one merge of a source changeset from one branch into another. It holds a merge
 * type and a batch id, flags for merged, checked in and conflicts, and optional comments and a
 * work item.
 */
namespace Cordova.DB;

using System;
using System.Collections.Generic;

public class MergeLog
{
    public int MergeLogId { get; set; }

    public int SourceBranchId { get; set; }

    public int TargetBranchId { get; set; }

    public int SourceChangeset { get; set; }

    /// <summary>
    /// Nullable, unlike SourceChangeset, so a row can have no target changeset.
    /// </summary>
    public int? TargetChangeset { get; set; }

    public bool Merged { get; set; }

    public bool CheckedIn { get; set; }

    public int MergeTypeId { get; set; }

    public DateTime CreatedDateTime { get; set; }

    public int BatchId { get; set; }

    public string? Comments { get; set; }

    public int? WorkItemId { get; set; }

    public bool Conflicts { get; set; }

    /// <summary>
    /// Branch and Branch1, and Changeset and Changeset1, are two separate references of the same
    /// entity type, matching the paired collections on Branch and Changeset.
    /// </summary>
    public virtual Branch Branch { get; set; } = null!;

    public virtual Branch Branch1 { get; set; } = null!;

    public virtual Changeset Changeset { get; set; } = null!;

    public virtual Changeset Changeset1 { get; set; } = null!;

    /// <summary>
    /// Conflict rows for this merge, each pointing back through its MergeLogId.
    /// </summary>
    public virtual ICollection<MergeLogConflict> MergeLogConflicts { get; set; } = new HashSet<MergeLogConflict>();

    public virtual MergeType MergeType { get; set; } = null!;

    public virtual WorkItem? WorkItem { get; set; }
}
