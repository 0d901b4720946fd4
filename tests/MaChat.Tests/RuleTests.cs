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
                Assert.Equal(app.OnUI(() => app.Users.SmallImageList.Images.Count - 1), app.OnUI(() => app.Users.Items[1].ImageIndex));
                Assert.Equal(app.OnUI(() => app.Users.SmallImageList.Images.Count), app.OnUI(() => app.Users.LargeImageList.Images.Count));

                info.Channel = "room";
                info.Object = peer.Info("channel");
                app.Call("OnChangeUsers", app, new MessageEventArgs(info));
                Assert.Equal(new[] { "me", "renamed" }, app.UserNames());

                app.Call("OnChangeUsers", app, EventArgs.Empty);
                Assert.Equal(new[] { "me" }, app.UserNames());
            }
        }

        [Fact]
        public void FormatTextEncodesTheTextBeforeItPlacesTheSmileys()
        {
            using (new App())
            {
            }
            string strWink = Path.Combine(Path.GetTempPath(), "MaChat", "SmileyWink.png");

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
            for (int i = 0; i < 32; i++)
            {
                overlay.SetPixel(i % 4, i / 4, Color.Blue);
            }

            Bitmap combined = (Bitmap)ImageFormatter.CombineImages(image, overlay, false);
            Assert.Equal(new Size(32, 32), combined.Size);
            Assert.Equal(Color.Blue.ToArgb(), combined.GetPixel(4, 16).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), combined.GetPixel(28, 16).ToArgb());
            Assert.Equal(new Size(16, 16), ImageFormatter.CombineImages(image, overlay, true).Size);
        }
    }
}
