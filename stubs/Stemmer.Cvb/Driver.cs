// Stand-in for the camera SDK "Stemmer.Cvb" (CVB .NET), which is not served: discovery of the one
// simulated camera and its acquisition stream, with only the members the IdInline SDK calls.
using System.Runtime.InteropServices;

namespace Stemmer.Cvb.Driver
{
    public enum DiscoveryProperties
    {
        DeviceVendor,
        DeviceSerialNumber
    }

    /// <summary>
    /// What discovery reports of a camera, and the parameters it is opened with.
    /// </summary>
    public class DiscoveryInformation
    {
        private readonly Dictionary<DiscoveryProperties, string> _properties;

        internal DiscoveryInformation(Dictionary<DiscoveryProperties, string> properties)
        {
            _properties = properties;
        }

        internal Dictionary<string, string> Parameters { get; } = new();

        public string this[DiscoveryProperties property] => _properties[property];

        public void SetParameter(string name, string value)
        {
            Parameters[name] = value;
        }
    }

    /// <summary>
    /// The acquisition stream. With software triggering on, each TriggerSoftware command lets one
    /// frame through; WaitFor then draws it at the current exposure.
    /// </summary>
    public class Stream : IDisposable
    {
        private readonly Device _device;
        private IntPtr _buffer;
        private int _pendingTriggers;
        private bool _running;

        internal Stream(Device device)
        {
            _device = device;
        }

        public void Start()
        {
            _running = true;
        }

        public void Abort()
        {
            _running = false;
        }

        internal void Trigger()
        {
            Interlocked.Increment(ref _pendingTriggers);
        }

        public Image? WaitFor(TimeSpan timeout, out WaitStatus waitStatus)
        {
            var triggered = _device.NodeMaps["Device"].Get<GenApi.EnumerationNode>("TriggerMode").Value != "On"
                            || Interlocked.Decrement(ref _pendingTriggers) >= 0;
            if (!_running || !triggered)
            {
                Interlocked.Exchange(ref _pendingTriggers, 0);
                Thread.Sleep(timeout);
                waitStatus = WaitStatus.Timeout;
                return null;
            }

            var pixels = SimulatedCamera.DrawFrame(_device.Width, _device.Height, _device.NodeMaps["Device"].Get<GenApi.FloatNode>("ExposureTime").Value);
            if (_buffer == IntPtr.Zero)
            {
                _buffer = Marshal.AllocHGlobal(pixels.Length);
            }
            Marshal.Copy(pixels, 0, _buffer, pixels.Length);
            waitStatus = WaitStatus.Ok;
            return new Image(new ImagePlane(new LinearAccessData(_buffer)));
        }

        internal void Resize()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_buffer);
                _buffer = IntPtr.Zero;
            }
        }
    }
}
