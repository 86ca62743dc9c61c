namespace Quaretix.InShop.BasicInterfaces
{
    /// <summary>
    /// A request to stop, handed in by the caller: FileDownloader asks it while it waits.
    /// </summary>
    public interface IAbortRequest
    {
        bool IsAbortRequested();
    }
}
