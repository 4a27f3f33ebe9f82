using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using AxShockwaveFlashObjects;
using com.valrono.bramero;
using Xunit;

namespace Bramero.Tests
{
    public class ScrollerTests
    {
        // The runner's own command line holds no '|' parts: too few, so the default size stays
        // and no movie is handed to the Flash control.
        [Fact]
        public void TooFewArgumentsOpenAtDefaultSizeAndLoadNothing()
        {
            using (ScrollerForm form = new ScrollerForm(new string[0]))
            {
                form.Show();
                Application.DoEvents();
                AxShockwaveFlash flash = (AxShockwaveFlash)typeof(ScrollerForm)
                    .GetField("axFlashObj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

                Assert.Equal(new Rectangle(0, 0, 1024, 70), form.Bounds);
                Assert.Equal("ScrollerForm", form.Text);
                Assert.Equal(form.Size, flash.Size);
                Assert.Null(flash.Movie);
            }
        }
    }
}
