using System;
using System.Drawing;
using System.Windows.Forms;
using MaChat.WebBrowser;

namespace MaChat.Utility
{
    public partial class TextFormatter
    {
        #region Constructors

        /// <summary>
        /// Icons are loaded once, before first use of the type.
        /// </summary>
        static TextFormatter()
        {
            LoadIcons();
        }

        #endregion

        #region Fields

        private static string[,] m_strSmiley;

        #endregion
    }

    public class ImageFormatter
    {
        #region Convert to grayscale

        /// <summary>
        /// Always returns null, whatever image is passed.
        /// </summary>
        public static Image ConvertToGrayScale(Image image)
        {
            return null;
        }

        #endregion
    }
}
