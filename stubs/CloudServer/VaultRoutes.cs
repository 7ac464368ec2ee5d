// Stand-in for the digital vault: repositories (devices) with folders and files that uploads store, moves rename and
// downloads return (items list a folder's Is-Root-Backup-Folder client attribute as isRootFolder), storage quota by
// plan (413 with JSON code 2306 / 2307), batch ETags (412), thumbnails, and backtrack
// (history, changes per day, jobs that restore a repository to a date and then complete).
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Welletec.Stubs.CloudServer
{
    public static class VaultRoutes
    {
        public record RepositoryRequest(string Name, Dictionary<string, string> Attributes);
        public record FolderRequest(string Name, string ParentPath, Dictionary<string, string> ClientAttributes);
        public record MoveRequest(string Path, string NewPath);
        public record BacktrackRequest(DateTime Target, string Timezone);

        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".heic" };

        public static void Map(WebApplication app)
        {
            app.MapGet("/dv/repositories", (HttpRequest r, ServerState s) => NabRoutes.With(r, s, a => Results.Json(new
            {
                repositories = a.Repos.Values.Select(repo => new
                {
                    name = repo.Name,
                    displayName = repo.Attributes.GetValueOrDefault("deviceDisplayName") ?? repo.Name,
                    eTag = repo.ETag,
                    totalUsage = repo.Usage,
                    isBacktrackEnabled = true,
                    attributes = repo.Attributes
                }).ToList()
            })));

            app.MapPost("/dv/repositories", (RepositoryRequest body, HttpRequest r, ServerState s) => NabRoutes.With(r, s, a =>
            {
                if (string.IsNullOrWhiteSpace(body.Name))
                {
                    return CloudServerApp.Error(400, 2001, "Repository name required");
                }

                if (!a.Repos.TryGetValue(body.Name, out var repo))
                {
                    repo = new Repo { Name = body.Name };
                    a.Repos[body.Name] = repo;
                }

                foreach (var attribute in body.Attributes ?? new Dictionary<string, string>())
                {
                    repo.Attributes[attribute.Key] = attribute.Value;
                }

                return Results.Json(new { name = repo.Name, repositoryETag = repo.ETag });
            }));

            app.MapPut("/dv/repositories/{name}", (string name, RepositoryRequest body, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
            {
                foreach (var attribute in body.Attributes ?? new Dictionary<string, string>())
                {
                    repo.Attributes[attribute.Key] = attribute.Value;
                }

                repo.Touch();
                return Results.Json(new { name = repo.Name, repositoryETag = repo.ETag });
            }));

            app.MapPost("/dv/repositories/{name}/folders", (string name, FolderRequest body, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
            {
                if (!MatchesBatch(r, repo))
                {
                    return CloudServerApp.Error(412, 2412, "Batch ETag does not match");
                }

                var parent = Normalize(body.ParentPath);
                if (!repo.Folders.ContainsKey(parent))
                {
                    return CloudServerApp.Error(404, 2404, "Parent folder not found");
                }

                if (ChildCount(repo, parent) >= ServerState.MaxNodesInNode)
                {
                    return CloudServerApp.Error(413, 2307, "Maximum nodes in node exceeded");
                }

                var path = Normalize(parent + "/" + body.Name);
                if (!repo.Folders.TryGetValue(path, out var attributes))
                {
                    attributes = new Dictionary<string, string>();
                    repo.Folders[path] = attributes;
                    repo.FoldersCreated[path] = DateTime.UtcNow;
                }

                foreach (var attribute in body.ClientAttributes ?? new Dictionary<string, string>())
                {
                    attributes[attribute.Key] = attribute.Value;
                }

                repo.Touch();
                return Results.Json(new { path, repositoryETag = repo.ETag });
            }));

            app.MapPut("/dv/repositories/{name}/files", async (string name, string path, HttpRequest r, ServerState s) =>
            {
                using var buffer = new MemoryStream();
                await r.Body.CopyToAsync(buffer);
                var content = buffer.ToArray();
                return WithRepo(r, s, name, (a, repo) =>
                {
                    if (!MatchesBatch(r, repo))
                    {
                        return CloudServerApp.Error(412, 2412, "Batch ETag does not match");
                    }

                    var filePath = Normalize(path);
                    var parent = Parent(filePath);
                    if (!repo.Folders.ContainsKey(parent))
                    {
                        return CloudServerApp.Error(404, 2404, "Parent folder not found");
                    }

                    var quota = s.FindPlan(a.PlanCode)?.StorageBytes ?? 0;
                    var previous = repo.Files.TryGetValue(filePath, out var versions) ? versions.Last().Content?.Length ?? 0 : 0;
                    if (a.Usage - previous + content.Length > quota)
                    {
                        return CloudServerApp.Error(413, 2306, "Cloud quota exceeded");
                    }

                    if (versions == null && ChildCount(repo, parent) >= ServerState.MaxNodesInNode)
                    {
                        return CloudServerApp.Error(413, 2307, "Maximum nodes in node exceeded");
                    }

                    if (versions == null)
                    {
                        versions = new List<FileVersion>();
                        repo.Files[filePath] = versions;
                    }

                    var version = new FileVersion(Guid.NewGuid().ToString("N"), content, DateTime.UtcNow);
                    versions.Add(version);
                    repo.Touch();
                    return Results.Json(new { name = repo.Name, repositoryETag = repo.ETag, contentToken = version.ContentToken });
                });
            });

            // A move keeps the content: the old path gets a deleted version and the new path a version with the content.
            app.MapPost("/dv/repositories/{name}/files/move", (string name, MoveRequest body, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
            {
                if (!MatchesBatch(r, repo))
                {
                    return CloudServerApp.Error(412, 2412, "Batch ETag does not match");
                }

                var from = Normalize(body.Path);
                var to = Normalize(body.NewPath);
                if (!repo.Files.TryGetValue(from, out var versions) || versions.Last().Content is not byte[] content)
                {
                    return CloudServerApp.Error(404, 2404, "File not found");
                }

                if (!repo.Folders.ContainsKey(Parent(to)))
                {
                    return CloudServerApp.Error(404, 2404, "Parent folder not found");
                }

                if (!repo.Files.TryGetValue(to, out var target))
                {
                    target = new List<FileVersion>();
                    repo.Files[to] = target;
                }

                var now = DateTime.UtcNow;
                versions.Add(new FileVersion(Guid.NewGuid().ToString("N"), null, now));
                target.Add(new FileVersion(Guid.NewGuid().ToString("N"), content, now));
                repo.Touch();
                return Results.Json(new { name = repo.Name, repositoryETag = repo.ETag });
            }));

            app.MapGet("/dv/repositories/{name}/files", (string name, string path, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
                repo.Files.TryGetValue(Normalize(path), out var versions) && versions.Last().Content is byte[] content
                    ? Results.File(content, "application/octet-stream", Path.GetFileName(Normalize(path)))
                    : CloudServerApp.Error(404, 2404, "File not found")));

            app.MapGet("/dv/repositories/{name}/items", (string name, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) => Results.Json(
                repo.Folders.Keys.Where(path => path != "/")
                    .Select(path => new
                    {
                        serverPath = path, checksum = (string)null, contentToken = (string)null, size = 0L, versionCreated = repo.FoldersCreated[path],
                        isRootFolder = repo.Folders[path].GetValueOrDefault("Is-Root-Backup-Folder") == "true"
                    })
                    .Concat(repo.Files.Select(f => (Path: f.Key, Version: f.Value.Last()))
                        .Where(f => f.Version.Content != null)
                        .Select(f => new
                        {
                            serverPath = f.Path,
                            checksum = Convert.ToHexString(SHA256.HashData(f.Version.Content)),
                            contentToken = f.Version.ContentToken,
                            size = (long)f.Version.Content.Length,
                            versionCreated = f.Version.StoredUtc,
                            isRootFolder = false
                        }))
                    .ToList())));

            app.MapGet("/dv/thumbnails/{contentToken}", (string contentToken, int? size, HttpRequest r, ServerState s) => NabRoutes.With(r, s, a =>
            {
                var match = a.Repos.Values.SelectMany(repo => repo.Files)
                    .Select(f => (Path: f.Key, Version: f.Value.LastOrDefault(v => v.ContentToken == contentToken)))
                    .FirstOrDefault(f => f.Version?.Content != null);
                return match.Version != null && ImageExtensions.Contains(Path.GetExtension(match.Path).ToLowerInvariant())
                    ? Results.File(match.Version.Content, "image/" + Path.GetExtension(match.Path).TrimStart('.').ToLowerInvariant())
                    : CloudServerApp.Error(404, 2404, "No thumbnail");
            }));

            app.MapGet("/dv/backtrack/history", (string timezone, HttpRequest r, ServerState s) => NabRoutes.With(r, s, a => Results.Json(
                a.Repos.Values.Where(repo => repo.LastBacktrack != null).Select(repo => new
                {
                    repositoryName = repo.Name,
                    backtrackTime = repo.LastBacktrack,
                    restoreToTime = repo.LastRestoreTo
                }).ToList())));

            app.MapGet("/dv/repositories/{name}/backtrack/changes", (string name, string timezone, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
            {
                var zone = FindZone(timezone);
                return Results.Json(repo.ChangeTimes
                    .GroupBy(t => TimeZoneInfo.ConvertTimeFromUtc(t, zone).Date)
                    .OrderBy(g => g.Key)
                    .Select(g => new { date = g.Key, count = g.Count() })
                    .ToList());
            }));

            app.MapPost("/dv/repositories/{name}/backtrack", (string name, BacktrackRequest body, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
            {
                var job = new BacktrackJob { JobId = Guid.NewGuid().ToString("N"), Repository = repo.Name, Status = "running" };
                a.Jobs[job.JobId] = job;
                var target = body.Target.ToUniversalTime();
                _ = Task.Run(() => Restore(s, repo, job, target));
                return Results.Json(new { jobId = job.JobId, status = job.Status });
            }));

            app.MapGet("/dv/repositories/{name}/backtrack/{jobId}", (string name, string jobId, HttpRequest r, ServerState s) => WithRepo(r, s, name, (a, repo) =>
                a.Jobs.TryGetValue(jobId, out var job) && job.Repository == repo.Name
                    ? Results.Json(new { jobId = job.JobId, status = job.Status })
                    : CloudServerApp.Error(404, 2404, "No such backtrack job")));
        }

        /// <summary>Rolls every file of the repository back to its last version stored at or before <paramref name="target"/>.</summary>
        private static void Restore(ServerState state, Repo repo, BacktrackJob job, DateTime target)
        {
            lock (state.Sync)
            {
                var now = DateTime.UtcNow;
                foreach (var (path, versions) in repo.Files)
                {
                    var atTarget = versions.LastOrDefault(v => v.StoredUtc <= target);
                    var current = versions.Last();
                    if (atTarget?.Content != current.Content)
                    {
                        versions.Add(new FileVersion(Guid.NewGuid().ToString("N"), atTarget?.Content, now));
                    }
                }

                repo.Touch();
                repo.LastBacktrack = now;
                repo.LastRestoreTo = target;
                job.Status = "completed";
            }
        }

        private static IResult WithRepo(HttpRequest request, ServerState state, string name, Func<Account, Repo, IResult> handle) =>
            NabRoutes.With(request, state, a => a.Repos.TryGetValue(name, out var repo)
                ? handle(a, repo)
                : CloudServerApp.Error(404, 2404, "Repository not found"));

        private static bool MatchesBatch(HttpRequest request, Repo repo)
        {
            var ifMatch = request.Headers.IfMatch.ToString();
            return string.IsNullOrEmpty(ifMatch) || ifMatch.Trim('"') == repo.ETag;
        }

        private static int ChildCount(Repo repo, string folder) =>
            repo.Folders.Keys.Count(k => k != "/" && Parent(k) == folder) + repo.Files.Count(f => Parent(f.Key) == folder && f.Value.Last().Content != null);

        private static string Normalize(string path)
        {
            var parts = (path ?? string.Empty).Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            return "/" + string.Join("/", parts);
        }

        private static string Parent(string path)
        {
            var index = path.LastIndexOf('/');
            return index <= 0 ? "/" : path.Substring(0, index);
        }

        private static TimeZoneInfo FindZone(string timezone)
        {
            try
            {
                return string.IsNullOrEmpty(timezone) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(timezone);
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.Utc;
            }
        }
    }
}
