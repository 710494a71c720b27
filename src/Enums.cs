/*
 * Shared enumerations for the application; every member has an explicit number, so each value's
 * integer stays the same if members are reordered.
 */
namespace Cordova
{
    public enum AboutType
    {
        Splash = 0,
        Normal = 1
    }

    public enum ConflictResolutionTypes
    {
        KeepOrigin = 0,
        KeepTarget = 1,
        ThreeWayMerge = 2
    }

    public enum ConflictType
    {
        Merge = 0,
        GetLatest = 1,
        CheckIn = 2
    }

    public enum DBUpdateType
    {
        Full = 0,
        Incremental = 1
    }

    public enum FileTypeDef
    {
        FileNameEndsWith = 0,
        FilePathContains = 1
    }

    /// <summary>
    /// Unlike the other enums here, MergeType starts at 1, so a default value of zero matches no
    /// named member.
    /// </summary>
    public enum MergeType
    {
        Merge = 1,
        Discard = 2,
        Force = 3,
        Rollback = 4,
        PendingChanges = 5,
        EDataTransformationImport = 6
    }

    public enum MergeTools
    {
        BuiltIn = 0,
        VisualStudioDiffTool = 1
    }

    public enum Privilege
    {
        Regular = 0,
        Admin = 1
    }
}
