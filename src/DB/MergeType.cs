/*
 * Lookup entity naming a merge type, referenced by MergeLog through MergeTypeId.
 */
namespace Cordova.DB;

using System.Collections.Generic;

public class MergeType
{
    public int MergeTypeId { get; set; }

    public string MergeTypeDesc { get; set; } = null!;

    public virtual ICollection<MergeLog> MergeLogs { get; set; } = new HashSet<MergeLog>();
}
