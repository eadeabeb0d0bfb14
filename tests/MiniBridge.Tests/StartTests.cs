/*
 * Checks the app's main menu on the device: its five buttons, the rules dialog, and that the sound
 * and language settings stay when the app is started again on the same data folder.
 */
using System.Linq;
using Android.Host;
using Xunit;

namespace MiniBridge.Tests
{
    [Collection(DeviceCollection.Name)]
    public class StartTests
    {
        [Fact]
        public void MainMenuShowsTheTitleAndFiveButtons()
        {
            AppKit.Start();

            var screen = AppKit.See("Mini Bridge");
            Assert.Contains("[1] Start game", screen);
            Assert.Contains("[2] Play online", screen);
            Assert.Contains("[3] Settings", screen);
            Assert.Contains("[4] Rules", screen);
            Assert.Contains("[5] Language", screen);
        }

        [Fact]
        public void RulesButtonShowsTheRulesTextAndBackClosesIt()
        {
            AppKit.Start();

            Device.Tap("Rules");
            AppKit.See("== dialog: Game rules ==");
            AppKit.See("10 points plus the bid squared");
            Device.Back();
            AppKit.See("== MainActivity ==");
            Assert.DoesNotContain("bid squared", Device.Screen());
        }

        [Fact]
        public void SoundTurnedOffInSettingsStaysOffAfterARestart()
        {
            var data = AppKit.Start();
            Device.Tap("Rules");
            // Device.Printed records the sounds the app plays. With sound on, tapping Rules plays
            // ButtonClick.
            Assert.Contains("sound: ButtonClick", Device.Printed);
            Device.Back();

            Device.Tap("Settings");
            AppKit.See("[x] Button click sound");
            Device.Tap("Button click sound");
            AppKit.See("[ ] Button click sound");
            Device.Back();

            // Starting again with the same data keeps the settings, so the click must now be
            // silent while the dealing sound stays on.
            AppKit.Start(data);
            Device.Tap("Rules");
            AppKit.See("== dialog: Game rules ==");
            Assert.DoesNotContain("sound: ButtonClick", Device.Printed);
            Device.Back();
            Device.Tap("Settings");
            AppKit.See("[ ] Button click sound");
            Assert.Contains("[x] Card dealing sound", Device.Screen());
        }

        [Fact]
        public void HebrewShowsTheMainMenuInHebrewAcrossStartsAndEnglishBringsItBack()
        {
            var data = AppKit.Start();

            Device.Tap("Language");
            AppKit.See("== menu: Language ==");
            Device.Tap("Hebrew");
            AppKit.See("מיני ברידג׳");

            AppKit.Start(data);
            var screen = AppKit.See("מיני ברידג׳");
            Assert.DoesNotContain("Start game", screen);

            // The labels are now in Hebrew, so the test taps by number: 5 is Language in the
            // English menu, and 1 in the language menu brings English back, as the next check
            // shows.
            Device.Tap("5");
            AppKit.See("== menu");
            Device.Tap("1");
            screen = AppKit.See("Mini Bridge");
            Assert.Contains("[1] Start game", screen);
        }
    }
}
