using System.Windows.Forms;


namespace MaChat
{
	/// <summary>
	/// Defines the delegate for UpdateUI Event
	/// </summary>
	public delegate void UpdateUIEventHandler(object sender, UpdateUIEventArgs e); 
  

	/// <summary>
	/// UI Elements
	/// </summary>
	public enum UpdateUIElement
	{
		/// <summary>
		/// The numbering starts at 1, so a default value of zero matches no element.
		/// </summary>
		Title = 1,
		Address = 2,
		Back = 3,
		Forward = 4
	}
}
