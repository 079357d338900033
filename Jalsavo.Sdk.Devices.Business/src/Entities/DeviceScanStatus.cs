/*
 * The states a device scan reports through a scanner's StatusChanged event.
 */
namespace Jalsavo.Sdk.Devices.Business.Entities;

public enum DeviceScanStatus
{
    Idle,
    Initializing,
    Starting,
    Scanning,
    Running,
    Stopping,
    Cancelled,
    Finished
}
