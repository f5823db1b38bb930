/*
 * Drives a first start on a new phone through consent and sign-in against the shared backend. A
 * wrong password must raise the error dialog, and the right one then leads through the first-time
 * confirmation to Home.
 */
using Xunit;

namespace Footprints.Tests
{
    [Collection("Backend")]
    public class StartTests
    {
        readonly string _api;

        public StartTests(BackendServer server)
        {
            // Taking the collection's BackendServer makes xUnit provide it before the test runs;
            // only the shared API address is kept.
            _api = Footprints.Core.API.ApiConfig.BaseUrl;
        }

        [Fact]
        public void Consent_then_login_wrong_and_right_reaches_home()
        {
            using (var device = new Device(_api))
            {
                Assert.Contains("== ApplicationConsentActivity", device.Screen);
                var login = device.Do("tap Accept");
                Assert.Contains("== LoginActivity", login);
                Assert.Contains("Email: EditText", login);
                Assert.Contains("ConfirmedPin: EditText", login);

                device.Do("type Email amal@example.org");
                device.Do("type Password wrong");
                device.Do("type Pin 1234");
                device.Do("type ConfirmedPin 1234");
                Assert.Contains("-- dialog \"Error\": No account was found", device.Do("tap Login"));

                // Only the password is retyped after the dialog, so the other typed fields are
                // expected to keep their values.
                device.Do("answer OK");
                device.Do("type Password amal-pass");
                Assert.Contains("== FirstTimeLoginConfirmationActivity", device.Do("tap Login"));
                device.Do("tap IsJoinResearcherCommunity");
                var home = device.Do("tap Continue");
                Assert.Contains("== HomeActivity", home);
                Assert.Contains("Current country: Egypt", home);
            }
        }
    }
}
