/*
 * Declares one method that shows a message string as an alert.
 */
namespace ImageCapture.Interfaces
{
   public interface IToast
    {
       void Alert(string message);
    }
}
