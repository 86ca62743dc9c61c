using System.Threading.Tasks;

/// <remarks>
/// Nekompletní jen pro účely odeslání onlineStorageProduceru.
/// </remarks>
public interface IAsyncReleasable
{
	Task ReleaseAsync();
}
