using System.Text;

/// <summary>
/// Run-length code for masks: each run is its length followed by T or F, so
/// {true,true,true,false} is "3T1F". An empty mask gives an empty string.
/// </summary>
public static class RLE
{
	public static string Encode(bool[] data)
	{
		StringBuilder sb = new StringBuilder();
		int i = 0;
		while (i < data.Length)
		{
			int run = 1;
			while (i + run < data.Length && data[i + run] == data[i])
			{
				run++;
			}
			sb.Append(run).Append(data[i] ? 'T' : 'F');
			i += run;
		}
		return sb.ToString();
	}

	public static bool[] DecodeBools(string code)
	{
		System.Collections.Generic.List<bool> data = new System.Collections.Generic.List<bool>();
		int run = 0;
		foreach (char c in code)
		{
			if (char.IsDigit(c))
			{
				run = run * 10 + (c - '0');
			}
			else
			{
				for (int i = 0; i < run; ++i)
				{
					data.Add(c == 'T');
				}
				run = 0;
			}
		}
		return data.ToArray();
	}
}
