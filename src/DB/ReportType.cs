/*
 * Lookup entity naming a report type, referenced through ReportTypeId by both form configurations
 * and report tabs.
 */
namespace Cordova.DB;

using System.Collections.Generic;

public class ReportType
{
    public int ReportTypeId { get; set; }

    public string ReportTypeDesc { get; set; } = null!;

    public virtual ICollection<FormConfiguration> FormConfigurations { get; set; } = new HashSet<FormConfiguration>();

    public virtual ICollection<ReportTab> ReportTabs { get; set; } = new HashSet<ReportTab>();
}
