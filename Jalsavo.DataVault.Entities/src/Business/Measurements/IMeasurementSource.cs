namespace Jalsavo.DataVault.Entities.Business.Measurements
{
    /// <summary>
    /// Contract for where a measurement came from. Latitude and longitude are held as text, not as
    /// numbers.
    /// </summary>
    public interface IMeasurementSource
    {
        public string? DeviceIdentifier { get; set; }
        public string? LocationName { get; set; }
        public string? Latitude { get; set; }
        public string? Longitude { get; set; }
    }
}
