/*
 * Tests app rules that need no network. OnChangeUsers is driven through App.Call, and the list is
 * read back through OnUI. TextFormatter output is checked character for character, and
 * ImageFormatter results are checked pixel by pixel.
 */
using System;
using System.Drawing;
using System.IO;
using ChatLibrary;
using MaChat.Utility;
using Xunit;

namespace MaChat.Tests
{
    public class RuleTests
    {
        [Fact]
        public void OnChangeUsersIgnoresChannelMessagesAndUpdatesAUserInPlace()
        {
            using (var peer = new Peer())
            using (var app = new App())
            {
                var info = new MessageHeader(MessageType.UserInfo) { Object = peer.Info("peer"), Sender = peer.EndPoint };
                app.Call("OnChangeUsers", app, new MessageEventArgs(info));
                info.Object = peer.Info("renamed");
                app.Call("OnChangeUsers", app, new MessageEventArgs(info));
                Assert.Equal(new[] { "me", "renamed" }, app.UserNames());
                // The renamed user keeps row 1 and shows the last icon added to the small image
                // list.
                Assert.Equal(app.OnUI(() => app.Users.SmallImageList.Images.Count - 1), app.OnUI(() => app.Users.Items[1].ImageIndex));
                // The small and large image lists must stay the same length, so icons are added to
                // both.
                Assert.Equal(app.OnUI(() => app.Users.SmallImageList.Images.Count), app.OnUI(() => app.Users.LargeImageList.Images.Count));

                // A message carrying a channel must leave the user list unchanged.
                info.Channel = "room";
                info.Object = peer.Info("channel");
                app.Call("OnChangeUsers", app, new MessageEventArgs(info));
                Assert.Equal(new[] { "me", "renamed" }, app.UserNames());

                // Arguments that are not MessageEventArgs reset the list to the local user alone.
                app.Call("OnChangeUsers", app, EventArgs.Empty);
                Assert.Equal(new[] { "me" }, app.UserNames());
            }
        }

        [Fact]
        public void FormatTextEncodesTheTextBeforeItPlacesTheSmileys()
        {
            // An App is created and disposed first, and the test then expects SmileyWink.png under
            // the temp MaChat folder.
            using (new App())
            {
            }
            string strWink = Path.Combine(Path.GetTempPath(), "MaChat", "SmileyWink.png");

            // The newline becomes <br> and only the final ;) becomes an image with a file URI. The
            // ;) that ends the encoded &quot; stays text.
            Assert.Equal("&lt;b&gt;&quot;x&quot;)<br><img src=\"" + new Uri(strWink).AbsoluteUri + "\">", TextFormatter.FormatText("<b>\"x\")\n;)"));
            Assert.True(File.Exists(strWink));
        }

        [Fact]
        public void CombineImagesDrawsTheOverlayOverTheImageAtTheAskedSize()
        {
            Bitmap image = new Bitmap(16, 16);
            Bitmap overlay = new Bitmap(8, 8);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.Red);
            }
            // Paints columns 0–3 of the 8x8 overlay blue and leaves columns 4–7 transparent.
            for (int i = 0; i < 32; i++)
            {
                overlay.SetPixel(i % 4, i / 4, Color.Blue);
            }

            Bitmap combined = (Bitmap)ImageFormatter.CombineImages(image, overlay, false);
            Assert.Equal(new Size(32, 32), combined.Size);
            // At 32x32 the overlay is stretched four times, so columns 0–15 are blue and red shows
            // through the rest.
            Assert.Equal(Color.Blue.ToArgb(), combined.GetPixel(4, 16).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), combined.GetPixel(28, 16).ToArgb());
            Assert.Equal(new Size(16, 16), ImageFormatter.CombineImages(image, overlay, true).Size);
        }

        [Fact]
        public void ConvertToGrayScaleGivesEachPixelItsLuminance()
        {
            Bitmap image = new Bitmap(4, 2);
            for (int i = 0; i < 8; i++)
            {
                image.SetPixel(i % 4, i / 4, i < 4 ? Color.FromArgb(200, 40, 10) : Color.FromArgb(10, 180, 250));
            }

            Bitmap gray = (Bitmap)ImageFormatter.ConvertToGrayScale(image);
            Assert.Equal(image.Size, gray.Size);
            // 0.299·200 + 0.587·40 + 0.114·10 = 84.42, giving 84. For the second colour, 10, 180,
            // 250 gives 137.15, so 137.
            Assert.Equal(Color.FromArgb(84, 84, 84).ToArgb(), gray.GetPixel(1, 0).ToArgb());
            Assert.Equal(Color.FromArgb(137, 137, 137).ToArgb(), gray.GetPixel(2, 1).ToArgb());
            // The source bitmap keeps its colour; the gray image is a separate bitmap.
            Assert.Equal(Color.FromArgb(200, 40, 10).ToArgb(), image.GetPixel(1, 0).ToArgb());
        }
    }
}
