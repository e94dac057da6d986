/*
 * Declares one method that returns a device identifier as a string.
 */
namespace ImageCapture.Interfaces
{
    public interface IDeviceID
    {
        string getDeviceID();
    }
}
