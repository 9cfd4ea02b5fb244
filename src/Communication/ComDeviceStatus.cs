namespace Calderix.Communication
{
    /// <summary>
    /// Communication state of a device, held by speaker tiles for the program that drives them.
    /// </summary>
    public class ComDeviceStatus
    {
    }
}
