/*
 * Entity for a work item with optional description, assignee, SME, status and tags, plus the merge
 * log rows linked to it.
 */
namespace Cordova.DB;

using System.Collections.Generic;

public class WorkItem
{
    public int WorkItemId { get; set; }

    public string? Description { get; set; }

    public string? AssignedTo { get; set; }

    public string? SME { get; set; }

    public string? Status { get; set; }

    public string? Tags { get; set; }

    public virtual ICollection<MergeLog> MergeLogs { get; set; } = new HashSet<MergeLog>();
}
