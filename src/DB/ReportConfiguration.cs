/*
 * Entity for a named report configuration with an Order value, grouping the report tabs that refer
 * to it.
 */
namespace Cordova.DB;

using System.Collections.Generic;

public class ReportConfiguration
{
    public int ReportConfigId { get; set; }

    public string ReportConfigDesc { get; set; } = null!;

    public int Order { get; set; }

    public virtual ICollection<ReportTab> ReportTabs { get; set; } = new HashSet<ReportTab>();
}
