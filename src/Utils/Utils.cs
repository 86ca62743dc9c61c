/*
 * Declares int-backed enums for bracket style, letter case, conversion action, input quality and
 * token kind, plus an interface for types that turn themselves into a JSONObject.
 */
using Quaretix.InShop.Utils.JSON;

namespace Quaretix.InShop.Utils
{
	public enum BracketsType : int
	{
		NoBrackets = 0,
		Parenthesis = 1,
		Brackets = 2,
		Braces = 3,
		Chevrons = 4,
	}

	public enum CharactersCase : int
	{
		/// <summary>
		/// Lowercase, not None, is this enum's zero default.
		/// </summary>
		Lowercase = 0,
		Uppercase = 1,
		None = 2,
	}

	public enum ConversionAction : int
	{
		KeepUnchanged = 0,
		Remove = 1,
		Replace = 2,
	}

	public interface IToJSONConvertible
	{
		JSONObject ToJSON();
	}

	public enum InputQuality : int
	{
		OK = 0,
		SUSPICIOUS = 1,
		REJECT = 2,
	}

	public enum TokenKind : int
	{
		Unknown = 0,
		Word = 1,
		Number = 2,
		QuotedString = 3,
		WhiteSpace = 4,
		Symbol = 5,
		EOL = 6,
		EOF = 7,
	}
}
