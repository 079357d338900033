using System;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Business.Entities;
using System.Threading.Tasks;
using Stemmer.Cvb.Driver;

namespace Jalsavo.Sdk.Devices.Id.Business.IdInline
{
    /// <summary>
    /// Implements a <see cref="DeviceScanner"/> for the IdInline (Id) instrument.
    /// </summary>
    public class IdInlineDeviceScanner : DeviceScanner
    {
        /// <summary>
        /// Static, so the field is shared by every scanner instance and holds only the last device
        /// raised.
        /// </summary>
        private static AvailableDevice? _availableDevice;
        /// <summary>
        /// Constructs IdInline device scanner.
        /// </summary>
        /// <param name="lifecycle">The servicing lifecycle of the program context.</param>
        public IdInlineDeviceScanner(ILifecycle lifecycle) : base(lifecycle)
        {
        }

        /// <summary>
        /// Signifies a <see cref="AvailableDevice"/> has been discovered.
        /// </summary>
        public override event EventHandler<AvailableDevice>? DeviceFound;

        /// <summary>
        /// Signifies a <see cref="AvailableDevice"/> has been lost.
        /// </summary>
        public override event EventHandler<AvailableDevice>? DeviceLost;

        /// <summary>
        /// Signifies a <see cref="DeviceScanStatus"/> has changed.
        /// </summary>
        public override event EventHandler<DeviceScanStatus>? StatusChanged;

        /// <summary>
        /// Signifies the <see cref="DeviceScanner"/> has terminated.
        /// </summary>
        public override event EventHandler? ScanTerminated;

        private void UpdateStatus(DeviceScanStatus status)
        {
            // Subscribers run synchronously on the caller's thread before the scan continues.
            StatusChanged?.Invoke(this, status);
        }

        /// <summary>
        /// Attempts to start the device scanning process.
        /// </summary>
        /// <returns>True or False to signify success.</returns>
        protected override async Task<bool> StartScanProcess()
        {
            Console.WriteLine("IdInlineDeviceScanner.StartScanProcess");
            // Scanning runs once per start: cameras are listed a single time and there is no
            // polling for devices that appear or disappear later.
            return await StartScanImplementation();
        }

        /// <summary>
        /// Attempts to stop the device scanning process.
        /// </summary>
        /// <returns>True or False to signify success.</returns>
        protected override Task<bool> StopScanProcess()
        {
            // Stopping only raises the status and termination events; DeviceLost is never raised
            // by this scanner.
            UpdateStatus(DeviceScanStatus.Cancelled);
            ScanTerminated?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        private async Task<bool> StartScanImplementation()
        {
            UpdateStatus(DeviceScanStatus.Starting);

            try
            {
                // Discovery must finish before Running is reported, so subscribers never see
                // Running with a stale DeviceList.
                await IdInlineCommunications.DiscoverCameras();
                UpdateStatus(DeviceScanStatus.Running);

                // DeviceFound is raised once per camera in discovery order, so an empty list still
                // returns true with no devices found.
                foreach (DiscoveryInformation info in IdInlineCommunications.DeviceList)
                {
                    _availableDevice = new AvailableDevice
                    {
                        Discovered = DateTime.UtcNow,
                        DeviceClass = "id-inline",
                        SerialNumber = info[DiscoveryProperties.DeviceSerialNumber]
                    };
                    DeviceFound?.Invoke(this, _availableDevice);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any discovery failure is swallowed and reported only as false, with the status
                // left at Starting.
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
