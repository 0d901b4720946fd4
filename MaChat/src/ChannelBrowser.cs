using System;

using ChatLibrary;

namespace MaChat
{
	/// <summary>
	/// Shows the history of a chat Channel as one HTML page.
	/// </summary>
	public class ChannelBrowser : WebBrowser.WebBrowserEx
	{
		private Channel m_channel;
		private string m_strHTML = "";

		public ChannelBrowser(Channel channel)
		{
			m_channel = channel;
		}

		/// <summary>
		/// Appends to the history (bAppend true) or replaces it, then shows the whole page.
		/// </summary>
		public void UpdateHTML(string strHTML, bool bAppend)
		{
			m_strHTML = bAppend ? m_strHTML + strHTML : strHTML;
			DocumentText = "<html><body>" + m_strHTML + "</body></html>";
		}

		public Channel Channel
		{
			get
			{
				return m_channel;
			}
		}
	}
}
