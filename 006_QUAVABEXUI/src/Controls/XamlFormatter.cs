using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Liest und schreibt den Inhalt eines FlowDocuments als XAML.
	/// </summary>
	public class XamlFormatter
	{
		public string GetText(FlowDocument document)
		{
			var range = new TextRange(document.ContentStart, document.ContentEnd);
			using (var stream = new MemoryStream())
			{
				range.Save(stream, DataFormats.Xaml);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public void SetText(FlowDocument document, string text)
		{
			var range = new TextRange(document.ContentStart, document.ContentEnd);
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text ?? string.Empty)))
			{
				range.Load(stream, DataFormats.Xaml);
			}
		}
	}
}
