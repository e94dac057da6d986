/*
 * Declares reading the app's version string and its build number.
 */
namespace ImageCapture.Interfaces
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }

}
