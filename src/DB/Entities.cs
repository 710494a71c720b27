/*
 * Entity Framework context over a database-first model. The constructor passes
 * SingleConnection.ConString, so creating the first context builds and caches the connection
 * string from settings. Each DbSet exposes one entity type for queries and changes.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Cordova.DB;


public class Entities : DbContext
{
    public Entities()
        : base(CS.SingleConnection.ConString)
    {
    }

    /// <summary>
    /// Throwing UnintentionalCodeFirstException stops Entity Framework from building the model from
    /// these classes, so the model has to come from the metadata resources named in the connection
    /// string.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
        throw new UnintentionalCodeFirstException();
    }

    public virtual DbSet<Branch> Branches { get; set; }

    public virtual DbSet<BuildConfiguration> BuildConfigurations { get; set; }

    public virtual DbSet<Changeset> Changesets { get; set; }

    public virtual DbSet<ConflictResolutionType> ConflictResolutionTypes { get; set; }

    public virtual DbSet<DBVersion> DBVersions { get; set; }

    public virtual DbSet<FormConfiguration> FormConfigurations { get; set; }

    public virtual DbSet<MergeLog> MergeLogs { get; set; }

    public virtual DbSet<MergeLogConflict> MergeLogConflicts { get; set; }

    public virtual DbSet<MergeType> MergeTypes { get; set; }

    public virtual DbSet<ReportConfiguration> ReportConfigurations { get; set; }

    public virtual DbSet<ReportTab> ReportTabs { get; set; }

    public virtual DbSet<ReportType> ReportTypes { get; set; }

    public virtual DbSet<WorkItemChangeset> WorkItemChangesets { get; set; }

    public virtual DbSet<WorkItem> WorkItems { get; set; }

    public virtual DbSet<WorkItemsComboView> WorkItemsComboViews { get; set; }

    public virtual DbSet<MergeLogView> MergeLogViews { get; set; }
}
