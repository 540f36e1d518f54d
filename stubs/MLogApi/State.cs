// Stands in for the MLog server: the data it works on, built from seed.json and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Scope.MLog.Installer.Core.Extensions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;

namespace MLogApi
{
    class Account
    {
        public User User { get; set; }
        public string Password { get; set; }
        public int TenantId { get; set; }
    }

    class StoredFile
    {
        public Attachment Attachment { get; set; }
        public byte[] Bytes { get; set; }
    }

    class JobRecord
    {
        public Job Job { get; set; }
        public int InstallerId { get; set; }
        public int? Odometer { get; set; }
        public List<StoredFile> Files { get; } = new List<StoredFile>();
    }

    class MProfilerUnit
    {
        public MProfilerUnitConnection Connection { get; set; }
        public List<MProfilerIncomingData> Events { get; set; }
    }

    /// <summary>
    /// Everything the server knows. Dates in the seed are offsets from the day (and minute) the
    /// state is built, so the jobs always sit around today.
    /// </summary>
    class State
    {
        public List<Account> Accounts { get; } = new List<Account>();
        public List<JobRecord> Jobs { get; } = new List<JobRecord>();
        public List<DispatchUnit> Units { get; private set; }
        public Dictionary<string, MProfilerUnit> MProfiler { get; } = new Dictionary<string, MProfilerUnit>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Account> Tokens { get; } = new Dictionary<string, Account>();
        int lastId = 1000;

        public int NewId() => ++lastId;

        public static State Load(string path)
        {
            var seed = JObject.Parse(File.ReadAllText(path));
            var state = new State();
            var today = DateTime.Today;
            var now = DateTime.Now;
            DateTime At(JToken t) => today.AddDays((int)t["Day"]).AddHours((int?)t["Hour"] ?? 8);

            foreach (var user in seed["Users"])
            {
                state.Accounts.Add(new Account { User = user.ToObject<User>(), Password = (string)user["Password"], TenantId = (int)user["TenantId"] });
            }

            var vehicles = seed["Vehicles"].ToObject<List<Vehicle>>().ToDictionary(v => v.Id);
            var categories = seed["Categories"].ToObject<List<JobCategory>>().ToDictionary(c => c.Id);
            var addresses = seed["Addresses"].ToObject<List<JobDeliveryAddress>>().ToDictionary(a => a.Id);
            state.Units = seed["DispatchUnits"].ToObject<List<DispatchUnit>>();

            foreach (var seedJob in seed["Jobs"].Concat(WeekJobs(seed["WeekJobs"], today)))
            {
                var job = seedJob.ToObject<Job>();
                var installer = state.Accounts.First(a => a.User.Id == (int)seedJob["Installer"]);
                job.TenantId = installer.TenantId;
                job.DateScheduled = At(seedJob);
                job.DateDue = job.DateScheduled.Value.AddDays(2);
                job.Vehicle = vehicles[(int)seedJob["VehicleId"]];
                job.Category = categories[(int)seedJob["CategoryId"]];
                job.DeliveryAddress = addresses[(int)seedJob["AddressId"]];
                job.JobStatuses = seedJob["History"].Select(h => new JobStatusModel { Status = (JobStatus)(int)h[0], DateCreated = today.AddDays((int)h[1]).AddHours(8) }).ToList();

                var unitNo = (string)seedJob["DispatchedUnitNo"];
                if (unitNo != null)
                {
                    var unit = state.Units.First(u => u.UnitNo == unitNo);
                    job.DispatchedUnit = new Unit { Id = unit.Id, UnitNo = unit.UnitNo, Type = unit.Type, TenantId = unit.TenantId, InstallationPlace = job.InstallationPlace, InstallationSide = job.InstallationSide };
                }

                state.Jobs.Add(new JobRecord { Job = job, InstallerId = installer.User.Id });
            }

            foreach (var file in seed["Attachments"])
            {
                var attachment = file.ToObject<Attachment>();
                attachment.DateCreated = At(file);
                state.Jobs.First(r => r.Job.Id == attachment.JobId).Files.Add(new StoredFile { Attachment = attachment, Bytes = Convert.FromBase64String((string)file["Base64"]) });
            }

            foreach (var unit in seed["MProfiler"])
            {
                var unitId = (string)unit["UnitId"];
                state.MProfiler[unitId] = new MProfilerUnit
                {
                    Connection = new MProfilerUnitConnection { UnitId = unitId, IsOnline = (bool)unit["IsOnline"], ConnectedOn = now.AddMinutes((int)unit["ConnectedMinutes"]), ConnectedStatusUpdatedOn = now.AddMinutes((int)unit["StatusMinutes"]) },
                    Events = unit["EventMinutes"].Select(m => new MProfilerIncomingData { UnitId = unitId, Timestamp = now.AddMinutes((int)m) }).ToList()
                };
            }

            return state;
        }

        /// <summary>
        /// Turns the WeekJobs section into seed jobs: one a step, each list cycled, days running
        /// Monday to Sunday of the week that holds today.
        /// </summary>
        static IEnumerable<JToken> WeekJobs(JToken w, DateTime today)
        {
            var monday = (int)(today.FirstDayOfWeek(DayOfWeek.Monday) - today).TotalDays;
            for (int i = 0; i < (int)w["Count"]; i++)
            {
                var id = (int)w["FirstId"] + i;
                JToken Pick(string list) => w[list][i % w[list].Count()];
                yield return new JObject
                {
                    ["Id"] = id, ["Installer"] = w["Installer"], ["Notes"] = w["Notes"], ["History"] = w["History"],
                    ["JobNo"] = string.Format((string)w["JobNo"], id), ["TrackingNo"] = string.Format((string)w["TrackingNo"], id),
                    ["Status"] = Pick("Statuses"), ["Type"] = Pick("Types"), ["UnitType"] = Pick("UnitTypes"),
                    ["VehicleId"] = Pick("VehicleIds"), ["CategoryId"] = Pick("CategoryIds"), ["AddressId"] = Pick("AddressIds"),
                    ["Day"] = monday + i % 7, ["Hour"] = 8 + i % 10
                };
            }
        }
    }
}
