namespace Quaretix.InShop.BasicInterfaces
{
    /// <summary>
    /// An action its caller can stop: DownloadManager asks it before each item.
    /// </summary>
    public interface IAbortableAction
    {
        bool IsAbortRequested();
    }
}
