/*
 * Entity tying a report type to a required source branch and, optionally, a target branch, with a
 * baseless flag and an Order value. TargetBranchId and Branch1 are nullable, but SourceBranchId
 * and Branch are not.
 */
namespace Cordova.DB;


public class FormConfiguration
{
    public int FormConfigId { get; set; }

    public int ReportTypeId { get; set; }

    public string FormConfigDesc { get; set; } = null!;

    public int SourceBranchId { get; set; }

    public int? TargetBranchId { get; set; }

    public bool Baseless { get; set; }

    public int Order { get; set; }

    public virtual Branch Branch { get; set; } = null!;

    public virtual Branch? Branch1 { get; set; }

    public virtual ReportType ReportType { get; set; } = null!;
}
