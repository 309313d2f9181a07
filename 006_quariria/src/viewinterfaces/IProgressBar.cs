/*
 * Shows a progress message, exposes the last key pressed, and stops.
 */
namespace quariria.viewinterfaces
{
    public interface IProgressBar
    {
        void Show(string message);
        char KeyPressed {get;}
        void Stop();
    }
}
