namespace Scope.MLog.Installer.Core.Models
{
    public class JobDeliveryAddress
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string MobileNo { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

        /// <summary>
        /// The coordinates as text, or null when the address has none.
        /// </summary>
        public string Position => Latitude.HasValue && Longitude.HasValue ? $"{Latitude}, {Longitude}" : null;
    }
}
