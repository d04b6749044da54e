// Stands in for TextMesh Pro's text components. Draws nothing; holds the text and values set.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
	}

	public class TextMeshProUGUI : TMP_Text { }
}
