using System;
using System.Windows.Forms;


namespace MaChat
{
	/// <summary>
	/// Defines the delegate for UpdateUI Event
	/// </summary>
	public delegate void UpdateUIEventHandler(object sender, UpdateUIEventArgs e); 

	/// <summary>
	/// Tells which UI element of a page changed.
	/// </summary>
	public class UpdateUIEventArgs : EventArgs
	{
		private UpdateUIElement m_eElement;

		public UpdateUIEventArgs(UpdateUIElement eElement)
		{
			m_eElement = eElement;
		}

		public UpdateUIElement Element
		{
			get
			{
				return m_eElement;
			}
		}
	}
  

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
