namespace Cordova.UtilityClasses.DiffMatchPatch
{
    /// <summary>
    /// Operation that transformed the first _string into the second _string.
    /// This enum should stay compatible with the native diff_match_patch library for serialization, e.g. toDelta and fromDelta
    /// The exact numbers are important here!
    /// </summary>
    public enum Operation { DELETE, INSERT, EQUAL };
}
