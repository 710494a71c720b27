// Stands in for the Azure DevOps / TFS server behind the client libraries (Microsoft.TeamFoundationServer.Client /
// .ExtendedClient): a plain in-memory server, one per Org URL, started from the folder that the Org URL names as a
// file:// URI. Its sub-folders are the team projects ($/<name>) and everything in them makes changeset 1. An optional
// WorkItems.txt at its top holds the work items: tab-separated, a header row of field names (first column Id, then
// e.g. Title, State, Tags, Assigned To, SME) and one row per work item. Nothing is written back to the folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.StandIn
{
    // The new state of an item in a changeset: a folder, a file's content, or (Data null, not Folder) a deletion.
    internal sealed class Change { public bool Folder; public byte[] Data; }

    internal sealed class ChangeRecord
    {
        public int Id; public string Owner, Comment; public DateTime Date;
        public readonly Dictionary<string, Change> Changes = new Dictionary<string, Change>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class WorkItemRecord
    {
        public int Id;
        public readonly Dictionary<string, object> Fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public List<string[]> Relations = new List<string[]>(); // { rel, url }
    }

    internal sealed class Server
    {
        static readonly Dictionary<string, Server> servers = new Dictionary<string, Server>(StringComparer.OrdinalIgnoreCase);
        internal static readonly string User = Environment.UserName;
        internal readonly string Folder;
        internal readonly List<ChangeRecord> History = new List<ChangeRecord>(); // by rising id
        internal readonly Dictionary<int, WorkItemRecord> WorkItems = new Dictionary<int, WorkItemRecord>();
        internal readonly List<Workspace> Workspaces = new List<Workspace>();
        readonly HashSet<string> merges = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // "<source changeset>|<target item>" checked in

        internal static Server For(Uri orgUrl)
        {
            lock (servers)
            {
                string key = orgUrl.AbsoluteUri.TrimEnd('/');
                if (!servers.TryGetValue(key, out Server server))
                {
                    if (!orgUrl.IsFile || !Directory.Exists(orgUrl.LocalPath))
                        throw new IOException("No server answers at " + orgUrl + ": this build's stand-in serves an existing folder named by a file:// URI.");
                    servers[key] = server = new Server(orgUrl.LocalPath);
                }
                return server;
            }
        }

        Server(string folder)
        {
            Folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var first = new ChangeRecord { Id = 1, Owner = User, Comment = "Imported from " + Folder, Date = DateTime.Now };
            foreach (string project in Directory.GetDirectories(Folder))
            {
                first.Changes[ToServer(project)] = new Change { Folder = true };
                foreach (string dir in Directory.GetDirectories(project, "*", SearchOption.AllDirectories))
                    first.Changes[ToServer(dir)] = new Change { Folder = true };
                foreach (string file in Directory.GetFiles(project, "*", SearchOption.AllDirectories))
                    first.Changes[ToServer(file)] = new Change { Data = File.ReadAllBytes(file) };
            }
            History.Add(first);

            string workItems = Path.Combine(Folder, "WorkItems.txt");
            string[] lines = File.Exists(workItems) ? File.ReadAllLines(workItems) : new string[0];
            for (int i = 1; i < lines.Length; i++)
            {
                string[] names = lines[0].Split('\t'), values = lines[i].Split('\t');
                if (lines[i].Trim().Length == 0) continue;
                var record = new WorkItemRecord { Id = int.Parse(values[0]) };
                for (int f = 1; f < names.Length && f < values.Length; f++) record.Fields[names[f].Trim()] = values[f];
                WorkItems[record.Id] = record;
            }
        }

        string ToServer(string local) =>
            "$/" + local.Substring(Folder.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');

        // ---- paths: "$/" is the root, items have no trailing slash, names compare without case as in TFVC
        internal static string Norm(string path)
        {
            path = path.Replace('\\', '/').TrimEnd('/');
            return path == "$" ? "$/" : path;
        }

        internal static string Parent(string path)
        {
            int i = path.LastIndexOf('/');
            return i <= 1 ? "$/" : path.Substring(0, i);
        }

        internal static bool Under(string path, string root, RecursionType recursion = RecursionType.Full)
        {
            if (string.Equals(path, root, StringComparison.OrdinalIgnoreCase)) return true;
            string prefix = root.EndsWith("/") ? root : root + "/";
            if (recursion == RecursionType.None || !path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
            return recursion == RecursionType.Full || path.IndexOf('/', prefix.Length) < 0;
        }

        // The item of path `from`/... moved under `to`/... (merges map a source branch's items onto the target's).
        internal static string Rebase(string path, string from, string to)
        {
            string rest = path.Substring(from.Length).TrimStart('/');
            return rest.Length == 0 ? to : to.TrimEnd('/') + "/" + rest;
        }

        // ---- versions
        internal int Tip => History[History.Count - 1].Id;
        internal int Resolve(VersionSpec version) => version == null || version.ChangesetId == 0 ? Tip : version.ChangesetId;
        ChangeRecord LastChange(string item, int upTo) => History.LastOrDefault(c => c.Id <= upTo && c.Changes.ContainsKey(item));
        internal int VersionOf(string item, int upTo = int.MaxValue) => LastChange(item, upTo)?.Id ?? 0;
        internal byte[] Content(string item, int upTo) => LastChange(item, upTo)?.Changes[item].Data;

        internal ChangeRecord Changeset(int id) =>
            History.FirstOrDefault(c => c.Id == id) ?? throw new ArgumentException("Changeset " + id + " does not exist.");

        // The items alive at a version: path -> is a folder (folders are also implied by the files in them).
        internal SortedDictionary<string, bool> Tree(int version)
        {
            var tree = new SortedDictionary<string, bool>(StringComparer.OrdinalIgnoreCase) { ["$/"] = true };
            foreach (var changeset in History.Where(c => c.Id <= version))
                foreach (var change in changeset.Changes)
                    if (change.Value.Folder || change.Value.Data != null) tree[change.Key] = change.Value.Folder;
                    else tree.Remove(change.Key);
            foreach (string item in tree.Keys.ToList())
                for (string parent = Parent(item); parent != "$/"; parent = Parent(parent)) tree[parent] = true;
            return tree;
        }

        internal void RecordMerge(int sourceChangeset, string targetItem) => merges.Add(sourceChangeset + "|" + targetItem);
        internal bool Merged(int sourceChangeset, string targetItem) => merges.Contains(sourceChangeset + "|" + targetItem);

        // ---- work items
        internal WorkItemRecord WorkItem(int id) =>
            WorkItems.TryGetValue(id, out var record) ? record : throw new ArgumentException("Work item " + id + " does not exist.");

        static string ChangesetUrl(int changesetId) => "vstfs:///VersionControl/Changeset/" + changesetId;

        internal void Link(int workItemId, int changesetId) => WorkItem(workItemId).Relations.Add(new[] { "ArtifactLink", ChangesetUrl(changesetId) });

        internal IEnumerable<WorkItemRecord> LinkedTo(int changesetId) =>
            WorkItems.Values.Where(w => w.Relations.Any(r => r[0] == "ArtifactLink" && string.Equals(r[1], ChangesetUrl(changesetId), StringComparison.OrdinalIgnoreCase)));

        // Applies a JSON patch to a work item's relations, all or nothing.
        internal void Patch(int id, IEnumerable<Microsoft.VisualStudio.Services.WebApi.Patch.Json.JsonPatchOperation> operations)
        {
            var record = WorkItem(id);
            var relations = new List<string[]>(record.Relations);
            foreach (var op in operations)
            {
                string path = op.Path ?? "";
                if (op.Operation == Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Add && path == "/relations/-"
                    && Property(op.Value, "rel") is string rel && Property(op.Value, "url") is string url
                    && (rel != "ArtifactLink" || !string.IsNullOrEmpty(Property(Value(op.Value, "attributes"), "name")))) // the service names an artifact link's type
                    relations.Add(new[] { rel, url });
                else if (op.Operation == Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Remove && path.StartsWith("/relations/")
                    && int.TryParse(path.Substring(11), out int index) && index >= 0 && index < relations.Count)
                    relations.RemoveAt(index);
                else
                    throw new InvalidOperationException("Cannot apply '" + op.Operation + " " + path + "' to work item " + id + ".");
            }
            record.Relations = relations;
        }

        static string Property(object value, string name) => Value(value, name)?.ToString();

        static object Value(object value, string name) =>
            value?.GetType().GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.GetValue(value);

        /// <summary>
        /// Runs the work at once on the calling thread and returns a finished task, faulted if the
        /// work threw, unlike the real clients, whose tasks finish when the HTTP answer arrives.
        /// </summary>
        internal static Task<T> Async<T>(Func<T> work)
        {
            var task = new TaskCompletionSource<T>();
            try { task.SetResult(work()); } catch (Exception e) { task.SetException(e); }
            return task.Task;
        }

        // ---- the three-way merge of text the server does for Resolution.AcceptMerge (when no merged file is given)
        internal static byte[] Merge3(byte[] original, byte[] yours, byte[] theirs)
        {
            if (Same(original, yours)) return theirs;
            if (Same(original, theirs) || Same(yours, theirs)) return yours;
            if (original == null || yours == null || theirs == null)
                throw new InvalidOperationException("The item was deleted on one side and changed on the other: choose yours or theirs.");
            string[] lines = Lines(original);
            var hunks = Hunks(lines, Lines(yours)).Concat(Hunks(lines, Lines(theirs))).OrderBy(h => h.Item1).ThenBy(h => h.Item2).ToList();
            var result = new List<string>();
            int at = 0;
            Tuple<int, int, string[]> last = null;
            foreach (var hunk in hunks)
            {
                if (last != null && (hunk.Item1 < last.Item2 || hunk.Item1 == last.Item1))
                {
                    if (hunk.Item1 == last.Item1 && hunk.Item2 == last.Item2 && hunk.Item3.SequenceEqual(last.Item3)) continue;
                    throw new InvalidOperationException("Both sides changed the same lines: the server cannot merge them; use a merge tool.");
                }
                result.AddRange(lines.Skip(at).Take(hunk.Item1 - at));
                result.AddRange(hunk.Item3);
                at = hunk.Item2;
                last = hunk;
            }
            result.AddRange(lines.Skip(at));
            return Encoding.UTF8.GetBytes(string.Join("\n", result));
        }

        static bool Same(byte[] a, byte[] b) => a == null ? b == null : b != null && a.SequenceEqual(b);
        static string[] Lines(byte[] data) => Encoding.UTF8.GetString(data).Split('\n');

        // The edits that turn a into b (longest common subsequence): (first line of a, line after the last, new lines).
        static List<Tuple<int, int, string[]>> Hunks(string[] a, string[] b)
        {
            int head = 0, tail = 0;
            while (head < a.Length && head < b.Length && a[head] == b[head]) head++;
            while (tail < a.Length - head && tail < b.Length - head && a[a.Length - 1 - tail] == b[b.Length - 1 - tail]) tail++;
            int n = a.Length - tail, m = b.Length - tail;
            var lcs = new int[n - head + 1, m - head + 1];
            for (int i = n - 1; i >= head; i--)
                for (int j = m - 1; j >= head; j--)
                    lcs[i - head, j - head] = a[i] == b[j] ? lcs[i - head + 1, j - head + 1] + 1 : Math.Max(lcs[i - head + 1, j - head], lcs[i - head, j - head + 1]);
            var hunks = new List<Tuple<int, int, string[]>>();
            for (int x = head, y = head; x < n || y < m;)
            {
                if (x < n && y < m && a[x] == b[y]) { x++; y++; continue; }
                int startX = x, startY = y;
                while ((x < n || y < m) && !(x < n && y < m && a[x] == b[y]))
                    if (y >= m || (x < n && lcs[x - head + 1, y - head] >= lcs[x - head, y - head + 1])) x++; else y++;
                hunks.Add(Tuple.Create(startX, x, b.Skip(startY).Take(y - startY).ToArray()));
            }
            return hunks;
        }
    }
}
