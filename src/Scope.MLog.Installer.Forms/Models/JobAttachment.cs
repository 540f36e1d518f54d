/*
 * Wraps an Attachment for the lists and the gallery. The constructor copies the attachment's
 * fields, and the class adds a local file path, a sync-failure flag and a rotation, raising
 * PropertyChanged when Description or Rotation is set. The file's kind comes from its file name's
 * extension and picks the icon glyph. An image is loaded from the local file when there is one,
 * and otherwise from the current environment's API address with the access token.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Models
{
    /// <summary>
    /// An attachment as the attachment lists and the gallery show it.
    /// </summary>
    public class JobAttachment : Attachment, INotifyPropertyChanged
    {
        private int rotation;

        public event PropertyChangedEventHandler PropertyChanged;

        public JobAttachment(Attachment attachment)
        {
            Id = attachment.Id;
            JobId = attachment.JobId;
            FileId = attachment.FileId;
            FileName = attachment.FileName;
            MediaType = attachment.MediaType;
            // Writes the base property directly, so construction raises no change event.
            base.Description = attachment.Description;
            Key = attachment.Key;
            DateCreated = attachment.DateCreated;
            AccessToken = attachment.AccessToken;
        }

        /// <summary>
        /// The file on the device, for attachments stored locally.
        /// </summary>
        public string LocalPath { get; set; }

        public bool FailedSync { get; set; }

        /// <summary>
        /// new hides Attachment.Description, so code holding the object as an Attachment bypasses
        /// the event.
        /// </summary>
        public new string Description
        {
            get => base.Description;
            set
            {
                base.Description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept only here; it is not copied from the wrapped Attachment.
        /// </summary>
        public int Rotation
        {
            get => rotation;
            set
            {
                rotation = value;
                OnPropertyChanged();
            }
        }

        private FileType Kind
        {
            get
            {
                // The extension is lower-cased, so "scan.PDF" counts as a pdf; a null FileName
                // gives an empty extension and falls to generic.
                switch (Path.GetExtension(FileName ?? string.Empty).ToLowerInvariant())
                {
                    case ".jpg": case ".jpeg": case ".png": return FileType.image;
                    case ".pdf": return FileType.pdf;
                    case ".xls": case ".xlsx": return FileType.excel;
                    case ".txt": return FileType.txt;
                    case ".doc": case ".docx": return FileType.word;
                    default: return FileType.generic;
                }
            }
        }

        /// <summary>
        /// Also true for a MediaType such as image/gif, even when the extension is not known.
        /// </summary>
        public bool IsImage => Kind == FileType.image || (MediaType?.StartsWith("image/") ?? false);

        /// <summary>
        /// The local file when there is one, else the server's download address with the token.
        /// </summary>
        public ImageSource FileUri => !string.IsNullOrEmpty(LocalPath)
            ? ImageSource.FromFile(LocalPath)
            : ImageSource.FromUri(new Uri($"{Enviroment.API}/installer/jobs/{JobId}/attachments/{Id}?access_token={AccessToken}"));

        /// <summary>
        /// Null for files that are not images.
        /// </summary>
        public ImageSource Thumbnail => IsImage ? FileUri : null;

        /// <summary>
        /// The icon font glyph of the file's kind.
        /// </summary>
        public string Icon
        {
            get
            {
                switch (Kind)
                {
                    case FileType.image: return "\uF1C5";
                    case FileType.pdf: return "\uF1C1";
                    case FileType.excel: return "\uF1C3";
                    case FileType.txt: return "\uF15C";
                    case FileType.word: return "\uF1C2";
                    default: return "\uF15B";
                }
            }
        }

        /// <summary>
        /// Evaluated on each read; the cast throws if the colour key is missing.
        /// </summary>
        public Color IconColor => FailedSync ? (Color)App.Resource("ErrorColor") : (Color)App.Resource("TitleColor");

        public bool DeleteAvailable => true;

        public bool RetryAvailable => FailedSync;

        /// <summary>
        /// Read from Connectivity on each access rather than stored.
        /// </summary>
        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
