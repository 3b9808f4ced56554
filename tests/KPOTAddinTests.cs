using System.Text.RegularExpressions;
using Xunit;

namespace KP.Tests
{
    public class KPOTAddinTests
    {
        // Uruchamia dodatek w zastępczym gospodarzu Outlook na serwerze X (Xvfb).
        private static string Start(string hostVersion)
        {
            // With -a, xvfb-run picks a free display number, so runs do not clash.
            Processes.Run("xvfb-run", "-a mono OfficeHost.exe " + hostVersion, out string output);
            return output;
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("1", false)]
        public void StartsInOutlook2000WithNoticeUnlessTurnedOff(string wylaczKomunikatOT2K, bool noticeShown)
        {
            using (var key = TestRegistry.Key(@"SOFTWARE\ELDETEC\Kancelaria Prawna\Parametry"))
            {
                // TestRegistry has already pointed MONO_REGISTRY_PATH at the test folder, and the
                // child process inherits it, so the add-in reads this value.
                key.SetValue("WylaczKomunikatOT2K", wylaczKomunikatOT2K);
            }

            string output = Start("9.0");

            // Mono nie aktywuje COM: dodatek zgłasza brak KPCom.dll i zostawia przyciski wyłączone.
            Assert.Contains("Okno MessageBoxForm: Pasek narzędzi Kancelarii Prawnej", output);
            // Six buttons are disabled and four bars are visible under host version 9.0.
            Assert.Equal(6, Regex.Matches(output, "włączony False").Count);
            Assert.Equal(4, Regex.Matches(output, "widoczny True").Count);
            Assert.Equal(noticeShown, output.Contains("Okno FOutlook2000"));
        }

        [Theory]
        [InlineData("14.0", 4)]
        [InlineData("12.0", 1)]
        public void HidesCommandBarsByHostVersion(string hostVersion, int hiddenBars)
        {
            string output = Start(hostVersion);

            // Version 14.0 hides four bars and 12.0 hides one. In both, the inspector bar is
            // hidden and no notice appears.
            Assert.Equal(hiddenBars, Regex.Matches(output, "widoczny False").Count);
            Assert.Contains("(ADXOlInspectorCommandBar): widoczny False", output);
            Assert.DoesNotContain("FOutlook2000", output);
        }
    }
}
