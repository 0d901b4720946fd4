using System;

using ChatLibrary;

namespace MaChat
{
	/// <summary>
	/// Defines the delegate for HTMLChange events.
	/// </summary>
	public delegate void HTMLChangeEventHandler(object sender, HTMLChangeEventArgs e); 

	/// <summary>
	/// The HTML that a channel's history gains.
	/// </summary>
	public class HTMLChangeEventArgs : EventArgs
	{
		private Channel m_channel;
		private string m_strHTML;

		public HTMLChangeEventArgs(Channel channel, string strHTML)
		{
			m_channel = channel;
			m_strHTML = strHTML;
		}

		public Channel Channel
		{
			get
			{
				return m_channel;
			}
		}

		public string HTML
		{
			get
			{
				return m_strHTML;
			}
		}
	}
}
