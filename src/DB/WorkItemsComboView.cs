/*
 * Entity pairing a work item id with an extended description string.
 */
namespace Cordova.DB;


public class WorkItemsComboView
{
    public int WorkItemId { get; set; }

    public string? ExtDescription { get; set; }
}
