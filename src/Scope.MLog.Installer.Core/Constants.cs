namespace Scope.MLog.Installer.Core
{
    public static class Constants
    {
        /// <summary>
        /// File extensions that may be uploaded: images, pdf, excel, text and word files.
        /// </summary>
        public static readonly string[] ALLOWED_UPLOAD_EXTENSIONS =
        {
            ".jpg", ".jpeg", ".png", ".pdf", ".xls", ".xlsx", ".txt", ".doc", ".docx"
        };
    }
}
