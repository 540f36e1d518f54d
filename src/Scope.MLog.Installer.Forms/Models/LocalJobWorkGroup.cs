/*
 * List of LocalJob entries that also carries a title and a color, both fixed at construction
 * because their setters are private.
 */
using System.Collections.Generic;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore.Entities;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Models
{
    public class LocalJobWorkGroup : List<LocalJob>
    {
        public string Title { get; private set; }
        public Color Color { get; private set; }

        /// <summary>
        /// The base List constructor copies the given jobs into this group.
        /// </summary>
        public LocalJobWorkGroup(string title, Color color, List<LocalJob> jobs) : base(jobs)
        {
            Title = title;
            Color = color;
        }
    }
}
