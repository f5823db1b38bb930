/*
 * Drives the app end to end through Device, sending text commands such as tap, type, pick, answer,
 * wait and network off, and checking the text each command returns for screen names, field values,
 * error markers and dialogs. Some tests also call IdentityAPI directly, either before the device
 * runs to register an account or afterwards to confirm what the app sent. A folder from NewData,
 * passed to several Device instances in turn, carries the app's stores from one launch to the
 * next. OnDeviceData opens those same stores inside the test process. SignIn and AssertAppEnds are
 * the shared steps the tests build on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core;
using Footprints.Core.API;
using Footprints.Core.Services;
using Footprints.Payload.REST;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// On the device: consent, sign in, the local PIN, no-login Home, request an account,
    /// reset a password, log out and the end of a session.
    /// </summary>
    [Collection("Backend")]
    public class AccountTests
    {
        readonly string _api;

        /// <summary>
        /// The BackendServer argument is not read; every Device is pointed at ApiConfig.BaseUrl.
        /// </summary>
        public AccountTests(BackendServer server)
        {
            _api = ApiConfig.BaseUrl;
        }

        /// <summary>
        /// Each call gives a new folder name (the Guid in N form is 32 hex digits), so tests share
        /// stores only when one passes the same path to several Device instances, as the PIN and
        /// session tests do to relaunch over saved data.
        /// </summary>
        internal static string NewData() => Path.Combine(Path.GetTempPath(), "footprints-device-" + Guid.NewGuid().ToString("N"));

        /// <summary>From the consent on a new phone through the first-login confirmation to Home.</summary>
        internal static string SignIn(Device device, string email, string password, bool community = true)
        {
            // This starts at the consent, so it fits only a device whose data holds no earlier
            // session; on a relaunch over saved data, the screen asks only for the Pin and shows
            // no Email field.
            device.Do("tap Accept");
            device.Do("type Email " + email);
            device.Do("type Password " + password);
            device.Do("type Pin 1234");
            device.Do("type ConfirmedPin 1234");
            // The confirmation screen comes only after a successful first login, so a failed
            // sign-in stops the test here, at its cause.
            Assert.Contains("== FirstTimeLoginConfirmationActivity", device.Do("tap Login"));
            // With community false, the tap is skipped and the choice stays as the screen opened
            // it; the returned text is Home, which callers check for the user's country.
            if (community)
                device.Do("tap IsJoinResearcherCommunity");
            return device.Do("tap Continue");
        }

        /// <summary>Runs work on the app's own stores in a device's data folder (its Personal folder is "files").</summary>
        internal static async Task OnDeviceData(string data, Func<Task> work)
        {
            // The old value, null included, is put back in finally even when work throws. The
            // variable is process-wide and the stores build their paths from the Personal folder
            // it moves, so leaving it changed would send later store access in this process to the
            // device's folder.
            var personal = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(data, "files"));
            try { await work(); }
            finally { Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", personal); }
        }

        /// <summary>A command that ends the app: the device's output closes at once instead of showing a screen.</summary>
        static void AssertAppEnds(Device device, string command)
        {
            // The time covers the whole command, so an app that closed only after a long wait
            // fails the 30-second bound even though the exception is the expected one.
            var clock = Stopwatch.StartNew();
            Assert.Throws<InvalidOperationException>(() => device.Do(command));
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void Declining_the_consent_closes_the_app()
        {
            using (var device = new Device(_api))
            {
                Assert.Contains("Decline: Button", device.Screen);
                AssertAppEnds(device, "tap Decline");
            }
        }

        [Fact]
        public void Sign_in_shows_validation_and_account_messages()
        {
            using (var device = new Device(_api))
            {
                device.Do("tap Accept");
                // Login on the empty form stays on LoginActivity and marks both fields at once.
                var empty = device.Do("tap Login");
                Assert.Contains("== LoginActivity", empty);
                Assert.Contains("Email: EditText \"\" [error: Please enter your e-mail]", empty);
                Assert.Contains("Password: EditText \"\" [error: Please enter your password]", empty);

                device.Do("type Email nobody@example.org");
                device.Do("type Password some-pass");
                device.Do("type Pin 1234");
                // The mismatch shows as soon as the confirmation is typed, and Login with it stays
                // on the same screen with no dialog.
                Assert.Contains("[error: The PINs do not match]", device.Do("type ConfirmedPin 4321"));
                Assert.Contains("== LoginActivity", device.Do("tap Login"));

                // Email, password and the first PIN are still filled, so fixing the confirmation
                // is enough to get the unknown-account answer.
                device.Do("type ConfirmedPin 1234");
                Assert.Contains("-- dialog \"Error\": No account was found for this e-mail and password", device.Do("tap Login"));
                device.Do("answer OK");
                // The PIN pair typed before still matches, so only the account changes; this
                // address gives the disabled-account message instead.
                device.Do("type Email omar@example.org");
                device.Do("type Password omar-pass");
                Assert.Contains("-- dialog \"Error\": This account is disabled", device.Do("tap Login"));
            }
        }

        [Fact]
        public async Task First_login_sends_the_research_community_choice()
        {
            // A fresh address each run, since an address that already has an account is refused,
            // as the request test shows twice.
            var email = "hala-" + Guid.NewGuid().ToString("N") + "@example.org";
            var registered = await new IdentityAPI().RegisterAsync(new Registration { FirstName = "Hala", LastName = "Mansour", Email = email, Password = "hala-pass", OrganizationId = 2, CountryCode = "LB" });
            using (var device = new Device(_api))
                Assert.Contains("Current country: Lebanon", SignIn(device, email, "hala-pass", community: true));

            // A new API session, opened after the device is disposed, reads the community list;
            // finding the registered id there shows the device's tap was sent with the first
            // login.
            var session = (await new IdentityAPI().AuthenticateAsync(new Login { Email = email, UnencryptedPassword = "hala-pass" })).UserSessionId;
            Assert.Contains(await new IdentityAPI().GetCommunityUsersAsync(session), u => u.Id == registered.User.Id);
        }

        [Fact]
        public void Pin_sign_in_offline_refuses_a_wrong_pin_and_forgot_pin_erases_it()
        {
            // One data folder serves four launches: the first signs in and stores PIN 1234, and
            // each later one starts from what the launch before it left.
            var data = NewData();
            using (var device = new Device(_api, data))
                SignIn(device, "karim@example.org", "karim-pass");

            using (var device = new Device(_api, data))
            {
                Assert.Contains("Pin: EditText", device.Screen);
                Assert.DoesNotContain("Email: EditText", device.Screen);
                // With the network off, the PIN is checked against the stored one: 9999 is
                // refused, and 1234 opens Home with karim's country, Jordan.
                device.Do("network off");
                device.Do("type Pin 9999");
                Assert.Contains("-- dialog: Please try again. We cannot match your local password.", device.Do("tap Login"));
                device.Do("answer OK");
                device.Do("type Pin 1234");
                Assert.Contains("Current country: Jordan", device.Do("tap Login"));
            }

            // ForgotPin leads to the e-mail sign-in, and a further launch still shows
            // ConfirmedPin, the first-time form, so the stored PIN was erased rather than skipped
            // for one launch.
            using (var device = new Device(_api, data))
                Assert.Contains("Email: EditText", device.Do("tap ForgotPin"));
            using (var device = new Device(_api, data))
                Assert.Contains("ConfirmedPin: EditText", device.Screen);
        }

        [Fact]
        public void Without_login_home_offers_an_account_and_the_public_data()
        {
            using (var device = new Device(_api))
            {
                device.Do("tap Accept");
                var home = device.Do("tap ContinueWithoutLogin");
                Assert.Contains("== HomeActivity", home);
                Assert.Contains("LeftDrawer: ListView (3 rows)", home);
                Assert.Contains("[1] \"Explore Public Data\"", home);
                Assert.Contains("[2] \"Login\"", home);

                // Public data opens a browser intent, not a screen, from both the button and the
                // drawer; back returns to Home each time before the next step.
                Assert.Contains("opened: android.intent.action.VIEW https://", device.Do("tap ExplorePublicData"));
                device.Do("back");
                Assert.Contains("opened: android.intent.action.VIEW https://", device.Do("pick LeftDrawer Explore Public Data"));
                device.Do("back");
                Assert.Contains("== RequestAccountActivity", device.Do("tap RequestAnAccount"));
                device.Do("back");
                Assert.Contains("== HomeActivity", device.Do("pick LeftDrawer Home"));
                Assert.Contains("== LoginActivity", device.Do("pick LeftDrawer Login"));
            }
        }

        [Fact]
        public async Task Request_an_account_then_it_signs_in()
        {
            // Unique, so the final submit succeeds; karim's address is typed first to get the
            // duplicate refusal.
            var email = "rana-" + Guid.NewGuid().ToString("N") + "@example.org";
            using (var device = new Device(_api))
            {
                device.Do("tap Accept");
                var form = device.Do("tap RequestAnAccount");
                // The spinner starts at index 0 and lists both organizations in this order; the
                // country list is checked for these four in sequence.
                Assert.Contains("AssociatedOrganization: Spinner = \"Field Research Network\" [0] of: \"Field Research Network\" / \"University of the Levant\"", form);
                Assert.Contains("of: \"Egypt\" / \"Jordan\" / \"Lebanon\" / \"Syrian Arab Republic\"", form);

                device.Do("type FirstName Rana");
                device.Do("type LastName Khalil");
                device.Do("type Email karim@example.org");
                device.Do("type Password rana-pass");
                Assert.Contains("[error: The passwords do not match]", device.Do("type ConfirmPassword rana-typo"));
                device.Do("type ConfirmPassword rana-pass");
                device.Do("type PhoneNumber +961 1 222 333");
                device.Do("pick AssociatedOrganization University of the Levant");
                device.Do("pick Country Lebanon");
                // Role is the only field left empty, so the tap stops at the form with that single
                // error.
                Assert.Contains("Role: EditText \"\" [error: Please enter your role]", device.Do("tap RequestAccount"));

                device.Do("type Role Researcher");
                // Each submit ends in its own message or success, even when it repeats the last one.
                for (int i = 0; i < 2; i++)
                {
                    Assert.Contains("-- dialog \"Registration failed\": This e-mail address has an account already.", device.Do("tap RequestAccount"));
                    device.Do("answer OK");
                }
                // Only the e-mail changes; the other fields keep what was typed above.
                device.Do("type Email " + email);
                Assert.Contains("== LoginActivity", device.Do("tap RequestAccount"));
                // After success, back returns to the still-filled form, and a second unique
                // address succeeds too, so one success does not block a later submit.
                device.Do("back");
                device.Do("type Email second-" + email);
                Assert.Contains("== LoginActivity", device.Do("tap RequestAccount"));
            }

            // Signing in through the API with the first address reads the stored profile;
            // comparing one array shows all four values on failure: first and last name joined,
            // phone, the picked organization and the country.
            var user = (await new IdentityAPI().AuthenticateAsync(new Login { Email = email, UnencryptedPassword = "rana-pass" })).User;
            Assert.Equal(new[] { "Rana Khalil", "+961 1 222 333", "University of the Levant", "Lebanon" },
                new[] { user.FirstName + " " + user.LastName, user.PhoneNumber, user.Organization.Name, user.CurrentCountry.Name });
        }

        [Fact]
        public void Reset_a_password()
        {
            using (var device = new Device(_api))
            {
                device.Do("tap Accept");
                device.Do("tap ForgotPassword");
                var empty = device.Do("tap ResetPassword");
                Assert.Contains("== ResetPasswordActivity", empty);
                Assert.Contains("Email: EditText \"\" [error: Please enter your e-mail]", empty);

                device.Do("type Email nobody@example.org");
                // An unknown address gets an error dialog; a known one returns to LoginActivity.
                Assert.Contains("-- dialog \"Error\": No account was found for this e-mail", device.Do("tap ResetPassword"));
                device.Do("answer OK");
                device.Do("type Email lina@example.org");
                Assert.Contains("== LoginActivity", device.Do("tap ResetPassword"));
            }
        }

        [Fact]
        public void Log_out_from_the_drawer_ends_the_app()
        {
            using (var device = new Device(_api))
            {
                SignIn(device, "karim@example.org", "karim-pass");
                AssertAppEnds(device, "pick LeftDrawer Log out");
            }
        }

        [Fact]
        public async Task Refused_session_asks_to_sign_in_again_once()
        {
            // Four tasks added offline wait in the queue.
            var data = NewData();
            using (var device = new Device(_api, data))
            {
                SignIn(device, "karim@example.org", "karim-pass");
                device.Do("network off");
                device.Do("tap OpenTasks");
                foreach (var title in new[] { "Fetch water", "Visit the clinic", "Call the office", "Buy tickets" })
                {
                    device.Do("type TaskTitle " + title);
                    device.Do("tap AddTask");
                }
            }

            // The backend forgets no session, so the one the phone keeps is replaced by one it never gave.
            await OnDeviceData(data, async () =>
            {
                // BlobCache.Secure is read inside the callback, so its folder is built while the
                // Personal folder points into the device's data; read outside it, the registry
                // would open the test process's own store.
                var users = new UserRegistry(BlobCache.Secure, Config.Store.UserRegistry);
                var user = (await users.GetCurrentUserAsync()).Item;
                user.SessionId = "ended";
                // It is stored back through the same registry, so the next launch reads the
                // changed user as its current one.
                await users.StoreCurrentUserAsync(user);
            });

            // The service's first turn gets five 401s (the tasks and the survey check); its next
            // turn, 60 s later, ends the session; the turn after that does not ask again.
            using (var device = new Device(_api, data))
            {
                device.Do("type Pin 1234");
                device.Do("tap Login");
                const string ask = "-- dialog: Your session has ended. Please sign in again.";
                // 65 s covers the first turn and the next one 60 s later, with 5 s for the dialog
                // to appear.
                Assert.Contains(ask, device.Do("wait 65000"));
                // The next 60 s bring one more turn; exactly one dialog line in that output, with
                // the same message still on screen, means the dialog stayed up and no second one
                // was added.
                Assert.Single(device.Do("wait 60000").Split('\n'), line => line.StartsWith("-- dialog"));
                Assert.Contains(ask, device.Screen);
                // The stored PIN is erased: the e-mail sign-in opens and stores a new session.
                var login = device.Do("answer Ok");
                Assert.Contains("== LoginActivity", login);
                Assert.Contains("Email: EditText", login);
                device.Do("type Email karim@example.org");
                device.Do("type Password karim-pass");
                device.Do("type Pin 1234");
                device.Do("type ConfirmedPin 1234");
                device.Do("tap Login");
                Assert.Contains("== HomeActivity", device.Do("tap Continue"));
                device.Do("pick LeftDrawer Projects");
                // Refreshing projects lists the backend's project, so the newly stored session is
                // accepted.
                Assert.Contains("\"Journeys 2024\"", device.Do("menu Refresh"));
            }
        }
    }
}
