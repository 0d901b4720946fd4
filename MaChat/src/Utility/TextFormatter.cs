using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MaChat.WebBrowser;

namespace MaChat.Utility
{
    public class TextFormatter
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

        #region Smileys

        /// <summary>
        /// Writes each smiley's picture from the image resources to the pictures' folder, and
        /// keeps the smiley's text with the picture's file.
        /// </summary>
        private static void LoadIcons()
        {
            string[] arTexts = { ":)", ":(", ";)", ":D", ":P" };
            string[] arNames = { "SmileyHappy", "SmileySad", "SmileyWink", "SmileyGrin", "SmileyTongue" };

            m_strSmiley = new string[arTexts.Length, 2];
            for (int i = 0; i < arTexts.Length; i++)
            {
                m_strSmiley[i, 0] = arTexts[i];
                m_strSmiley[i, 1] = ImageFormatter.SaveImage(MainForm.GetImage(arNames[i]), arNames[i]);
                arTexts[i] = Regex.Escape(arTexts[i]);
            }
            m_strSmileyPattern = "(" + String.Join("|", arTexts) + ")";
        }

        /// <summary>
        /// Turns chat text into HTML: the text encoded, each smiley as its picture and each line
        /// break as a break.
        /// </summary>
        public static string FormatText(string strText)
        {
            StringBuilder sbHTML = new StringBuilder();
            string[] arParts = Regex.Split(strText, m_strSmileyPattern);

            // The pattern captures the smileys, so the parts alternate: text, smiley, text...
            for (int nPart = 0; nPart < arParts.Length; nPart++)
            {
                if (nPart % 2 == 0)
                {
                    sbHTML.Append(WebUtility.HtmlEncode(arParts[nPart]).Replace("\r\n", "<br>").Replace("\n", "<br>"));
                    continue;
                }
                for (int i = 0; i < m_strSmiley.GetLength(0); i++)
                {
                    if (m_strSmiley[i, 0] == arParts[nPart])
                    {
                        sbHTML.Append("<img src=\"" + new Uri(m_strSmiley[i, 1]).AbsoluteUri + "\">");
                    }
                }
            }

            return sbHTML.ToString();
        }

        #endregion

        #region Fields

        private static string[,] m_strSmiley;
        private static string m_strSmileyPattern;

        #endregion
    }

    public class ImageFormatter
    {
        #region Convert to grayscale

        /// <summary>
        /// Returns a grey copy of the image: each pixel gets the luminance of the original
        /// (0.299 R + 0.587 G + 0.114 B), alpha is kept and the image passed stays unchanged.
        /// </summary>
        public static Image ConvertToGrayScale(Image image)
        {
            Bitmap bitmapGray = new Bitmap(image.Width, image.Height);
            ColorMatrix colorMatrix = new ColorMatrix(new float[][]
            {
                new float[] { 0.299f, 0.299f, 0.299f, 0, 0 },
                new float[] { 0.587f, 0.587f, 0.587f, 0, 0 },
                new float[] { 0.114f, 0.114f, 0.114f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 0, 0, 0, 0, 1 }
            });

            using (ImageAttributes attributes = new ImageAttributes())
            using (Graphics graphics = Graphics.FromImage(bitmapGray))
            {
                attributes.SetColorMatrix(colorMatrix);
                graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
                    0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }

            return bitmapGray;
        }

        #endregion

        #region Save images

        /// <summary>
        /// Saves the picture as strName.png in a folder under the temp path, which the histories
        /// show pictures from, and returns the file's path.
        /// </summary>
        public static string SaveImage(Image image, string strName)
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "MaChat");
            string strFile = Path.Combine(strFolder, strName + ".png");

            Directory.CreateDirectory(strFolder);
            image.Save(strFile, ImageFormat.Png);

            return strFile;
        }

        #endregion

        #region Combine images

        /// <summary>
        /// Draws the overlay over the image on a new picture of 16 (bSmall) or 32 pixels.
        /// </summary>
        public static Image CombineImages(Image image, Image overlay, bool bSmall)
        {
            int nSize = bSmall ? 16 : 32;
            Bitmap bitmapCombined = new Bitmap(nSize, nSize);

            using (Graphics graphics = Graphics.FromImage(bitmapCombined))
            {
                graphics.DrawImage(image, 0, 0, nSize, nSize);
                graphics.DrawImage(overlay, 0, 0, nSize, nSize);
            }

            return bitmapCombined;
        }

        #endregion
    }
}
