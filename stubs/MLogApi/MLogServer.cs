// Stands in for the MLog server: every route MLogClient calls, worked out from seed.json.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;

namespace MLogApi
{
    /// <summary>
    /// The server on the address Core's settings name (Enviroment.API). State lives in memory;
    /// Reload puts it back to the seed and forgets every token.
    /// </summary>
    public sealed class MLogServer : IAsyncDisposable
    {
        public static string SeedPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

        readonly WebApplication app;
        readonly object sync = new object();
        State state;

        MLogServer(WebApplication app)
        {
            this.app = app;
            Reload();
        }

        public string Address => Enviroment.API;

        public static async Task<MLogServer> StartAsync(LogLevel logLevel = LogLevel.Warning)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(logLevel);
            builder.WebHost.UseUrls(Enviroment.API);
            var server = new MLogServer(builder.Build());
            server.Map();
            await server.app.StartAsync();
            return server;
        }

        public void Reload()
        {
            var fresh = State.Load(SeedPath);
            lock (sync)
            {
                state = fresh;
            }
        }

        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public ValueTask DisposeAsync() => app.DisposeAsync();

        void Map()
        {
            // The client joins "{API}/{url}" and some urls start with '/', so paths arrive as
            // "//installer/...": repeated slashes are collapsed (and a trailing one dropped)
            // before routing.
            app.Use((ctx, next) =>
            {
                var path = Regex.Replace(ctx.Request.Path.Value ?? "", "/{2,}", "/").TrimEnd('/');
                ctx.Request.Path = path.Length == 0 ? "/" : path;
                return next(ctx);
            });
            app.Use((ctx, next) =>
            {
                if (ctx.Request.Path == "/token")
                {
                    return next(ctx);
                }
                var header = ctx.Request.Headers.Authorization.ToString();
                lock (sync)
                {
                    if (!header.StartsWith("Bearer ") || !state.Tokens.TryGetValue(header.Substring(7), out var account))
                    {
                        ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return Task.CompletedTask;
                    }
                    ctx.Items[nameof(Account)] = account;
                }
                return next(ctx);
            });
            app.UseRouting();

            app.MapPost("/token", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                lock (sync)
                {
                    var account = state.Accounts.FirstOrDefault(a =>
                        string.Equals(a.User.Username, form["username"], StringComparison.OrdinalIgnoreCase) && a.Password == form["password"]);
                    if (form["grant_type"] != "password" || account == null)
                    {
                        return Results.Content(JsonConvert.SerializeObject(new { error = "invalid_grant" }), "application/json", statusCode: 400);
                    }
                    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    state.Tokens[token] = account;
                    return Json(new Token { AccessToken = token });
                }
            });
            app.MapGet("/user/self", (HttpContext ctx) => Json(Signed(ctx).User));

            app.MapGet("/installer/jobs", (HttpContext ctx) => Jobs(ctx, SearchText(ctx)));
            app.MapGet("/installer/jobs/detailed", (HttpContext ctx) => Jobs(ctx, null));
            app.MapGet("/installer/jobs/{id:int}", (HttpContext ctx, int id) => WithJob(ctx, id, r => Json(r.Job)));
            app.MapPut("/installer/jobs/{id:int}/notes", async (HttpContext ctx, int id) =>
            {
                var notes = await Read<string>(ctx);
                return WithJob(ctx, id, r =>
                {
                    r.Job.Notes = notes;
                    return Json(r.Job);
                });
            });
            app.MapPut("/installer/jobs/{id:int}/unit/{unitNo}/dispatch/validate", (HttpContext ctx, int id, string unitNo) =>
                WithJob(ctx, id, r => UnitProblem(r, unitNo, out _) is string problem ? Reason(400, problem) : Results.Ok()));
            app.MapPut("/installer/jobs/{id:int}/complete", async (HttpContext ctx, int id) =>
            {
                var model = await Read<JobCompletionPutModel>(ctx) ?? new JobCompletionPutModel();
                return WithJob(ctx, id, r =>
                {
                    if (r.Job.Status == JobStatus.Completed || r.Job.Status == JobStatus.Verified || r.Job.Status == JobStatus.Invalid)
                    {
                        return Reason(400, "JobAlreadyCompleted");
                    }
                    if (!string.IsNullOrEmpty(model.UnitNo))
                    {
                        if (UnitProblem(r, model.UnitNo, out var unit) is string problem)
                        {
                            return Reason(400, problem);
                        }
                        r.Job.DispatchedUnit = new Unit { Id = unit.Id, UnitNo = unit.UnitNo, Type = unit.Type, TenantId = unit.TenantId };
                    }
                    r.Odometer = model.Odometer ?? r.Odometer;
                    return Complete(r, model);
                });
            });
            app.MapPut("/installer/jobs/{id:int}/recomplete", async (HttpContext ctx, int id) =>
            {
                var model = await Read<JobCompletionPutModel>(ctx) ?? new JobCompletionPutModel();
                return WithJob(ctx, id, r => r.Job.Status == JobStatus.Error || r.Job.Status == JobStatus.OnHold
                    ? Complete(r, model) : Reason(400, "JobNotRecompletable"));
            });
            app.MapGet("/installer/jobs/{id:int}/vehicle/unit", (HttpContext ctx, int id) =>
                WithJob(ctx, id, r => (r.Job.DispatchedUnit ?? r.Job.ReceiptedUnit) is Unit unit ? Json(unit) : Reason(404, "UnitNotFound")));

            app.MapGet("/installer/jobs/{id:int}/attachments", (HttpContext ctx, int id) =>
                WithJob(ctx, id, r => Json(r.Files.Select(f => f.Attachment))));
            app.MapPost("/installer/jobs/{id:int}/attachments", async (HttpContext ctx, int id) =>
            {
                var file = (await ctx.Request.ReadFormAsync()).Files.GetFile("fileName");
                if (file == null)
                {
                    return Reason(400, "FileMissing");
                }
                var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                return WithJob(ctx, id, r =>
                {
                    var fileId = state.NewId();
                    var attachment = new Attachment
                    {
                        Id = fileId, FileId = fileId, JobId = id, FileName = file.FileName, MediaType = file.ContentType,
                        Description = file.FileName, Key = ctx.Request.Query["key"], DateCreated = DateTime.Now
                    };
                    r.Files.Add(new StoredFile { Attachment = attachment, Bytes = bytes.ToArray() });
                    return Json(attachment);
                });
            });
            app.MapGet("/installer/jobs/{id:int}/attachments/{aid:int}", (HttpContext ctx, int id, int aid) =>
                WithAttachment(ctx, id, aid, (r, f) => Results.File(f.Bytes, f.Attachment.MediaType, f.Attachment.FileName)));
            app.MapDelete("/installer/jobs/{id:int}/attachments/{aid:int}", (HttpContext ctx, int id, int aid) =>
                WithAttachment(ctx, id, aid, (r, f) =>
                {
                    r.Files.Remove(f);
                    return Results.Ok();
                }));
            app.MapPut("/installer/jobs/{id:int}/attachment/{aid:int}", async (HttpContext ctx, int id, int aid) =>
            {
                var model = await Read<AttachmentPutModel>(ctx);
                return WithAttachment(ctx, id, aid, (r, f) =>
                {
                    f.Attachment.Description = model?.Description;
                    return Json(f.Attachment);
                });
            });

            app.MapGet("/installer/units/dispatch", (HttpContext ctx) =>
            {
                var account = Signed(ctx);
                lock (sync)
                {
                    return Json(state.Units.Where(u => u.TenantId == account.TenantId && !InUse(u.UnitNo, null)).ToList());
                }
            });

            app.MapGet("/installer/jobs/{id:int}/mprofiler/unitconnections/{unitId}", (HttpContext ctx, int id, string unitId) =>
                WithJob(ctx, id, r => state.MProfiler.TryGetValue(unitId, out var unit) ? Json(unit.Connection) : Reason(400, "MProfilerConfigurationIssue")));
            app.MapGet("/installer/jobs/{id:int}/mprofiler/incomingdata/{unitId}/{eventCount:int}", (HttpContext ctx, int id, string unitId, int eventCount) =>
                WithJob(ctx, id, r => state.MProfiler.TryGetValue(unitId, out var unit)
                    ? Json(unit.Events.OrderByDescending(e => e.Timestamp).Take(eventCount).ToList())
                    : Reason(400, "MProfilerConfigurationIssue")));
        }

        /// <summary>
        /// The signed-in installer's jobs: status list, scheduled window and search, ordered by
        /// schedule then id; pageIndex is a zero-based page of $pageSize jobs.
        /// </summary>
        IResult Jobs(HttpContext ctx, string search)
        {
            var query = ctx.Request.Query;
            var statuses = query["status"].Select(s => (JobStatus)int.Parse(s)).ToList();
            var from = Date(query["scheduledDateFrom"]);
            var to = Date(query["scheduledDateTo"]);
            var page = int.TryParse(query["pageIndex"], out var p) ? p : 0;
            var size = int.TryParse(query["$pageSize"], out var s) ? s : 20;
            var installerId = Signed(ctx).User.Id;
            lock (sync)
            {
                return Json(state.Jobs.Where(r => r.InstallerId == installerId).Select(r => r.Job)
                    .Where(j => statuses.Count == 0 || statuses.Contains(j.Status))
                    .Where(j => from == null || j.DateScheduled?.ToUniversalTime() >= from)
                    .Where(j => to == null || j.DateScheduled?.ToUniversalTime() <= to)
                    .Where(j => search == null || Matches(j, search))
                    .OrderBy(j => j.DateScheduled).ThenBy(j => j.Id)
                    .Skip(page * size).Take(size).ToList());
            }
        }

        static bool Matches(Job job, string search) =>
            new[] { job.JobNo, job.TrackingNo, job.DispatchedUnit?.UnitNo, job.ReceiptedUnit?.UnitNo, job.Vehicle?.VehicleNo, job.Vehicle?.LicensePlate, job.Notes }
                .Any(field => field != null && field.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// The search parameter's text, unescaped; null when it is missing or empty.
        /// </summary>
        static string SearchText(HttpContext ctx)
        {
            var text = (string)ctx.Request.Query["search"];
            return string.IsNullOrEmpty(text) ? null : text;
        }

        static DateTime? Date(string value) =>
            string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();

        /// <summary>
        /// Why unitNo may not be dispatched on the job, or null when it may.
        /// </summary>
        string UnitProblem(JobRecord record, string unitNo, out DispatchUnit unit)
        {
            unit = state.Units.FirstOrDefault(u => string.Equals(u.UnitNo, unitNo, StringComparison.OrdinalIgnoreCase));
            return unit == null ? "UnitNotFound"
                : unit.TenantId != record.Job.TenantId ? "UnitOfOtherTenant"
                : InUse(unit.UnitNo, record) ? "UnitAlreadyInUse"
                : null;
        }

        bool InUse(string unitNo, JobRecord except) =>
            state.Jobs.Any(r => r != except && string.Equals(r.Job.DispatchedUnit?.UnitNo, unitNo, StringComparison.OrdinalIgnoreCase));

        static IResult Complete(JobRecord record, JobCompletionPutModel model)
        {
            var job = record.Job;
            job.Notes = string.IsNullOrEmpty(model.Note) ? job.Notes : model.Note;
            job.InstallationPlace = model.InstallationPlace;
            job.InstallationSide = model.InstallationSide;
            if (job.DispatchedUnit != null)
            {
                job.DispatchedUnit.InstallationPlace = model.InstallationPlace;
                job.DispatchedUnit.InstallationSide = model.InstallationSide;
            }
            job.Status = JobStatus.Completed;
            job.JobStatuses.Add(new JobStatusModel { Status = JobStatus.Completed, DateCreated = DateTime.Now });
            return Json(job);
        }

        IResult WithJob(HttpContext ctx, int id, Func<JobRecord, IResult> work)
        {
            var installerId = Signed(ctx).User.Id;
            lock (sync)
            {
                var record = state.Jobs.FirstOrDefault(r => r.Job.Id == id && r.InstallerId == installerId);
                return record == null ? Reason(404, "JobNotFound") : work(record);
            }
        }

        IResult WithAttachment(HttpContext ctx, int id, int attachmentId, Func<JobRecord, StoredFile, IResult> work) =>
            WithJob(ctx, id, r => r.Files.FirstOrDefault(f => f.Attachment.Id == attachmentId) is StoredFile file
                ? work(r, file) : Reason(404, "AttachmentNotFound"));

        static Account Signed(HttpContext ctx) => (Account)ctx.Items[nameof(Account)];

        static async Task<T> Read<T>(HttpContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.Body))
            {
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
            }
        }

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        /// <summary>
        /// A refusal: the reason is the whole body, as the client keeps it in Reason.
        /// </summary>
        static IResult Reason(int status, string reason) => Results.Content(reason, "text/plain", statusCode: status);
    }
}
