namespace Ralvitra.Services.Model
{
    public class GeoCoordinate
    {
        /// <summary>
        /// Latitude. Unit: degree
        /// </summary>
        public decimal Latitude { get; set; }

        /// <summary>
        /// Longitude. Unit: degree
        /// </summary>
        public decimal Longitude { get; set; }

        /// <summary>
        /// Altitude. Unit: meter
        /// </summary>
        public decimal Altitude { get; set; }
    }

    /// <summary>
    /// A geographic point with city and country details; Order is optional.
    /// </summary>
    public class CityLocation : GeoCoordinate
    {
        public int Id { get; set; }

        public string CityName { get; set; }
        
        public string CountryName { get; set; }

        public string CountryCode { get; set; }
        
        public int? Order { get; set; }
    }
}
