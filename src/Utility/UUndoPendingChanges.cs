namespace Cordova.Utility
{
    /// <summary>
    /// Utility class for the Undo pending changes
    /// </summary>
    public class UUndoPendingChanges
    {
        /// <summary>
        /// Only a path is carried, and it stays null until set.
        /// </summary>
        public string Path { get; set; }
    }
}
