// Stand-in for the camera SDK "Stemmer.Cvb" (CVB .NET), which is not served: the simulated camera
// device, its frames and the factory that finds and opens it.
using Stemmer.Cvb.Driver;
using Stemmer.Cvb.GenApi;

namespace Stemmer.Cvb
{
    public enum AcquisitionStack
    {
        PreferVin
    }

    public enum DeviceUpdateMode
    {
        UpdateDeviceImage
    }

    public enum WaitStatus
    {
        Ok,
        Timeout
    }

    public static class DeviceFactory
    {
        /// <summary>
        /// Reports the one simulated camera.
        /// </summary>
        public static IEnumerable<DiscoveryInformation> Discover()
        {
            // Always reports the one simulated camera, with a fixed vendor and serial number,
            // where CVB enumerates the cameras that are actually reachable.
            return
            [
                new DiscoveryInformation(new Dictionary<DiscoveryProperties, string>
                {
                    [DiscoveryProperties.DeviceVendor] = SimulatedCamera.Vendor,
                    [DiscoveryProperties.DeviceSerialNumber] = SimulatedCamera.SerialNumber
                })
            ];
        }

        public static Device Open(DiscoveryInformation information, AcquisitionStack acquisitionStack)
        {
            // Both arguments are ignored and every call builds a new simulated device, whereas CVB
            // opens the camera that the discovery information describes.
            return new Device();
        }
    }

    /// <summary>
    /// An opened camera: its feature node maps, its image size and its stream.
    /// </summary>
    public class Device : IDisposable
    {
        internal Device()
        {
            // The node maps hold a fixed set of features with preset values, kept in memory rather
            // than read from or written to camera hardware.
            NodeMaps = new Dictionary<string, NodeMap>
            {
                ["Device"] = new(
                    new EnumerationNode("PixelFormat", "Mono8"),
                    new BooleanNode("ReverseX"),
                    new BooleanNode("ReverseY"),
                    new IntegerNode("WidthMax", SimulatedCamera.Width),
                    new IntegerNode("HeightMax", SimulatedCamera.Height),
                    new EnumerationNode("AcquisitionMode", "Continuous"),
                    new EnumerationNode("TriggerMode", "Off"),
                    new EnumerationNode("TriggerSource", "Software"),
                    new EnumerationNode("ExposureAuto", "Off"),
                    new IntegerNode("AutoExposureTimeLowerLimit", 15),
                    new IntegerNode("AutoExposureTimeUpperLimit", 9999500),
                    new CommandNode("TriggerSoftware", () => Stream.Trigger()),
                    new FloatNode("Cust::ResultingFrameRate", SimulatedCamera.FrameRate),
                    new FloatNode("ExposureTime", 1000)),
                ["TLDatastream"] = new(
                    new BooleanNode("EnablePacketResend"),
                    new BooleanNode("PassCorruptFrames"))
            };
            ImageRect = new ImageRect(this);
            Stream = new Driver.Stream(this);
            Width = SimulatedCamera.Width;
            Height = SimulatedCamera.Height;
        }

        public IReadOnlyDictionary<string, NodeMap> NodeMaps { get; }

        public ImageRect ImageRect { get; }

        public Driver.Stream Stream { get; }

        internal int Width { get; set; }

        internal int Height { get; set; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    /// <summary>
    /// The size of the device image, taken over from the node map on update.
    /// </summary>
    public class ImageRect
    {
        private readonly Device _device;

        internal ImageRect(Device device)
        {
            _device = device;
        }

        public void Update(DeviceUpdateMode mode)
        {
            var nodes = _device.NodeMaps["Device"];
            _device.Width = (int)nodes.Get<IntegerNode>("WidthMax").Value;
            _device.Height = (int)nodes.Get<IntegerNode>("HeightMax").Value;
            _device.Stream.Resize();
        }
    }

    public class Image
    {
        internal Image(ImagePlane plane)
        {
            Planes = [plane];
        }

        public IReadOnlyList<ImagePlane> Planes { get; }
    }

    public class ImagePlane
    {
        private readonly LinearAccessData _access;

        internal ImagePlane(LinearAccessData access)
        {
            _access = access;
        }

        public LinearAccessData GetLinearAccess() => _access;
    }

    public class LinearAccessData
    {
        internal LinearAccessData(IntPtr basePtr)
        {
            BasePtr = basePtr;
        }

        public IntPtr BasePtr { get; }
    }

    /// <summary>
    /// The simulated camera and its scene: a 3 x 2 checkerboard of bright and dark cells on a
    /// mid-grey background, lit in proportion to the exposure time.
    /// </summary>
    internal static class SimulatedCamera
    {
        public const string Vendor = "FILTER";
        public const string SerialNumber = "SIM00001";
        public const int Width = 2048;
        public const int Height = 1536;
        public const double FrameRate = 25;

        private const int CellSize = 400;
        private const int Columns = 3;
        private const int Rows = 2;
        private const double GreyLevelsPerMicrosecond = 2.0;
        private const int MaxLevel = 4095;

        /// <summary>
        /// Mono12 pixels, two bytes each in little-endian order, rows without padding.
        /// </summary>
        public static byte[] DrawFrame(int width, int height, double exposureMicroseconds)
        {
            var left = (width - Columns * CellSize) / 2;
            var top = (height - Rows * CellSize) / 2;
            var frame = new byte[width * height * 2];

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var column = x - left;
                    var row = y - top;
                    var inBoard = column >= 0 && column < Columns * CellSize && row >= 0 && row < Rows * CellSize;
                    var reflectance = !inBoard ? 0.5 : (column / CellSize + row / CellSize) % 2 == 0 ? 1.0 : 0.2;
                    var level = (ushort)Math.Min(MaxLevel, reflectance * exposureMicroseconds * GreyLevelsPerMicrosecond);
                    var index = (y * width + x) * 2;
                    frame[index] = (byte)level;
                    frame[index + 1] = (byte)(level >> 8);
                }
            }

            return frame;
        }
    }
}
