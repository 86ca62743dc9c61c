using System.Threading.Tasks;

namespace Quaretix.InShop.Misc.Utils
{
	/// <remarks>
	/// Nekompletní jen pro účely odeslání onlineStorageProduceru.
	/// </remarks>
	public delegate Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e);

}
