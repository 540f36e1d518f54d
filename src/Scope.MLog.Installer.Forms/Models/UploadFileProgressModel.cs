using System.ComponentModel;

namespace Scope.MLog.Installer.Forms.Models
{
    /// <summary>
    /// Upload progress of one file as the pending list shows it; PercentComplete runs from 0 to 1.
    /// </summary>
    public class UploadFileProgressModel : INotifyPropertyChanged
    {
        private float percentComplete;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Filename { get; set; }

        public int TotalBytes { get; set; }

        public float PercentComplete
        {
            get => percentComplete;
            set
            {
                percentComplete = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PercentComplete)));
            }
        }
    }
}
