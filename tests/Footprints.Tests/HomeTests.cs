/*
 * Checks Home and the screens reached from it on a device signed in to the shared backend. It
 * covers the drawer and button targets, the current-country choice, country location downloads,
 * the profile and the research-community list. Tests that need state to outlast one run pass a
 * data folder from AccountTests.NewData to two Device instances in turn: the first signs in fully,
 * and the second reopens on the same data and asks only for the PIN. One test also edits that
 * stored data between runs, while no device is open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core.API;
using Footprints.Core.Surveys;
using Footprints.Payload.REST;
using Xunit;
using Config = Footprints.Core.Config;

namespace Footprints.Tests
{
    /// <summary>
    /// On the device: Home, the current country, country locations, profile and research
    /// community, signed in as karim@example.org (Id 2, member of "Journeys 2024").
    /// </summary>
    [Collection("Backend")]
    public class HomeTests
    {
        readonly string _api;

        public HomeTests(BackendServer server)
        {
            _api = ApiConfig.BaseUrl;
        }

        /// <summary>
        /// Does the full first-time sign-in, so data should be a folder no device has used yet, or
        /// null for a new one.
        /// </summary>
        Device SignedIn(string data = null, bool community = true)
        {
            var device = new Device(_api, data);
            AccountTests.SignIn(device, "karim@example.org", "karim-pass", community);
            return device;
        }

        [Fact]
        public async Task Home_panels_open_what_they_name()
        {
            // The phone keeps the survey from an earlier day than the backend's: Home then offers
            // the outdated surveys.
            var data = AccountTests.NewData();
            // This first run refreshes the survey list so that the data folder holds surveys to
            // age below.
            using (var device = SignedIn(data))
            {
                device.Do("pick LeftDrawer Surveys");
                Assert.Contains("Household journey survey", device.Do("menu Refresh"));
            }
            // Starts after the first device is disposed and its process has ended. Every stored
            // survey version is given an early fixed LastUpdated and written back, so Home finds
            // them outdated.
            await AccountTests.OnDeviceData(data, async () =>
            {
                var registry = new SurveyRegistry(BlobCache.LocalMachine, Config.Store.SurveyRegistry, 2);
                var surveys = (await registry.GetAllVersionsAsync()).Items.Select(v => v.Survey).ToList();
                surveys.ForEach(s => s.LastUpdated = new DateTime(2020, 1, 1));
                await registry.UpdateMultipleSurveys(surveys);
            });

            using (var device = new Device(_api, data))
            {
                // The data folder still holds the account, so this reopening asks only for the
                // PIN.
                device.Do("type Pin 1234");
                device.Do("tap Login");
                // The offline service checks the surveys when Home starts; a new Home shows the result.
                device.Do("wait 3000");
                Assert.Contains("RefreshSurveys: Button", device.Do("pick LeftDrawer Home"));
                foreach (var (button, screen) in new[] { ("RefreshSurveys", "SurveyListActivity"), ("OpenTasks", "TaskListEntryActivity"),
                    ("DownloadLocations", "CountryListActivity"), ("ViewResearchCommunity", "CommunityMemberListActivity"), ("AddNote", "NoteFormActivity") })
                {
                    // Each button must open its named screen, and back must return to Home before
                    // the next button is tapped.
                    Assert.Contains("== " + screen, device.Do("tap " + button));
                    device.Do("back");
                }
                Assert.Contains("opened: HockeyApp feedback screen", device.Do("tap SendFeedback"));
            }
        }

        [Fact]
        public void Drawer_opens_each_screen_it_lists()
        {
            using (var device = SignedIn())
            {
                // The menu opens the drawer first; each pick then starts from Home because back
                // returned there.
                Assert.Contains("Drawer: DrawerLayout (open)", device.Do("menu Menu"));
                foreach (var (item, screen) in new[] { ("Projects", "ProjectListActivity"), ("Surveys", "SurveyListActivity"),
                    ("Tasks", "TaskListEntryActivity"), ("Contacts", "ContactListActivity"), ("Notes", "NoteListActivity"),
                    ("Countries", "CountryListActivity"), ("Profile", "MyProfileActivity"), ("Media browser", "SurveyMediaBrowserActivity"),
                    ("Pending Actions", "ActionListActivity"), ("Segment Locations", "SegmentsActivity") })
                {
                    Assert.Contains("== " + screen, device.Do("pick LeftDrawer " + item));
                    Assert.Contains("== HomeActivity", device.Do("back"));
                }
                Assert.Contains("== HomeActivity", device.Do("pick LeftDrawer Home"));
            }
        }

        [Fact]
        public void Current_country_is_picked_from_the_nationalities_and_kept()
        {
            var data = AccountTests.NewData();
            using (var device = SignedIn(data))
            {
                // The sign-in picked Jordan, and the spinner lists four countries with Jordan at
                // index 1.
                Assert.Contains("Current country: Jordan", device.Screen);
                Assert.Contains("countryList: Spinner = \"Jordan\" [1] of: \"Egypt\" / \"Jordan\" / \"Lebanon\" / \"Syrian Arab Republic\"",
                    device.Do("tap ChangeCurrentCountry"));
                device.Do("pick countryList Lebanon");
                Assert.Contains("Current country: Lebanon", device.Do("tap btnChangeCountry"));
            }
            // A new process on the same data still shows Lebanon, so the choice is stored and not
            // only held in memory.
            using (var device = new Device(_api, data))
            {
                device.Do("type Pin 1234");
                Assert.Contains("Current country: Lebanon", device.Do("tap Login"));
            }
        }

        [Fact]
        public void Countries_download_erase_and_remove_locations()
        {
            var data = AccountTests.NewData();
            using (var device = SignedIn(data))
            {
                // Each row reads name, location count and availability; before any download Egypt
                // has 0 locations.
                Assert.Contains("\"Egypt\" | \"0\" | \"Not available\"", device.Do("tap DownloadLocations"));
                device.Do("pick List Egypt");
                // The app labels the download option with its "ConductSurvey" text.
                Assert.Contains("\"Egypt\" | \"3\" | \"Available\"", device.Do("answer Conduct a survey"));
                device.Do("pick List Jordan");
                Assert.Contains("\"Jordan\" | \"2\" | \"Available\"", device.Do("answer Conduct a survey"));
            }

            // Refresh counts the locations kept in the Realm store.
            using (var device = new Device(_api, data))
            {
                device.Do("type Pin 1234");
                device.Do("tap Login");
                device.Do("pick LeftDrawer Countries");
                // This is seen from a new process, so the counts 3 and 2 come from the stored
                // locations rather than from the earlier session.
                var counted = device.Do("menu Search");
                Assert.Contains("\"Egypt\" | \"3\" | \"Available\"", counted);
                Assert.Contains("\"Jordan\" | \"2\" | \"Available\"", counted);

                device.Do("pick List Egypt");
                // Erasing acts on the picked country only: Egypt drops to 0 while Jordan keeps its
                // 2.
                var erased = device.Do("answer Erase locations");
                Assert.Contains("\"Egypt\" | \"0\" | \"Not available\"", erased);
                Assert.Contains("\"Jordan\" | \"2\" | \"Available\"", erased);
                Assert.Contains("-- dialog \"Remove all locations?\"", device.Do("menu Remove all"));
                // Remove all asks first; after Yes, Jordan also reports 0.
                Assert.Contains("\"Jordan\" | \"0\" | \"Not available\"", device.Do("answer Yes"));

                // With the network off, Search answers with the connection dialog, so it depends
                // on the backend.
                device.Do("network off");
                Assert.Contains("-- dialog \"Oops\": Please check your internet connection", device.Do("menu Search"));
            }
        }

        [Fact]
        public void Profile_shows_the_signed_in_user()
        {
            using (var device = SignedIn())
            {
                // Every field is expected to come from the signed-in account's backend record,
                // including its project membership.
                var profile = device.Do("pick LeftDrawer Profile");
                Assert.Contains("Name: TextView \"Karim Nasser\"", profile);
                Assert.Contains("Email: TextView \"karim@example.org\"", profile);
                Assert.Contains("Organization: TextView \"Field Research Network\"", profile);
                Assert.Contains("Phone: TextView \"+962 7 0000 0002\"", profile);
                Assert.Contains("\"Journeys 2024\"", profile);
            }
        }

        [Fact]
        public async Task Research_community_lists_the_backend_community()
        {
            // Joins the research community at sign-in, so the signed-in user is among the rows.
            using (var device = SignedIn(community: true))
            {
                var list = device.Do("tap ViewResearchCommunity");
                Assert.Contains("\"Karim Nasser (karim@example.org)\"", list);
                // The expected rows come straight from the API through another account's session,
                // so the device's list must match the backend both in count and in each formatted
                // entry.
                var session = (await new IdentityAPI().AuthenticateAsync(new Login { Email = "lina@example.org", UnencryptedPassword = "lina-pass" })).UserSessionId;
                var community = await new IdentityAPI().GetCommunityUsersAsync(session);
                Assert.Contains("List: ListView (" + community.Count + " rows)", list);
                Assert.All(community, u => Assert.Contains($"\"{u.FirstName} {u.LastName} ({u.Email})\"", list));
            }
        }
    }
}
