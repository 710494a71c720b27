// Stands in for the Azure DevOps / TFS client libraries (Microsoft.TeamFoundationServer.ExtendedClient): the TFVC
// client members that Cordova calls (and only those), working on the plain in-memory server of Server.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.StandIn;
using Microsoft.TeamFoundation.VersionControl.Common;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.TeamFoundation.VersionControl.Common
{
    // This stand-in keeps no branch relations: every two paths may be merged, so NoImplicitBaseless changes nothing and
    // Baseless only makes a merge's conflicts baseless; ForceMerge merges again what the merge history says is merged already;
    // AlwaysAcceptMine (a discard) pends the items with the target's own content, still carrying the merged changesets.
    [Flags] public enum MergeOptionsEx { None = 0, ForceMerge = 1, Baseless = 2, NoImplicitBaseless = 4, AlwaysAcceptMine = 8 }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public sealed class TeamFoundationIdentity { internal TeamFoundationIdentity(string name) { DisplayName = name; } internal readonly string DisplayName; }
}

namespace Microsoft.TeamFoundation.Client
{
    public class TfsTeamProjectCollection
    {
        readonly Uri uri; readonly VssCredentials credentials;
        public TfsTeamProjectCollection(Uri uri, VssCredentials credentials) { this.uri = uri; this.credentials = credentials; }

        public T GetService<T>()
        {
            Server server = Server.For(uri);
            if (typeof(T) == typeof(VersionControl.Client.VersionControlServer)) return (T)(object)new VersionControl.Client.VersionControlServer(server, credentials);
            if (typeof(T) == typeof(WorkItemTracking.Client.WorkItemStore)) return (T)(object)new WorkItemTracking.Client.WorkItemStore(server);
            throw new NotSupportedException(typeof(T).Name + " is not served by this stand-in.");
        }
    }
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType { None, OneLevel, Full }
    public enum ItemType { Folder, File }
    /// <summary>
    /// GetOptions holds only None here, and Get ignores its options argument; the client library
    /// also has flags such as GetAll, Overwrite and Preview.
    /// </summary>
    public enum GetOptions { None }
    /// <summary>
    /// LockLevel holds only None here, and Merge and Rollback ignore their lockLevel argument; the
    /// client library also offers Checkin, CheckOut and Unchanged locks.
    /// </summary>
    public enum LockLevel { None }
    public enum RollbackOptions { None }
    public enum Resolution { None, AcceptMerge, AcceptTheirs, AcceptYours }
    /// <summary>
    /// Only Associate exists here, and CheckIn links nothing for any other action; the client
    /// library also has Resolve, which resolves the work item on check-in.
    /// </summary>
    public enum WorkItemCheckinAction { Associate }

    public class ItemSpec
    {
        internal readonly string Item; internal readonly RecursionType Recursion;
        public ItemSpec(string item, RecursionType recursionType) { Item = item; Recursion = recursionType; }
    }

    public class VersionSpec
    {
        internal readonly int ChangesetId; // 0: latest
        internal VersionSpec(int changesetId) { ChangesetId = changesetId; }
        public static VersionSpec Latest => new VersionSpec(0);

        // "T" (latest) and changeset versions ("C12" or "12"); a range "a~b" gives two.
        public static VersionSpec[] Parse(string versionSpec, string user) => versionSpec.Split('~').Select(text =>
        {
            text = text.Trim();
            if (text.Equals("T", StringComparison.OrdinalIgnoreCase)) return Latest;
            // Only "T" and changeset numbers parse here, and the user argument is ignored. The
            // client library's VersionSpec.Parse also takes date, label and workspace versions,
            // which throw ArgumentException in this stub.
            if (int.TryParse(text.TrimStart('C', 'c'), out int id) && id > 0) return new VersionSpec(id);
            throw new ArgumentException("Not a changeset version: " + text);
        }).ToArray();
    }

    public class GetRequest
    {
        internal readonly ItemSpec Spec; internal readonly VersionSpec Version;
        public GetRequest(ItemSpec itemSpec, VersionSpec versionSpec) { Spec = itemSpec; Version = versionSpec; }
    }

    public class GetStatus
    {
        internal GetStatus(int conflicts, int failures) { NumConflicts = conflicts; NumFailures = failures; }
        public int NumConflicts { get; }
        public int NumFailures { get; }
        public int NumWarnings => 0; // nothing here warns
    }

    public class Item
    {
        internal Item(string serverItem, bool folder) { ServerItem = serverItem; ItemType = folder ? ItemType.Folder : ItemType.File; }
        public string ServerItem { get; }
        public ItemType ItemType { get; }
    }

    public class ItemSet { internal ItemSet(Item[] items) { Items = items; } public Item[] Items { get; } }

    public class TeamProject
    {
        internal TeamProject(string serverItem) { ServerItem = serverItem; Name = serverItem.Substring(2); }
        public string Name { get; }
        public string ServerItem { get; }
    }

    public class Changeset
    {
        readonly Server server;
        internal Changeset(Server server, ChangeRecord record)
        {
            this.server = server; ChangesetId = record.Id; Owner = record.Owner; CreationDate = record.Date; Comment = record.Comment;
        }
        public int ChangesetId { get; }
        public string Owner { get; }
        public DateTime CreationDate { get; }
        public string Comment { get; }
        public WorkItemTracking.Client.WorkItem[] WorkItems => server.LinkedTo(ChangesetId).Select(w => new WorkItemTracking.Client.WorkItem(w)).ToArray();
    }

    public class MergeCandidate { internal MergeCandidate(Changeset changeset) { Changeset = changeset; } public Changeset Changeset { get; } }

    public class PendingChange
    {
        internal PendingChange(string serverItem, string localItem) { ServerItem = serverItem; LocalItem = localItem; }
        internal readonly string ServerItem;
        internal readonly HashSet<int> Merged = new HashSet<int>(); // source changesets whose merge this change carries
        public string LocalItem { get; }
        /// <summary>
        /// The type is read from the local disk, so any item whose local path is not an existing
        /// folder reads as File, including a folder that is gone locally. The client library takes
        /// the type from the pending change itself.
        /// </summary>
        public ItemType ItemType => Directory.Exists(LocalItem) ? ItemType.Folder : ItemType.File;
    }

    public class Conflict
    {
        internal readonly string ServerItem;
        internal readonly byte[] Base, Theirs;
        internal readonly int[] MergedFrom; // a merge conflict: the source changesets
        internal readonly int TheirVersion;  // a get or check-in conflict: the server version
        internal Conflict(Workspace workspace, string serverItem, byte[] original, byte[] theirs, IEnumerable<int> mergedFrom, int theirVersion)
        {
            ServerItem = serverItem; Base = original; Theirs = theirs; MergedFrom = mergedFrom?.ToArray() ?? new int[0]; TheirVersion = theirVersion;
            TargetLocalItem = workspace.Local(serverItem);
        }
        public string FileName => ServerItem.Substring(ServerItem.LastIndexOf('/') + 1);
        public string TargetLocalItem { get; }
        public Resolution Resolution { get; set; }
        public string MergedFileName { get; set; } // with AcceptMerge: the file holding the merged content (else the server merges)
        public bool IsBaseless { get; internal set; } // a conflict of a baseless merge: it has no base version
        public void DownloadBaseFile(string localFileName) =>
            File.WriteAllBytes(localFileName, IsBaseless ? throw new InvalidOperationException("The conflict on " + ServerItem + " has no base version.") : Base ?? new byte[0]);
        public void DownloadTheirFile(string localFileName) => File.WriteAllBytes(localFileName, Theirs ?? new byte[0]);
        public void DownloadYourFile(string localFileName) => File.WriteAllBytes(localFileName, File.Exists(TargetLocalItem) ? File.ReadAllBytes(TargetLocalItem) : new byte[0]);
    }

    public class WorkingFolder { internal WorkingFolder(string serverItem, string localItem) { ServerItem = serverItem; LocalItem = localItem; } internal readonly string ServerItem, LocalItem; }

    public class WorkItemCheckinInfo
    {
        internal readonly WorkItemTracking.Client.WorkItem WorkItem; internal readonly WorkItemCheckinAction Action;
        public WorkItemCheckinInfo(WorkItemTracking.Client.WorkItem workItem, WorkItemCheckinAction checkinAction) { WorkItem = workItem; Action = checkinAction; }
    }

    public class WorkspaceCheckInParameters
    {
        internal readonly ItemSpec[] Items; internal readonly string Comment;
        public WorkspaceCheckInParameters(ItemSpec[] itemSpecs, string comment) { Items = itemSpecs; Comment = comment; }
        public WorkItemCheckinInfo[] AssociatedWorkItems { get; set; }
    }

    public class CheckinException : Exception { public CheckinException(string message) : base(message) { } }

    public class VersionControlServer
    {
        readonly Server server; readonly VssCredentials credentials;
        internal VersionControlServer(Server server, VssCredentials credentials) { this.server = server; this.credentials = credentials; }

        // The stand-in checks no password, but a connection without a token has no identity.
        public TeamFoundationIdentity AuthorizedIdentity =>
            credentials is VssBasicCredential basic && !string.IsNullOrEmpty(basic.Password) ? new TeamFoundationIdentity(Server.User) : null;

        public ItemSet GetItems(string path, RecursionType recursion)
        {
            string root = Server.Norm(path);
            return new ItemSet(server.Tree(server.Tip).Where(i => Server.Under(i.Key, root, recursion)).Select(i => new Item(i.Key, i.Value)).ToArray());
        }

        /// <summary>
        /// refresh is ignored: every call reads the latest tree, whereas the client library returns
        /// its cached list unless refresh is true.
        /// </summary>
        public TeamProject[] GetAllTeamProjects(bool refresh) =>
            server.Tree(server.Tip).Where(i => i.Value && i.Key != "$/" && Server.Parent(i.Key) == "$/").Select(i => new TeamProject(i.Key)).ToArray();

        public TeamProject GetTeamProject(string projectName) =>
            GetAllTeamProjects(false).FirstOrDefault(p => string.Equals(p.Name, projectName, StringComparison.OrdinalIgnoreCase));

        // Workspaces are made on first asking: one of the asked name (with no name, one named after the computer) on the
        // asked computer, owned by the signed-in user, mapping "$/" to a folder in the temp folder. They live as long as the server.
        public Workspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer)
        {
            lock (server.Workspaces)
            {
                string machine = computer ?? Environment.MachineName;
                if (!server.Workspaces.Any(w => Is(w.Computer, machine) && (workspaceName == null || Is(w.Name, workspaceName))))
                    server.Workspaces.Add(new Workspace(server, workspaceName ?? machine, machine, Server.User));
                return server.Workspaces.Where(w => (workspaceName == null || Is(w.Name, workspaceName)) && (computer == null || Is(w.Computer, computer))
                    && (workspaceOwner == null || Is(w.OwnerDisplayName, workspaceOwner))).ToArray();
            }
        }

        static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // The source's changesets that no check-in has merged into the target, oldest first.
        public MergeCandidate[] GetMergeCandidates(ItemSpec sourceSpec, string targetPath)
        {
            string source = Server.Norm(sourceSpec.Item), target = Server.Norm(targetPath);
            return server.History.Where(c => c.Changes.Any(i => !i.Value.Folder && Server.Under(i.Key, source, sourceSpec.Recursion)
                    && !server.Merged(c.Id, Server.Rebase(i.Key, source, target))))
                .Select(c => new MergeCandidate(new Changeset(server, c))).ToArray();
        }

        // The changesets that changed the items, newest first.
        public IEnumerable<Changeset> QueryHistory(ItemSpec itemSpec)
        {
            string root = Server.Norm(itemSpec.Item);
            return server.History.Where(c => c.Changes.Keys.Any(i => Server.Under(i, root, itemSpec.Recursion)))
                .Reverse().Select(c => new Changeset(server, c)).ToList();
        }
    }

    // A workspace: the local folder that "$/" maps to, the version of each item got into it, its pending changes
    // (the local files hold their content) and its conflicts.
    public class Workspace
    {
        readonly Server server;
        readonly string root;
        readonly Dictionary<string, int> have = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, PendingChange> pending = new Dictionary<string, PendingChange>(StringComparer.OrdinalIgnoreCase);
        readonly List<Conflict> conflicts = new List<Conflict>();
        internal readonly string Computer;

        internal Workspace(Server server, string name, string computer, string owner)
        {
            this.server = server; Name = name; Computer = computer; OwnerDisplayName = owner;
            string serverName = string.Join("_", server.Folder.Split(Path.GetInvalidFileNameChars().Concat(new[] { ':', '/', '\\' }).ToArray(), StringSplitOptions.RemoveEmptyEntries));
            root = Path.Combine(Path.GetTempPath(), "tfs-stand-in", serverName, computer, name);
        }

        public string Name { get; }
        public string OwnerDisplayName { get; }
        public WorkingFolder[] Folders => new[] { new WorkingFolder("$/", root) };

        internal string Local(string serverItem) => Path.Combine(root, serverItem.Substring(2).Replace('/', Path.DirectorySeparatorChar));

        string ToServer(string path)
        {
            if (path.StartsWith("$")) return Server.Norm(path);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(path + " is not mapped in workspace " + Name + ".");
            return Server.Norm("$/" + full.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/').TrimStart('/'));
        }

        bool InSpecs(string item, IEnumerable<ItemSpec> specs) => specs.Any(s => Server.Under(item, ToServer(s.Item), s.Recursion));
        int Have(string item) => have.TryGetValue(item, out int version) ? version : 0;
        byte[] Read(string item) => File.Exists(Local(item)) ? File.ReadAllBytes(Local(item)) : null;
        Conflict OpenConflict(string item) => conflicts.FirstOrDefault(c => string.Equals(c.ServerItem, item, StringComparison.OrdinalIgnoreCase));

        void Write(string item, byte[] data)
        {
            string local = Local(item);
            if (data == null) { if (File.Exists(local)) File.Delete(local); return; }
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, data);
        }

        // A pending change to the item from a merge or rollback: the local file gets the content, based on the server's latest.
        void Pend(string item, byte[] data, IEnumerable<int> mergedFrom)
        {
            Write(item, data);
            have[item] = server.VersionOf(item);
            if (!pending.TryGetValue(item, out var change)) pending[item] = change = new PendingChange(item, Local(item));
            change.Merged.UnionWith(mergedFrom ?? new int[0]);
        }

        public PendingChange[] GetPendingChanges(ItemSpec[] items) =>
            pending.Values.Where(p => InSpecs(p.ServerItem, items)).OrderBy(p => p.ServerItem, StringComparer.OrdinalIgnoreCase).ToArray();

        // No path filter gives every conflict of the workspace.
        public Conflict[] QueryConflicts(string[] pathFilters, bool recursive) =>
            conflicts.Where(c => pathFilters == null || pathFilters.Length == 0
                || pathFilters.Any(p => Server.Under(c.ServerItem, ToServer(p), recursive ? RecursionType.Full : RecursionType.None))).ToArray();

        public GetStatus Get(GetRequest request, GetOptions options)
        {
            int version = server.Resolve(request.Version), conflicted = 0, failed = 0;
            string root = ToServer(request.Spec.Item);
            var items = server.Tree(version).Where(i => !i.Value).Select(i => i.Key).Concat(have.Keys)
                .Where(i => Server.Under(i, root, request.Spec.Recursion)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            foreach (string item in items)
            {
                int theirs = server.VersionOf(item, version);
                if (theirs == Have(item)) continue;
                if (pending.ContainsKey(item))
                {
                    if (OpenConflict(item) == null) conflicts.Add(new Conflict(this, item, server.Content(item, Have(item)), server.Content(item, theirs), null, theirs));
                    conflicted++;
                    continue;
                }
                try { Write(item, server.Content(item, theirs)); have[item] = theirs; }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { failed++; }
            }
            return new GetStatus(conflicted, failed);
        }

        // Pends in the target the net change of the source's changesets in the range (those not merged yet unless forced).
        public GetStatus Merge(ItemSpec source, string target, VersionSpec versionFrom, VersionSpec versionTo, LockLevel lockLevel, MergeOptionsEx mergeOptions)
        {
            string from = Server.Norm(source.Item), to = Server.Norm(target);
            int first = versionFrom == null ? 1 : server.Resolve(versionFrom), last = server.Resolve(versionTo), conflicted = 0;
            bool force = (mergeOptions & MergeOptionsEx.ForceMerge) != 0;
            var net = new Dictionary<string, Tuple<byte[], List<int>>>(StringComparer.OrdinalIgnoreCase);
            foreach (var changeset in server.History.Where(c => c.Id >= first && c.Id <= last))
                foreach (var change in changeset.Changes.Where(c => !c.Value.Folder && Server.Under(c.Key, from, source.Recursion)))
                {
                    string item = Server.Rebase(change.Key, from, to);
                    if (!force && server.Merged(changeset.Id, item)) continue;
                    var ids = net.TryGetValue(item, out var earlier) ? earlier.Item2 : new List<int>();
                    ids.Add(changeset.Id);
                    net[item] = Tuple.Create(change.Value.Data, ids);
                }
            foreach (var change in net)
            {
                string item = change.Key;
                if (OpenConflict(item) != null) { conflicted++; continue; }
                if (pending.TryGetValue(item, out var existing))
                {
                    if (change.Value.Item2.All(existing.Merged.Contains)) continue;
                    conflicts.Add(new Conflict(this, item, server.Content(item, server.Tip), change.Value.Item1, change.Value.Item2, 0) { IsBaseless = (mergeOptions & MergeOptionsEx.Baseless) != 0 });
                    conflicted++;
                    continue;
                }
                if (change.Value.Item1 == null && server.Content(item, server.Tip) == null) continue;
                Pend(item, (mergeOptions & MergeOptionsEx.AlwaysAcceptMine) != 0 ? server.Content(item, server.Tip) : change.Value.Item1, change.Value.Item2);
            }
            return new GetStatus(conflicted, 0);
        }

        // Pends the content every item changed in the range had before it.
        public GetStatus Rollback(VersionSpec versionFrom, VersionSpec versionTo, LockLevel lockLevel, RollbackOptions options)
        {
            int first = server.Resolve(versionFrom), last = server.Resolve(versionTo), conflicted = 0;
            var items = server.History.Where(c => c.Id >= first && c.Id <= last)
                .SelectMany(c => c.Changes.Where(i => !i.Value.Folder).Select(i => i.Key)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            foreach (string item in items)
            {
                byte[] before = server.Content(item, first - 1), now = server.Content(item, server.Tip);
                if (OpenConflict(item) != null) { conflicted++; continue; }
                if (pending.ContainsKey(item)) { conflicts.Add(new Conflict(this, item, now, before, null, 0)); conflicted++; continue; }
                if (before != null || now != null) Pend(item, before, null);
            }
            return new GetStatus(conflicted, 0);
        }

        // Undoes the pending changes (and drops the conflicts) under a local or server path: the local files go back to the version got.
        public int Undo(string path, RecursionType recursion)
        {
            string root = ToServer(path);
            var items = pending.Keys.Where(i => Server.Under(i, root, recursion)).ToList();
            foreach (string item in items) { Write(item, server.Content(item, Have(item))); pending.Remove(item); }
            conflicts.RemoveAll(c => Server.Under(c.ServerItem, root, recursion));
            return items.Count;
        }

        public void ResolveConflict(Conflict conflict)
        {
            if (!conflicts.Contains(conflict)) throw new InvalidOperationException("The conflict is not open in workspace " + Name + ".");
            string item = conflict.ServerItem;
            byte[] result;
            switch (conflict.Resolution)
            {
                case Resolution.AcceptTheirs: result = conflict.Theirs; break;
                case Resolution.AcceptYours: result = Read(item); break;
                case Resolution.AcceptMerge:
                    result = conflict.MergedFileName != null ? File.ReadAllBytes(conflict.MergedFileName) : Server.Merge3(conflict.Base, Read(item), conflict.Theirs);
                    break;
                default: throw new InvalidOperationException("Choose the conflict's Resolution first.");
            }
            conflicts.Remove(conflict);
            if (conflict.TheirVersion > 0 && conflict.Resolution == Resolution.AcceptTheirs)
            {   // taking the server's version of a get / check-in conflict undoes yours
                Write(item, result); pending.Remove(item); have[item] = conflict.TheirVersion;
                return;
            }
            Pend(item, result, conflict.MergedFrom);
            if (conflict.TheirVersion > 0) have[item] = conflict.TheirVersion;
        }

        // Checks in the pending changes under the items: a new changeset from the local files, with the merges they carry.
        public int CheckIn(WorkspaceCheckInParameters checkinParameters)
        {
            var changes = pending.Values.Where(p => InSpecs(p.ServerItem, checkinParameters.Items)).ToList();
            if (changes.Count == 0) return 0;
            if (changes.Any(p => OpenConflict(p.ServerItem) != null)) throw new CheckinException("Resolve the conflicts of the pending changes first.");
            var stale = changes.Where(p => server.VersionOf(p.ServerItem) > Have(p.ServerItem)).ToList();
            foreach (var p in stale)
            {
                int theirs = server.VersionOf(p.ServerItem);
                conflicts.Add(new Conflict(this, p.ServerItem, server.Content(p.ServerItem, Have(p.ServerItem)), server.Content(p.ServerItem, theirs), null, theirs));
            }
            if (stale.Count > 0) throw new CheckinException(stale.Count + " item(s) changed on the server since they were got: resolve the conflicts.");

            var changeset = new ChangeRecord { Id = server.Tip + 1, Owner = OwnerDisplayName, Comment = checkinParameters.Comment, Date = DateTime.Now };
            foreach (var p in changes)
            {
                changeset.Changes[p.ServerItem] = new Change { Data = Read(p.ServerItem) };
                foreach (int merged in p.Merged) server.RecordMerge(merged, p.ServerItem);
                have[p.ServerItem] = changeset.Id;
                pending.Remove(p.ServerItem);
            }
            server.History.Add(changeset);
            foreach (var info in checkinParameters.AssociatedWorkItems ?? new WorkItemCheckinInfo[0])
                if (info.Action == WorkItemCheckinAction.Associate) server.Link(info.WorkItem.Id, changeset.Id);
            return changeset.Id;
        }
    }
}
