/*
 * Tests the trial and registration paths, which keep their state as values under the current
 * user's Resources.regkey registry key. Each test starts with the key deleted and then calls
 * Utils.IsStreamOkay(null). The asserts show that it returns the days since the FU value, or -1
 * when FU lies in the future or cannot be parsed, and that it writes the days left into TL. The
 * About tab of FOptions and the FAuth registration dialog are then checked against that state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SyvoRix.VELSAZA.CodeMap;
using SyvoRix.VELSAZA.CodeMap.Properties;
using SyvoRix.VELSAZA.Common;
using Xunit;

namespace CodeMap.Tests
{
    /// <summary>The trial counter, the About tab's licence line and the registration dialog share the options registry key.</summary>
    [Collection("Registry")]
    public class LicenceTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this clears the key before every test;
        /// false keeps the call from throwing when the key is absent.
        /// </summary>
        public LicenceTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Resources.regkey, false);
        }

        private static void SetFirstUse(DateTime date)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.regkey))
            {
                // Stored as invariant yyyy-MM-dd text; the last refusal test replaces it with a
                // string that cannot be parsed.
                key.SetValue("FU", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }

        private static object ReadValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Resources.regkey))
            {
                // Null when the key or the value is missing.
                return key == null ? null : key.GetValue(name);
            }
        }

        [Fact]
        public void FirstUseIsRecordedAndCountsFromZero()
        {
            // With no FU value, today is recorded as first use, so zero days have passed and TL
            // holds the full 35.
            Assert.Equal(0, Utils.IsStreamOkay(null));
            Assert.Equal(35, Convert.ToInt32(ReadValue("TL")));
            Assert.NotNull(ReadValue("FU"));
        }

        [Fact]
        public void TrialIsOverAfterThirtyFiveDays()
        {
            // Forty days back: IsStreamOkay returns 40, and TL is 0, not 35 - 40 = -5.
            SetFirstUse(DateTime.Today.AddDays(-40));

            int used = Utils.IsStreamOkay(null);

            Assert.Equal(40, used);
            Assert.Equal(0, Convert.ToInt32(ReadValue("TL")));
        }

        [Fact]
        public void FirstUseInTheFutureOrUnreadableIsRefused()
        {
            // A first use three days ahead is refused with -1.
            SetFirstUse(DateTime.Today.AddDays(3));
            Assert.Equal(-1, Utils.IsStreamOkay(null));

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.regkey))
            {
                key.SetValue("FU", "garbage");
            }
            Assert.Equal(-1, Utils.IsStreamOkay(null));
        }

        [Fact]
        public void AboutTabShowsTrialDaysLeft()
        {
            SetFirstUse(DateTime.Today.AddDays(-30));
            // Writes TL for 30 days used, 35 - 30 = 5, which the About tab's licence line then
            // shows.
            Utils.IsStreamOkay(null);

            using (FOptions options = new FOptions(null))
            {
                Label line = (Label)options.Controls.Find("lblLicensedTo2", true).Single();
                Assert.Equal("NOT REGISTERED (Trial Days Left: 5)", line.Text);
            }
        }

        [Fact]
        public void RegistrationRefusesAKeyItCannotVerifyAndSavesNothing()
        {
            // Shown so the Register button is visible, since PerformClick only raises Click on a
            // control that can be selected.
            using (FAuth auth = new FAuth(null, true))
            {
                auth.Show();
                auth.Controls.Find("txtKey", true).Single().Text = "ABCD-1234-EFGH-5678";
                ((Button)auth.Controls.Find("btnRegister", true).Single()).PerformClick();

                Assert.Contains("could not be verified", auth.Controls.Find("lblMessage", true).Single().Text);
                // A refused key leaves no AK value.
                Assert.Null(ReadValue("AK"));
            }
        }
    }
}
