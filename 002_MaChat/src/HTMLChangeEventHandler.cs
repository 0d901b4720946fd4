using mshtml;

namespace MaChat
{
	/// <summary>
	/// Defines the delegate for HTMLChange events.
	/// </summary>
	public delegate void HTMLChangeEventHandler(object sender, HTMLChangeEventArgs e); 
}
