using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business
{
    public class AesthetixDeviceScanner : DeviceScanner
    {
        private readonly ILifecycle _lifecycle;
        /// <summary>
        /// Static, so the one-scan rule holds across every scanner instance in the process, not
        /// just this object.
        /// </summary>
        private static bool _isScanning;
        /// <summary>
        /// Static so a later scan, even from another scanner, can report the device from the
        /// previous scan as lost.
        /// </summary>
        private static AvailableDevice _availableDevice;
        private DeviceScanStatus _status;

        #region Public

        public override event EventHandler<AvailableDevice> DeviceFound;
        public override event EventHandler<AvailableDevice> DeviceLost;
        public override event EventHandler<DeviceScanStatus> StatusChanged;
        public override event EventHandler ScanTerminated;

        public AesthetixDeviceScanner(ILifecycle lifecycle)
        {
            _lifecycle = lifecycle;
            // The communications class keeps the lifecycle in a static member, so the last scanner
            // constructed sets it for all.
            AesthetixKernelCommunications.Lifecycle = lifecycle;
        }

        #endregion

        #region Private

        private void UpdateStatus(DeviceScanStatus status)
        {
            _status = status;
            StatusChanged?.Invoke(this, status);
        }

        protected override async Task<bool> StartScanProcess()
        {
            Console.WriteLine("AesthetixDeviceScanner.StartScanProcess");
            // A second start while a scan is active throws instead of starting another kernel
            // process.
            if (_isScanning)
            {
                throw new DeviceScanException(ErrorCodes.E13UnableToStartMultipleKernelScans, $"Multiple instances of Aesthetix Kernel scans are not allowed.");
            }

            // Set before the awaited start so a concurrent call sees it; a failed start returns
            // false and clears it, so a later start is not refused.
            _isScanning = true;
            var started = await StartScanImplementation();
            if (!started)
                _isScanning = false;
            return started;
        }

        protected override async Task<bool> StopScanProcess()
        {
            try
            {
                return await StopScanImplementation();
            }
            catch (Exception exception)
            {
                // Only the original exception is kept as the inner exception; the finally block
                // still clears the flag and raises ScanTerminated.
                throw new DeviceScanException(ErrorCodes.E14ErrorWhileStoppingTheScan, "Unable to stop the device scan properly.", exception);
            }
            finally
            {
                _isScanning = false; // Should always be false after a stop.
                ScanTerminated?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task<bool> StartScanImplementation()
        {
            UpdateStatus(DeviceScanStatus.Initializing);

            try
            {
                // Kills any running instance (only one instance is supported), By default we let the SDK instance start its own process.
                if (AesthetixKernelCommunications.Instance is { KernelClosed: false })
                {
                    // Ends the previous kernel process so the following start-up can launch its
                    // own.
                    AesthetixKernelCommunications.Instance.KernelProcess?.Kill();
                    AesthetixKernelCommunications.Instance.KernelProcess?.Close();
                }

                // Notifies that the device was removed as it is unavailable for the moment
                if (_availableDevice != null)
                {
                    // Raised before start-up so listeners drop the old device while the kernel
                    // restarts.
                    DeviceLost?.Invoke(this, _availableDevice);
                }

                //Kernel start up
                Console.WriteLine("Kernel start-up...");
                // Null service settings pass null directories on to the kernel start-up.
                await AesthetixKernelCommunications.Instance.KernelStartUp(_lifecycle.ServiceSettings?.DataDirectory, _lifecycle.ServiceSettings?.LogDirectory);
                UpdateStatus(DeviceScanStatus.Scanning);

                //Kernel communication start up
                Console.WriteLine("Starting Kernel communication...");
                if (!await AesthetixKernelCommunications.Instance.StartCommunications())
                {
                    Console.WriteLine("Starting Kernel communication failed.");
                    Console.WriteLine(AesthetixKernelCommunications.Instance.KernelMainSocketErrorStatus?.ToString());
                    Console.WriteLine(AesthetixKernelCommunications.Instance.KernelImageSocketErrorStatus?.ToString());

                    return false;
                }

                // Requests full status and software info; the background wait depends on this
                // status to see the hardware as connected.
                AesthetixKernelCommunications.Instance.Send_Data(AesthetixKernelCommunications.COMMAND.SETTINGS_REQUEST, AesthetixKernelCommunications.SUBTYPE.FULL_STATUS, "");
                AesthetixKernelCommunications.Instance.Send_Data(AesthetixKernelCommunications.COMMAND.HARDWARE_REQUEST, AesthetixKernelCommunications.SUBTYPE.PERIOD, System.Text.Encoding.UTF8.GetBytes("software"));

                // We actually don't want to wait for the device to be present here.
                // The device wait runs in the background and reports the device once the hardware is connected.
                AsyncHelper.RunAndForget(WaitForDevice());
                // True means only that communication started; the device is reported later by
                // WaitForDevice, or the scan is stopped.
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Waits up to 5 seconds for the kernel to report that the hardware is connected.
        /// If it is, the device is reported as found; otherwise the scan is stopped.
        /// </summary>
        /// <returns>
        /// A Task representing the result of the asynchronous operation. The task result contains true if the device scan 
        /// discovers a device; otherwise, false.
        /// </returns>
        private async Task<bool> WaitForDevice()
        {
            // Blocks the calling thread, polling for up to 5000 ms; the method has no await before
            // this, so it runs synchronously inside the fire-and-forget call.
            if (SpinWait.SpinUntil(() => AesthetixKernelCommunications.Instance.IsHardwareConnected, 5000))
            {
                _availableDevice = new AvailableDevice()
                {
                    Discovered = DateTime.UtcNow,
                    DeviceClass = ScanFilter.DeviceClass,
                    SerialNumber = AesthetixKernelCommunications.Instance.SerialNumber ?? "AEX8000000",
                };
                DeviceFound?.Invoke(this, _availableDevice);
            }
            else
            {
                // Timing out resets status to Idle, clears the scan flag and raises
                // ScanTerminated, but not DeviceLost.
                await StopScanImplementation();
                ScanTerminated?.Invoke(this, EventArgs.Empty);
                return false;
            }

            return true;
        }

        private Task<bool> StopScanImplementation()
        {
            // State changes.
            UpdateStatus(DeviceScanStatus.Stopping);
            // Stopping and Idle are raised back to back, so listeners always see both transitions
            // in order.
            UpdateStatus(DeviceScanStatus.Idle);

            _isScanning = false;
            return Task.FromResult(true);
        }
        #endregion
    }
}
