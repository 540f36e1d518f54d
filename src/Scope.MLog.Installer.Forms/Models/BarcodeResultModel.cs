/*
 * Holds one optional text value, which stays null until it is assigned.
 */
namespace Scope.MLog.Installer.Forms.Models
{
    public class BarcodeResultModel
    {
        public string? ResultText { get; set; }
    }
}
