namespace Jalsavo.Sdk.Devices.Id.Business
{
    public class Constants
    {
        public const string IdInlineDeviceClass = "id-inline";

        public const int Timeout = 5000;
    }
}
