/*
 * Checks that a value written with SetConfig reads back through GetConfig and is saved in the test
 * host's configuration file. Also checks that CheckUpdate raises no StartUpdate for a feed that is
 * not newer, an unreadable path or an empty address.
 */
using System;
using System.IO;
using Xunit;

public class XseecTests
{
    [Fact]
    public void SetConfigThenGetConfigGivesTheNewValueAndSavesIt()
    {
        // A fresh key on each run keeps keys saved by earlier runs from affecting the result.
        string key = "Test" + Guid.NewGuid().ToString("N");

        Xseec.Tools.SetConfig(key, "first");
        Xseec.Tools.SetConfig(key, "second");

        Assert.Equal("second", Xseec.Tools.GetConfig(key));
        string file = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        Assert.Contains("key=\"" + key + "\" value=\"second\"", file);
    }

    [Theory]
    [InlineData("1.2.3.3\nsetup.exe")]
    [InlineData("1.2.3.4\nsetup.exe")]
    [InlineData(null)]
    [InlineData("")]
    public void NoNewerVersionRaisesNothingAndAsksNothing(string feed)
    {
        string update = feed;
        // The path is built under a new random folder that does not exist, so reading it throws
        // and CheckUpdate returns quietly.
        if (feed == null)
            update = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "update.txt");
        else if (feed != "")
        {
            update = Path.GetTempFileName();
            File.WriteAllText(update, feed);
        }
        bool raised = false;
        EventHandler<EventArgs> handler = (s, e) => raised = true;
        Xseec.Tools.StartUpdate += handler;

        Xseec.Tools.CheckUpdate(this, new Version(1, 2, 3, 4), update, "en-US");

        Xseec.Tools.StartUpdate -= handler;
        Assert.False(raised);
    }
}
