/*
 * Drives the settings dialog as a user would and checks which button writes the speed and
 * wallpaper settings to storage.
 */
using System.Linq;
using System.Windows.Forms;
using DraviLia.Settings;
using Xunit;

public class SettingsTests
{
    //Opens the dialog as /c does, sets its two controls and leaves it with the button named
    static void Edit(int speed, bool wallpaper, string button)
    {
        Settings.ResetData();
        using (SettingsForm frm = new SettingsForm())
        {
            ((Form)frm).Show();
            frm.Controls.OfType<NumericUpDown>().Single().Value = speed;
            frm.Controls.OfType<CheckBox>().Single().Checked = wallpaper;
            frm.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            // Both buttons must leave the dialog hidden.
            Assert.False(frm.Visible);
        }
        Settings.ResetData();
    }

    [Fact]
    public void OkStoresTheSettingsAndCancelLeavesThem()
    {
        Edit(42, true, "OK");
        // The speed is checked in the registry key itself as well as through SettingSpeed.
        Assert.Equal(42, Settings.BaseKey.GetValue("Speed"));
        Assert.Equal(42, Settings.SettingSpeed);
        Assert.True(Settings.SettingWallpaper);

        Edit(7, false, "Cancel");
        // Cancel must leave both values as the earlier OK stored them.
        Assert.Equal(42, Settings.SettingSpeed);
        Assert.True(Settings.SettingWallpaper);

        // Storing false after a stored true shows OK writes the wallpaper flag both ways.
        Edit(100, false, "OK");
        Assert.Equal(100, Settings.SettingSpeed);
        Assert.False(Settings.SettingWallpaper);
    }
}
