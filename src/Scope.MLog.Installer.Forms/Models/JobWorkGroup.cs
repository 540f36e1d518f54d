using Scope.MLog.Installer.Core.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Models
{
    /// <summary>
    /// Represents a group of jobs of the same type
    /// </summary>
    public class JobWorkGroup : List<Job>
    {
        /// <summary>
        /// Title of the job group, will be used as group header
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Color of the job group, Icons on the Job Detail Page will have this color
        /// </summary>
        public Color Color { get; private set; }

        /// <summary>
        /// Creates a new <see cref="JobWorkGroup"/> with the specified title and color
        /// </summary>
        /// <param name="title"><see cref="Title"/> of the group</param>
        /// <param name="color"><see cref="Color"/> of the group and its icons</param>
        public JobWorkGroup(string title, Color color, List<Job> jobs) : base(jobs)
        {
            // The base constructor copies the items of jobs, so later changes to that list do not
            // affect the group. A null list throws.
            Title = title;
            Color = color;
        }
    }
}
