/*
 * A unit's id paired with a timestamp.
 */
using System;

namespace Scope.MLog.Installer.Core.Models
{
    public class MProfilerIncomingData
    {
        public string UnitId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
