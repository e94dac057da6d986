/*
 * Declares a single parameterless logout operation for platforms to implement.
 */
namespace ImageCapture.Interfaces
{
    public interface ILogout
    {
        void logout();
    }
}
