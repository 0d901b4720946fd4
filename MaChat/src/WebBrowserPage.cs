using System;
using System.Windows.Forms;

using MaChat.WebBrowser;

namespace MaChat
{
	/// <summary>
	/// A UI Page holding a web browser; tells through UpdateUI when its title, address, back or
	/// forward state changes.
	/// </summary>
	public class WebBrowserPage : Panel
	{
		private WebBrowserEx m_browserWeb;

		public event UpdateUIEventHandler UpdateUI;

		public WebBrowserPage()
		{
			m_browserWeb = new WebBrowserEx();
			m_browserWeb.Dock = DockStyle.Fill;
			m_browserWeb.DocumentTitleChanged += delegate { RaiseUpdateUI(UpdateUIElement.Title); };
			m_browserWeb.Navigated += delegate { RaiseUpdateUI(UpdateUIElement.Address); };
			m_browserWeb.CanGoBackChanged += delegate { RaiseUpdateUI(UpdateUIElement.Back); };
			m_browserWeb.CanGoForwardChanged += delegate { RaiseUpdateUI(UpdateUIElement.Forward); };
			Controls.Add(m_browserWeb);
		}

		private void RaiseUpdateUI(UpdateUIElement eElement)
		{
			if (UpdateUI != null)
			{
				UpdateUI(this, new UpdateUIEventArgs(eElement));
			}
		}

		public WebBrowserEx WebBrowser
		{
			get
			{
				return m_browserWeb;
			}
		}

		public string Title
		{
			get
			{
				return m_browserWeb.DocumentTitle;
			}
		}

		/// <summary>
		/// Empty until the first page is shown.
		/// </summary>
		public string Address
		{
			get
			{
				return (m_browserWeb.Url == null) ? "" : m_browserWeb.Url.ToString();
			}
		}

		public bool CanGoBack
		{
			get
			{
				return m_browserWeb.CanGoBack;
			}
		}

		public bool CanGoForward
		{
			get
			{
				return m_browserWeb.CanGoForward;
			}
		}
	}
}
