namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Platform alert dialog with up to three buttons; taps are reported to the receiver's
    /// OnAlertResponse.
    /// </summary>
    public interface IAlertViewPlatform
    {
        void Initialise(string messageReceiver);
        void Show(string title, string message, string button0, string button1, string button2, bool displayAlways);
        bool IsVisible();
        void Hide();
    }
}
