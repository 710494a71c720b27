/*
 * Entity for a changeset with its author, optional comments and creation time. MergeLogs and
 * MergeLogs1 are two separate relationships that match MergeLog's Changeset and Changeset1
 * references.
 */
namespace Cordova.DB;

using System;
using System.Collections.Generic;

public class Changeset
{
    public int ChangesetId { get; set; }

    public string? Comments { get; set; }

    public string Author { get; set; } = null!;

    public DateTime CreatedDateTime { get; set; }

    public virtual ICollection<MergeLog> MergeLogs { get; set; } = new HashSet<MergeLog>();

    public virtual ICollection<MergeLog> MergeLogs1 { get; set; } = new HashSet<MergeLog>();
}
