/*
 * Flat entity that repeats MergeLog's columns, adding a work item's Description, SME, Status and
 * Tags. It has no navigation properties, so related branches, changesets and conflicts have to be
 * queried through the other sets.
 */
namespace Cordova.DB;

using System;

public class MergeLogView
{
    public int MergeLogId { get; set; }

    public int SourceBranchId { get; set; }

    public int TargetBranchId { get; set; }

    public int SourceChangeset { get; set; }

    public int? TargetChangeset { get; set; }

    public bool Merged { get; set; }

    public bool CheckedIn { get; set; }

    public int MergeTypeId { get; set; }

    public DateTime CreatedDateTime { get; set; }

    public int BatchId { get; set; }

    public bool Conflicts { get; set; }

    public string? Comments { get; set; }

    public int? WorkItemId { get; set; }

    public string? Description { get; set; }

    public string? SME { get; set; }

    public string? Status { get; set; }

    public string? Tags { get; set; }
}
