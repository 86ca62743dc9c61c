using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Quaretix.InShop.Utils.Pdf
{
	/// <remarks>
	/// Nekompletní jen pro účely odeslání onlineStorageProduceru.
	/// </remarks>
	public enum EnumAddTextPosition
	{
		/// <summary>
		/// Nahoře vlevo
		/// </summary>
		[System.ComponentModel.Description("Nahoře vlevo")]
		TOPLEFT,
		/// <summary>
		/// Nahoře uprostřed
		/// </summary>
		[System.ComponentModel.Description("Nahoře uprostřed")]
		TOPMIDDLE,
		/// <summary>
		/// Nahoře vpravo
		/// </summary>
		[System.ComponentModel.Description("Nahoře napravo")]
		TOPRIGHT,
		/// <summary>
		/// Uprostřed
		/// </summary>
		[System.ComponentModel.Description("Uprostřed")]
		CENTER,
		/// <summary>
		/// Dole vlevo
		/// </summary>
		[System.ComponentModel.Description("Dole vlevo")]
		BOTTOMLEFT,
		/// <summary>
		/// Dole uprostřed
		/// </summary>
		[System.ComponentModel.Description("Dole uprostřed")]
		BOTTOMMIDDLE,
		/// <summary>
		/// Dole vpravo
		/// </summary>
		[System.ComponentModel.Description("Dole napravo")]
		BOTTOMRIGHT,
	}

	/// <remarks>
	/// Nekompletní jen pro účely odeslání onlineStorageProduceru.
	/// </remarks>
	public enum EnumAddTextOnPages
	{
		/// <summary>
		/// Pouze první
		/// </summary>
		[System.ComponentModel.Description("Jen na první")]
		FIRST,
		/// <summary>
		/// Pouze poslední
		/// </summary>
		[System.ComponentModel.Description("Jen na poslední")]
		LAST,
		/// <summary>
		/// Na každou
		/// </summary>
		[System.ComponentModel.Description("Na každou")]
		EACH,
		/// <summary>
		/// Každou druhou
		/// </summary>
		[System.ComponentModel.Description("Každou druhou")]
		EACHSECOND,
	}

}
