using System;
using System.Collections.Generic;

namespace Cordova.Utility
{
    /// <summary>
    /// Utility class for Changeset properties
    /// </summary>
    public class UChangeset
    {
        public UChangeset()
        {
            // The list is created here and the property has no setter, so callers add work item
            // IDs to this instance rather than replacing it, and it is never null.
            AsociatedWorkItems = new List<int>();
        }

        /// <summary>
        /// Changeset ID
        /// </summary>
        public int ChangesetId { get; set; }
        /// <summary>
        /// Changeset owner
        /// </summary>
        public string Owner { get; set; }
        /// <summary>
        /// Changeset creation date
        /// </summary>
        public DateTime CreatedDateTime { get; set; }
        /// <summary>
        /// Changeset comment
        /// </summary>
        public string Comments { get; set; }
        /// <summary>
        /// List of WorkItems associated with the Changeset
        /// </summary>
        public List<int> AsociatedWorkItems { get; }
    }
}
