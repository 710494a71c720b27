/*
 * Entity for one tab in a report configuration, of a given report type. It is tied to a required
 * source branch and an optional target branch and has an Order value. TargetBranchId and Branch1
 * are nullable.
 */
namespace Cordova.DB;


public class ReportTab
{
    public int ReportTabId { get; set; }

    public int ReportConfigId { get; set; }

    public int ReportTypeId { get; set; }

    public string ReportTabDesc { get; set; } = null!;

    public int SourceBranchId { get; set; }

    public int? TargetBranchId { get; set; }

    public int Order { get; set; }

    public virtual Branch Branch { get; set; } = null!;

    public virtual Branch? Branch1 { get; set; }

    public virtual ReportConfiguration ReportConfiguration { get; set; } = null!;

    public virtual ReportType ReportType { get; set; } = null!;
}
