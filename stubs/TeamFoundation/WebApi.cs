// Stands in for the Azure DevOps / TFS client libraries (Microsoft.TeamFoundationServer.Client, Microsoft.VisualStudio.
// Services.Client): credentials, the REST connection and the TFVC web client that Cordova calls (and only those),
// working on the plain in-memory server of Server.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.VisualStudio.Services.Common
{
    public class VssCredentials { }

    public class VssBasicCredential : VssCredentials
    {
        internal readonly string UserName, Password;
        public VssBasicCredential(string userName, string password) { UserName = userName; Password = password; }
    }
}

namespace Microsoft.VisualStudio.Services.WebApi
{
    public class VssConnection
    {
        readonly Uri baseUrl;
        /// <summary>
        /// The credentials are ignored, so any user name and password work here, unlike the real
        /// connection, which sends them to the service.
        /// </summary>
        public VssConnection(Uri baseUrl, Common.VssCredentials credentials) { this.baseUrl = baseUrl; }

        public T GetClient<T>()
        {
            Server server = Server.For(baseUrl);
            if (typeof(T) == typeof(TeamFoundation.SourceControl.WebApi.TfvcHttpClient)) return (T)(object)new TeamFoundation.SourceControl.WebApi.TfvcHttpClient(server);
            if (typeof(T) == typeof(TeamFoundation.WorkItemTracking.WebApi.WorkItemTrackingHttpClient)) return (T)(object)new TeamFoundation.WorkItemTracking.WebApi.WorkItemTrackingHttpClient(server);
            throw new NotSupportedException(typeof(T).Name + " is not served by this stand-in.");
        }
    }
}

namespace Microsoft.VisualStudio.Services.WebApi.Patch
{
    /// <summary>
    /// Only Add and Remove exist here; the real enum also has Replace, Move, Copy and Test.
    /// </summary>
    public enum Operation { Add, Remove }
}

namespace Microsoft.VisualStudio.Services.WebApi.Patch.Json
{
    public class JsonPatchOperation
    {
        public Operation Operation { get; set; }
        public string Path { get; set; }
        public object Value { get; set; }
    }

    public class JsonPatchDocument : List<JsonPatchOperation> { }
}

namespace Microsoft.TeamFoundation.SourceControl.WebApi
{
    public class TfvcHttpClient
    {
        readonly Server server;
        internal TfvcHttpClient(Server server) { this.server = server; }

        public Task<TfvcChangeset> GetChangesetAsync(int id) => Server.Async(() => new TfvcChangeset { Comment = server.Changeset(id).Comment });

        public Task<List<TfvcChange>> GetChangesetChangesAsync(int? id = null, int? skip = null, int? top = null) => Server.Async(() =>
            server.Changeset(id ?? server.Tip).Changes.OrderBy(c => c.Key, StringComparer.OrdinalIgnoreCase).Skip(skip ?? 0).Take(top ?? 100)
                .Select(c => new TfvcChange { Item = new TfvcItem { Path = c.Key, IsFolder = c.Value.Folder } }).ToList());
    }

    public class TfvcChangeset { public string Comment { get; internal set; } }
    public class TfvcChange { public TfvcItem Item { get; internal set; } }
    public class TfvcItem { public string Path { get; internal set; } public bool IsFolder { get; internal set; } }
}

namespace Microsoft.TeamFoundation.Common
{
    public static class TFCommonUtil
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
