/*
 * Builds the whole program in this process with TestMachine.Compose and drives the shell and the
 * smaller view models the way a view would, through their commands and properties. Output from
 * ViewModelTests captures the console, so opened pages, documents and licence-server progress are
 * checked as printed lines. Licence requests run on the program's task loop through Cli.RunTask,
 * and each request's progress is read by reflection. Each test calls Compose first, which clears
 * the driver's registry key, state folder and image file before it builds a new Cli.
 */
using System;
using System.Linq;
using System.Reflection;
using Renrimex.RAMDisk.App;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;
using Xunit;
using static Renrimex.RAMDisk.Tests.ViewModelTests;

namespace Renrimex.RAMDisk.Tests
{
    /// <summary>
    /// The shell's jobs and the licence, promotion, advertisement, About and hardware view models, through the composed program:
    /// unlicensed, with no view, and with servers that never answer.
    /// </summary>
    public class ShellViewModelTests
    {
        /// <summary>
        /// Unlike the helper in ViewModelTests, this does not call OnStartup, so each test decides
        /// whether and when start-up happens.
        /// </summary>
        private static ShellViewModel Compose(out Cli cli)
        {
            cli = TestMachine.Compose();
            return (ShellViewModel)cli.ShellViewModel;
        }

        /// <summary>The licence server's request in progress, which the licence view models keep to themselves.</summary>
        private static IProgress Request(object viewModel) =>
            (IProgress)viewModel.GetType().BaseType.GetProperty("BackgroundTaskProgress", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);

        /// <summary>
        /// Start-up runs twice on the same settings, so the second run sees what the first one
        /// recorded in PromotionsOffered.
        /// </summary>
        [Fact]
        public void OnStartupRecordsTheTestPromotionsAndOffersThemAgainAtTheNextStart()
        {
            Cli cli;
            var shell = Compose(out cli);
            var offered = cli.ApplicationServices.ApplicationSettings.PromotionsOffered;

            // The first start-up prints nothing and shows nothing, but it records three promotions
            // for later.
            Assert.Equal("", Output(() => shell.OnStartup(true)));
            Assert.Equal(3, offered.Count);
            Assert.Empty(shell.Promotions);
            // Each record is four lines joined by newlines: the type name, the title, the URL and
            // the text.
            Assert.Contains("Offer\nTest offer\nhttp://www.vendor.example/\nConnect to Renrimex's website.", offered.Cast<string>());

            // At the second start-up the recorded promotions are offered, and the count stays 3,
            // so offering them does not record them again.
            shell.OnStartup(true);
            Assert.Equal(new[] { "Test message", "Test offer", "Test promo" }, shell.Promotions.Select(p => p.Title));
            Assert.Equal(3, offered.Count);
            Assert.True(shell.OfferPromotions.CanExecute(null));

            // Offering the promotions empties the list and hides the promotions panel.
            shell.OfferPromotions.Execute(null);
            Assert.Empty(shell.Promotions);
            Assert.False(shell.ShowPromotions);
        }

        [Fact]
        public void TheVendorsPagesAndDocumentsOpenThroughTheApplicationServices()
        {
            Cli cli;
            var shell = Compose(out cli);
            var branding = cli.Branding;

            var output = Output(() =>
            {
                // Each command prints one line, and the order of this array sets the order of the
                // expected lines.
                foreach (var command in new[] { shell.BuyNow, shell.OpenAppWebsite, shell.OpenSupportCenter, shell.ShowUsersManual, shell.ShowReleaseNotes })
                {
                    command.Execute(null);
                }
            });

            // The trailing empty element supplies the newline after the last printed line.
            Assert.Equal(string.Join("\n", "Web page: " + branding.PurchaseUrl, "Web page: " + branding.AppUrl, "Web page: " + branding.SupportCenterUrl,
                "Document: " + branding.UsersManualPath, "Document: " + branding.ReleaseNotesPath, ""), output);
        }

        [Fact]
        public void AboutShowsTheBrandingAndThatTheProgramIsUnlicensed()
        {
            Cli cli;
            var shell = Compose(out cli);
            shell.ShowAbout.Execute(null);

            var about = new AboutViewModel(cli.ApplicationServices);

            // With no licence, LicensedTo reads "Unlicensed" and not a user name.
            Assert.Equal(new[] { "Renrimex RAMDisk", "Unlicensed", cli.Branding.AppVersionString, "Renrimex, Inc." },
                new[] { about.BrandedAppName, about.LicensedTo, about.Version, about.VendorLegalName });
            Assert.False(about.IsLicensed || about.ShowDeveloperUrl);
            Assert.Equal("Web page: " + cli.Branding.VendorUrl + "\n", Output(() => about.OpenVendorUrl.Execute(null)));
        }

        [Fact]
        public void UpgradeAndRegistrationAreOfferedOnlyAsTheLicenceSays()
        {
            Cli cli;
            var shell = Compose(out cli);

            // With no licence, all three flags and UpgradeNow stay off.
            Assert.False(shell.IsLicensed || shell.CanUpgrade || shell.NeedRegistration || shell.UpgradeNow.CanExecute(null));
            Assert.Equal(cli.Branding.AppTitle, shell.AppTitle);
        }

        [Fact]
        public void PromotionsOfferTheirPageByTheirType()
        {
            Cli cli;
            Compose(out cli);
            var url = new Uri("http://www.vendor.example/offer");

            // The value 99 matches no named member, which exercises the invalid-type path.
            foreach (var type in new[] { PromotionType.Message, PromotionType.Offer, PromotionType.BuyNow, (PromotionType)99 })
            {
                var promotion = new PromotionViewModel(cli.ApplicationServices, new NewPromotionEventArgs(type, "Title", "Body", url));
                var labels = promotion.AcceptLabel + "/" + promotion.DeclineLabel;
                var kept = promotion.PreserveOffer;
                var output = Output(() => promotion.Accept.Execute(null));

                // The labels depend only on the type: Message gets Accept/OK, BuyNow gets Buy
                // Now/No Thanks, and every other type, including 99, gets Accept/No Thanks.
                Assert.Equal(type == PromotionType.Message ? "Accept/OK" : type == PromotionType.BuyNow ? "Buy Now/No Thanks" : "Accept/No Thanks", labels);
                // PreserveOffer is read before Accept runs, and it is true only for Offer.
                Assert.Equal(type == PromotionType.Offer, kept);
                Assert.Equal(type != (PromotionType)99, promotion.IsValid);
                // Accept opens the page only for a valid promotion that is not a Message, so
                // Message and the invalid type print nothing.
                Assert.Equal(promotion.IsValid && type != PromotionType.Message ? "Web page: " + url + "\n" : "", output);
                // After Accept, PreserveOffer is false for every type, including Offer.
                Assert.False(promotion.PreserveOffer);
            }
        }

        [Fact]
        public void TheAdvertisementOpensThePurchasePageAndRecordsItsDisplay()
        {
            Cli cli;
            Compose(out cli);
            var advertisement = new AdvertisementViewModel(cli.ApplicationServices);

            Assert.Equal(cli.Branding.AdvertisementImageUrl, advertisement.AdvertisementImage);
            Assert.Equal("Web page: " + cli.Branding.AdvertisementClickUrl + "\n", Output(() => advertisement.BuyNow.Execute(null)));
            // Displayed stamps LastPopUnderDisplayTime in UTC, and the range allows up to one
            // minute between that stamp and this check.
            advertisement.Displayed();
            Assert.InRange(DateTime.UtcNow - cli.ApplicationServices.ApplicationSettings.LastPopUnderDisplayTime, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void RedeemAndRegisterReportThatTheLicenceServerCannotBeReached()
        {
            Cli cli;
            Compose(out cli);
            var redeem = new RedeemKeyViewModel(cli.ApplicationServices);
            var register = new RegisterKeyViewModel(cli.ApplicationServices);

            // With no purchase code, Redeem is disabled and exactly one validation error is
            // reported.
            Assert.False(redeem.Redeem.CanExecute(null));
            Assert.Equal("Purchase code is missing", redeem.Errors.Single().Message);
            // The setter keeps only the dashed code, so "code 1234-5678-9012-3456" is stored as
            // "1234-5678-9012-3456".
            redeem.PurchaseCode = "code 1234-5678-9012-3456";
            Assert.Equal("1234-5678-9012-3456", redeem.PurchaseCode);
            register.UserName = "Ann";
            register.EmailAddress = "ann@example";
            Assert.False(register.Register.CanExecute(null));
            register.EmailAddress = "ann@example.org";

            foreach (var command in new[] { redeem.Redeem, register.Register })
            {
                // The commands are compared by reference to choose which view model's request
                // progress Request should read.
                var viewModel = command == redeem.Redeem ? (object)redeem : register;
                // RunTask executes the command and then runs the loop until the returned request
                // reports Complete, so the error is in the output before the asserts run.
                var output = Output(() => cli.RunTask(() =>
                {
                    command.Execute(null);
                    return Request(viewModel);
                }));

                Assert.Contains("Contacting license server...", output);
                // The request fails when the server's name cannot be resolved, and that failure is
                // reported as the registration error.
                Assert.Contains("Error Registering RAMDisk: Product registration failed contacting license server. The error was \"Error: NameResolutionFailure\"", output);
                // After the failure, the command becomes available again so the user can retry.
                Assert.True(command.CanExecute(null));
            }
            Assert.False(cli.ApplicationServices.License.IsLicensed);
        }

        [Fact]
        public void TheHardwareViewModelShowsNoHardwareWhenItsInitializationFails()
        {
            Cli cli;
            var hardware = Compose(out cli).HWInfoViewModel;
            var hwInfo = cli.ApplicationServices.HWInfo;

            // In this environment the hardware query fails during initialization with an
            // ArgumentException, which is kept as InitializationError and not thrown.
            Assert.IsType<ArgumentException>(hwInfo.InitializationError);
            Assert.False(hwInfo.Initialized);
            Assert.False(hardware.ShowSystemInfo || hardware.ShowProcessorInfo || hardware.ShowMemoryModuleInfo || hardware.ShowDisplayAdapterInfo);
            Assert.Empty(hardware.ProcessorInfo.Concat<object>(hardware.MemoryModuleInfo).Concat(hardware.DisplayAdapterInfo));
            Assert.Equal("", hardware.SystemInfo.SystemId);
            // Joining the three strings gives "" only if each one is empty or null, because
            // concatenation treats null as empty.
            Assert.Equal("", hwInfo.GetCurrentSystemSignature() + hwInfo.GetComputerSerialNumber() + hwInfo.GetComputerGraphicsCardSerialNumber());
        }
    }
}
