namespace VD.Core.Broadcasts
{
    /// <summary>
    /// The part of the app that puts a broadcast on screen and takes it away.
    /// </summary>
    public interface IBackMessageBrowser
    {
        void Show(Broadcast message);

        void Hide(Broadcast message);
    }
}
