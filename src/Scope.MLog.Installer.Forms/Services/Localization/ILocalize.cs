namespace Scope.MLog.Installer.Forms.Services.Localization
{
    /// <summary>
    /// Puts the application in the selected language
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Sets the app to the given language
        /// </summary>
        /// <param name="languageCode">iso language code as string</param>
        void SetLocale(string languageCode);
    }
}
