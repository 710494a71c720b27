/*
 * Link entity pairing a work item id with a changeset id, without navigation properties.
 */
namespace Cordova.DB;


public class WorkItemChangeset
{
    public int WorkItemId { get; set; }

    public int ChangesetId { get; set; }
}
