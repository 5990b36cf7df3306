/*
 * Builds a MainWindow without showing it and finds its controls by the names they were given,
 * searching nested controls too. The test checks that, right after construction, Connect is the
 * only one of the four connection buttons that is enabled. It also checks that choosing the second
 * entry in the type box updates the state label.
 */
using System.Windows.Forms;
using LorneNor;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void OffersConnectFirstAndShowsTheChosenInstrumentType()
    {
        using (var window = new MainWindow())
        {
            Assert.True(window.Controls.Find("connect", true)[0].Enabled);
            Assert.False(window.Controls.Find("disconnect", true)[0].Enabled);
            Assert.False(window.Controls.Find("requestData", true)[0].Enabled);
            Assert.False(window.Controls.Find("clearSession", true)[0].Enabled);

            ((ComboBox)window.Controls.Find("instrumentType", true)[0]).SelectedIndex = 1;
            // The label has already changed when this runs: setting the index calls the model on
            // this thread, and before the window has a handle InvokeRequired is false, so
            // ShowModel runs directly.
            Assert.Contains("Instrument type: IAC", window.Controls.Find("state", true)[0].Text);
        }
    }
}
