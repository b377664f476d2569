using System.Reflection;
using System.Windows.Forms;
using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class ListenerScreenTests
    {
        [Fact]
        public void ResponseKeyOfRankedLateralizationGivesItsIndex()
        {
            frmExp exp = Lab.ShowExp(1);
            Assert.True(exp.Visible);
            exp.ShowStimScreen(256, 0);
            exp.EnableResponse(false);
            exp.ResponseKey(Keys.Down);
            exp.ResponseKey(Keys.Right);
            exp.ResponseKey(Keys.A);
            Assert.Equal(1, Lab.Response());
            Assert.Equal(2, Lab.Response());
            Assert.Equal(-1, Lab.Response());
        }

        [Fact]
        public void ReturnStartsOnTheStartScreenAndAnswersAfterIt()
        {
            frmExp exp = Lab.ShowExp(2);
            Assert.True(exp.Mode5TrackBar.Visible);
            Assert.Equal(-300, exp.Mode5TrackBar.Minimum);
            exp.ShowStartScreen();
            exp.EnableResponse(false);
            exp.ResponseKey(Keys.Return);
            Assert.Equal(256, Lab.Response());
            exp.ShowStimScreen(0, 0);
            exp.ResponseKey(Keys.Return);
            exp.ResponseKey(Keys.Space);
            Assert.Equal(1, Lab.Response());
            Assert.Equal(0, Lab.Response());
            exp.ShowNextScreen("next", System.Drawing.Color.Empty);
            exp.ResponseKey(Keys.Return);
            exp.ResponseKey(Keys.Escape);
            Assert.Equal(257, Lab.Response());
            Assert.Equal(258, Lab.Response());
        }

        [Fact]
        public void NothingIsHandedOverWhileResponsesAreDisabled()
        {
            frmExp exp = Lab.ShowExp(4);
            exp.ShowStimScreen(0, 0);
            exp.EnableResponse(false);
            exp.ResponseKey(Keys.NumPad6);
            exp.DisableResponse();
            exp.ResponseKey(Keys.NumPad4);
            exp.ResponseKey(Keys.Escape);
            Assert.Equal(-1, Lab.Response());
            exp.EnableResponse(true);
            Button button = exp.cmdResponse[1];
            Assert.True(button.Visible);
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { System.EventArgs.Empty });
            Assert.Equal(1, Lab.Response());
        }

        [Fact]
        public void WheelMovesTheTrackBarByItsStep()
        {
            frmExp exp = Lab.ShowExp(3);
            exp.Mode5TrackBar.Value = 50;
            exp.Mode5TrackBar_MouseWheel(null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.Equal(51, exp.Mode5TrackBar.Value);
        }
    }
}
