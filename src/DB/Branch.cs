/*
 * Entity for a branch, holding its server path, local path and description, with collections of
 * the build configurations, form configurations, merge logs and report tabs that refer to it.
 */
namespace Cordova.DB;

using System.Collections.Generic;

public class Branch
{
    public int BranchId { get; set; }

    public string Path { get; set; } = null!;

    public string LocalPath { get; set; } = null!;

    public string BranchDesc { get; set; } = null!;

    /// <summary>
    /// Collections start as empty HashSets, so items can be added before any are loaded.
    /// </summary>
    public virtual ICollection<BuildConfiguration> BuildConfigurations { get; set; } = new HashSet<BuildConfiguration>();

    public virtual ICollection<FormConfiguration> FormConfigurations { get; set; } = new HashSet<FormConfiguration>();

    /// <summary>
    /// A collection with a 1 suffix is a separate relationship to the same entity type, because
    /// FormConfiguration, MergeLog and ReportTab each hold two Branch references.
    /// </summary>
    public virtual ICollection<FormConfiguration> FormConfigurations1 { get; set; } = new HashSet<FormConfiguration>();

    public virtual ICollection<MergeLog> MergeLogs { get; set; } = new HashSet<MergeLog>();

    public virtual ICollection<MergeLog> MergeLogs1 { get; set; } = new HashSet<MergeLog>();

    public virtual ICollection<ReportTab> ReportTabs { get; set; } = new HashSet<ReportTab>();

    public virtual ICollection<ReportTab> ReportTabs1 { get; set; } = new HashSet<ReportTab>();
}
