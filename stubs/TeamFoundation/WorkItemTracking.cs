// Stands in for the Azure DevOps / TFS client libraries (Microsoft.TeamFoundationServer.ExtendedClient / .Client): the
// work item members that Cordova calls (and only those), working on the plain in-memory server of Server.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.StandIn;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        readonly Server server;
        internal WorkItemStore(Server server) { this.server = server; }
        public WorkItem GetWorkItem(int id) => new WorkItem(server.WorkItem(id));
    }

    // A copy of the work item as it was when read.
    public class WorkItem
    {
        internal WorkItem(WorkItemRecord record) { Id = record.Id; Fields = new FieldCollection(record.Fields); }
        public int Id { get; }
        public FieldCollection Fields { get; }
        public string Title => Fields.Text("Title");
        public string State => Fields.Text("State");
        public string Tags => Fields.Text("Tags");
    }

    public class FieldCollection
    {
        readonly Dictionary<string, object> fields;
        internal FieldCollection(Dictionary<string, object> fields) { this.fields = new Dictionary<string, object>(fields, StringComparer.OrdinalIgnoreCase); }
        public bool Contains(string fieldName) => fields.ContainsKey(fieldName);
        public Field this[string name] => Contains(name) ? new Field(fields[name]) : throw new KeyNotFoundException("The work item has no field " + name + ".");
        internal string Text(string name) => Contains(name) ? fields[name]?.ToString() : null;
    }

    public class Field { internal Field(object value) { Value = value; } public object Value { get; } }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models
{
    public enum WorkItemExpand { None, Relations }

    public class WorkItem { public IList<WorkItemRelation> Relations { get; internal set; } }

    public class WorkItemRelation { public string Rel { get; set; } public string Url { get; set; } }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi
{
    public class WorkItemTrackingHttpClient
    {
        readonly Server server;
        internal WorkItemTrackingHttpClient(Server server) { this.server = server; }

        /// <summary>
        /// asOf throws NotSupportedException here, while the client library returns the item as it
        /// stood at that time; fields and userState are ignored. The WebApi model in this stub
        /// carries only Relations, not Id, Rev or Fields.
        /// </summary>
        public Task<WorkItem> GetWorkItemAsync(int id, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, object userState = null) =>
            Server.Async(() => asOf != null ? throw new NotSupportedException("asOf") : Read(id, expand == WorkItemExpand.Relations));

        // Applies the patch (the stand-in patches relations: add "/relations/-", remove "/relations/<index>").
        public Task<WorkItem> UpdateWorkItemAsync(JsonPatchDocument document, int id) =>
            Server.Async(() => { server.Patch(id, document); return Read(id, true); });

        WorkItem Read(int id, bool relations) => new WorkItem
        {
            Relations = relations ? server.WorkItem(id).Relations.Select(r => new WorkItemRelation { Rel = r[0], Url = r[1] }).ToList() : null
        };
    }
}
