/*
 * A vehicle by number, licence plate and code; Year is null when it is unknown.
 */
namespace Scope.MLog.Installer.Core.Models
{
    public class Vehicle
    {
        public int Id { get; set; }
        public string VehicleNo { get; set; }
        public string LicensePlate { get; set; }
        public string Code { get; set; }
        public int? Year { get; set; }
    }
}
