using System;

namespace MaChat
{
	/// <summary>
	/// The options that MainForm loads from and saves to the registry.
	/// </summary>
	public class Options
	{
		private string m_strNickName;
		private string m_strGroup;
		private int m_nPort;
		private int m_nColors;

		public string NickName
		{
			get
			{
				return m_strNickName;
			}
			set
			{
				m_strNickName = value;
			}
		}

		/// <summary>
		/// The multicast group's address.
		/// </summary>
		public string Group
		{
			get
			{
				return m_strGroup;
			}
			set
			{
				m_strGroup = value;
			}
		}

		public int Port
		{
			get
			{
				return m_nPort;
			}
			set
			{
				m_nPort = value;
			}
		}

		/// <summary>
		/// The index of the colour theme in the Colors menu.
		/// </summary>
		public int Colors
		{
			get
			{
				return m_nColors;
			}
			set
			{
				m_nColors = value;
			}
		}
	}
}
