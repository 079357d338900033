namespace Jalsavo.Sdk.Devices.Id.Business
{
    public struct Coordinate
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
