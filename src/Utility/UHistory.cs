using System;

namespace Cordova.Utility
{
    /// <summary>
    /// Class to display a Changeset with the corresponding WorkItem
    /// </summary>
    public class UHistory : IComparable<UHistory>
    {
        /// <summary>
        /// Get/Set ChangesetId
        /// </summary>
        public int ChangesetId { get; set; }
        /// <summary>
        /// Get/Set Changset Owner
        /// </summary>
        public string Owner { get; set; }
        /// <summary>
        /// Get/Set Changeset creation date
        /// </summary>
        public DateTime CreatedDateTime { get; set; }
        /// <summary>
        /// Get/Set Comments
        /// </summary>
        public string Comments { get; set; }
        /// <summary>
        /// Get/Set WorkItemId
        /// </summary>
        public int WorkItemId { get; set; }
        /// <summary>
        /// Get/Set WorkItem description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Get/Set WorkItem Assigned To
        /// </summary>
        public string AssignedTo { get; set; }
        /// <summary>
        /// Get/Set WorkItem SME
        /// </summary>
        public string SME { get; set; }
        /// <summary>
        /// Get/Set WorkItem Status
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Get/Set WorkItem Tags
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// Method to compare 2 Changesets
        /// </summary>
        /// <param name="uHistory">Changeset to compare to</param>
        public int CompareTo(UHistory uHistory)
        {
            // A null argument sorts before this instance, following the usual IComparable rule
            // that any object is greater than null.
            if (uHistory == null)
                return 1;
            // Ordering uses only ChangesetId, so 12 sorts before 15, and two rows for the same
            // changeset with different work items compare equal. List.Sort is unstable, so such
            // rows may come out in either order.
            return ChangesetId.CompareTo(uHistory.ChangesetId);
        }
    }
}
