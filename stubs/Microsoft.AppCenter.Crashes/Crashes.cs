// Stand-in for the Microsoft.AppCenter.Crashes package: a tracked error is written to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var extra = properties == null || properties.Count == 0
                ? ""
                : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
            Console.Error.WriteLine($"[error] {exception?.GetType().FullName}: {exception?.Message}{extra}");
        }
    }
}
