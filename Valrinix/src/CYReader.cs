using System;

/// <summary>
/// Reads a definition text one line at a time. A line splits into tokens at spaces, tabs and '|'
/// (so "hostile | any | enemy | player" and "hostile any enemy player" read the same). Lines with
/// no tokens are skipped, and with skipComments so is everything after "//" on a line.
/// </summary>
public class CYReader
{
	private static readonly char[] _Separators = { ' ', '\t', '|' };

	private readonly string[] _lines;
	private readonly bool _skipComments;
	private int _lineIndex = -1;
	private string[] _tokens = new string[0];

	public CYReader(string text, bool skipComments)
	{
		_lines = (text ?? string.Empty).Split('\n');
		_skipComments = skipComments;
	}

	public string[] Tokens { get { return _tokens; } }
	public int NumTokens { get { return _tokens.Length; } }
	public string Token0 { get { return GetToken(0); } }
	public string Token1 { get { return GetToken(1); } }
	public string Token2 { get { return GetToken(2); } }

	/// <summary>
	/// Moves to the next line that has tokens; false at the end of the text.
	/// </summary>
	public bool Next()
	{
		while (++_lineIndex < _lines.Length)
		{
			string line = _lines[_lineIndex];
			int comment = _skipComments ? line.IndexOf("//", StringComparison.Ordinal) : -1;
			if (comment >= 0)
				line = line.Substring(0, comment);
			_tokens = line.Trim().Split(_Separators, StringSplitOptions.RemoveEmptyEntries);
			if (_tokens.Length > 0)
				return true;
		}
		_tokens = new string[0];
		return false;
	}

	private string GetToken(int i)
	{
		return i < _tokens.Length ? _tokens[i] : null;
	}
}
