/*
 * Drives a simulated phone through text commands to check the offline queue of pending actions.
 * Work done with the network off is held as actions, which can be listed and removed on the
 * Pending Actions screen, and is sent once a restarted phone reaches the backend. Each test signs
 * in on its own data folder and acts offline, then disposes that device. A new device is then
 * opened on the same folder, so Home's service sends the queue. Results are checked on the screens
 * and also directly through the REST API classes, with a session obtained for the same account.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Core.CrossPlatform.API;
using Footprints.Payload.REST;
using Xunit;

namespace Footprints.Tests
{
    [Collection("Backend")]
    public class QueueTests
    {
        static readonly Guid SurveyId = new Guid("b0000000-0000-0000-0000-000000000001");
        readonly string _api;
        /// <summary>
        /// One temporary folder per test, since xUnit builds the class anew for each test. SignIn
        /// and Reopen share it, so the reopened phone finds the stored account, PIN and queued
        /// actions.
        /// </summary>
        readonly string _data = Path.Combine(Path.GetTempPath(), "footprints-queue-" + Guid.NewGuid().ToString("N"));

        public QueueTests(BackendServer server)
        {
            // The server is requested so the Backend collection's fixture is provided; the address
            // itself is read from ApiConfig.BaseUrl.
            _api = ApiConfig.BaseUrl;
        }

        // Signs in on a new phone; the network goes off before Home starts the offline service.
        Device SignIn()
        {
            var device = new Device(_api, _data);
            device.Do("tap Accept");
            device.Do("type Email amal@example.org");
            device.Do("type Password amal-pass");
            device.Do("type Pin 1234");
            device.Do("type ConfirmedPin 1234");
            device.Do("tap Login");
            device.Do("network off");
            device.Do("tap IsJoinResearcherCommunity");
            Assert.Contains("== HomeActivity", device.Do("tap Continue"));
            return device;
        }

        // The same phone started again, network on: Home starts the service, which sends at once.
        Device Reopen(string api = null)
        {
            // Only the PIN is typed, which relies on the account stored by SignIn on the same
            // folder. Passing another api address lets a test point the phone at a port where no
            // server listens.
            var device = new Device(api ?? _api, _data);
            device.Do("type Pin 1234");
            Assert.Contains("== HomeActivity", device.Do("tap Login"));
            return device;
        }

        static void AddProjectAndTask(Device device, string name)
        {
            device.Do("pick LeftDrawer Projects");
            device.Do("menu Add");
            device.Do("type ProjectName " + name);
            device.Do("type ProjectDescription Offline");
            device.Do("tap Create");
            device.Do("tap AddTask");
            device.Do("type TaskTitle " + name + " task");
            device.Do("tap AddTask");
            device.Do("menu up");
            device.Do("menu up");
            device.Do("menu up");
        }

        // Conducts the journey survey (downloaded first, online), then submits it offline.
        static void ConductAndSubmit(Device device, string name, string photo = null)
        {
            // The network is on only so the refresh can download the survey. It goes off again
            // just before SubmitSurvey, so the submission is queued rather than sent.
            device.Do("network on");
            device.Do("pick LeftDrawer Surveys");
            device.Do("menu Refresh");
            device.Do("pick List Household journey survey");
            device.Do("answer Conduct");
            device.Do("answer Yes");
            device.Do("answer No");
            device.Do("type #1 " + name);
            device.Do("tap Next");
            // With a photo, the picture is attached right after the name is entered, and it must
            // report success before the form goes on.
            if (photo != null)
            {
                device.Do("tap AddPicture");
                Assert.Contains("toast: success: Picture added", device.Do("file " + photo));
            }
            device.Do("pick LeftDrawer Part A");
            device.Do("tap Yes");
            device.Do("type #3 " + name + " camp");
            device.Do("pick #5 Jordan");
            device.Do("type #6 Mafraq field");
            device.Do("pick #8 Jordan");
            foreach (var command in new[] { "tap Next", "type #1 Bus", "tap Next", "tap #2", "tap Next", "tap Next", "tap Next", "tap Preview", "network off", "tap SubmitSurvey", "answer Cancel", "menu up", "menu up" })
                device.Do(command);
        }

        // Refreshes the open list until the text shows, as the service works on its own thread.
        static string Until(Device device, string text)
        {
            // At most 40 refreshes with 500 ms pauses, about 20 seconds. The screen is returned
            // whether or not the text appeared, so callers assert on it themselves.
            for (int i = 0; i < 40 && !device.Do("menu Refresh").Contains(text); i++)
                device.Do("wait 500");
            return device.Screen;
        }

        static async Task<string> Session() =>
            (await new IdentityAPI().AuthenticateAsync(new Login { Email = "amal@example.org", UnencryptedPassword = "amal-pass" })).UserSessionId;

        /// <summary>
        /// Reads the survey's answers from the backend and keeps the one whose short text equals
        /// the name. Single throws if none or several match, which is why tests add a random suffix
        /// to the name.
        /// </summary>
        static async Task<SurveyAnswer> Answer(string name) =>
            (await new SurveyAnswerAPI().GetSurveyAnswersAsync(SurveyId, await Session())).SurveyAnswers
                .Single(a => a.Answers.OfType<ShortTextAnswer>().Any(x => x.ShortTextValue == name));

        [Fact]
        public void Offline_actions_are_listed_then_removed_one_or_all()
        {
            using (var device = SignIn())
            {
                // The survey is downloaded online first and the project and task are made offline
                // afterwards, so only their uploads are queued.
                device.Do("network on");
                device.Do("pick LeftDrawer Surveys");
                device.Do("menu Refresh");
                device.Do("network off");
                device.Do("menu up");
                AddProjectAndTask(device, "Queue listing");
                var list = device.Do("pick LeftDrawer Pending Actions");
                // Each row shows its index, the action type, a number and a timestamp. The
                // project, its members and the task are queued in that order.
                Assert.Matches(@"\[0\] ""Upload Project"" \| ""\d+"" \| ""\d+/\d+/\d{4} \d+:\d+:\d+""", list);
                Assert.Contains("[1] \"Upload Members\"", list);
                Assert.Contains("[2] \"Uplaod Task\"", list);
                // Everything after the first screen line must be unchanged by a refresh, so
                // reloading the queue neither reorders nor drops rows.
                Assert.EndsWith(list.Substring(list.IndexOf('\n')), device.Do("menu Refresh"));

                device.Do("pick List Uplaod Task");
                // Removal asks for confirmation first; the second answer confirms it and leaves
                // two rows.
                Assert.Contains("-- dialog \"Confirm\": Remove this pending action?", device.Do("answer Remove"));
                list = device.Do("answer Remove");
                Assert.Contains("List: ListView (2 rows)", list);
                Assert.Contains("toast: success: Action removed", list);

                device.Do("menu Remove all");
                Assert.Contains("List: ListView (0 rows)", device.Do("answer Remove all"));
                device.Do("menu up");
                // Removing every pending action leaves the downloaded survey stored on the phone.
                Assert.Contains("[0] \"Household journey survey\"", device.Do("pick LeftDrawer Surveys"));
            }
        }

        [Fact]
        public void Queue_stays_while_the_server_is_down_and_is_sent_when_it_answers()
        {
            using (var device = SignIn())
                AddProjectAndTask(device, "Queue sending");

            // Port 0 makes the system pick a free port. Stopping the listener at once leaves an
            // address where connections are refused, so the reopened phone meets a server that
            // does not answer.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var down = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using (var device = Reopen(down))
            {
                device.Do("pick LeftDrawer Pending Actions");
                // Home queues a Get Survey Summary action next to the three uploads. Once that row
                // shows, a further second of failed sending must still leave all four rows.
                Until(device, "Get Survey Summary");
                device.Do("wait 1000");
                Assert.Contains("List: ListView (4 rows)", device.Do("menu Refresh"));
            }

            // Reopened against the real backend, the queue empties, and the project and task are
            // then read back through the API.
            using (var device = Reopen())
            {
                device.Do("pick LeftDrawer Pending Actions");
                Assert.Contains("List: ListView (0 rows)", Until(device, "(0 rows)"));
            }
            var session = Session().Result;
            var project = new ProjectAPI().GetUserProjectsAsync(session, 1).Result.Projects.Single(p => p.Name == "Queue sending");
            Assert.Equal("Offline", project.Description);
            Assert.Contains(new TaskAPI().GetProjectTasksAsync(session, project.Id).Result.Tasks, t => t.Title == "Queue sending task");
        }

        [Fact]
        public void Submitted_answer_and_its_photo_are_sent_from_the_queue_and_browsed()
        {
            // The random suffix makes the name unique, so Answer finds this answer among those
            // left by earlier runs.
            var name = "Rana" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var photo = Path.Combine(Path.GetTempPath(), name + ".jpg");
            // The file holds seven characters, which is why the media browser is expected to list
            // its size as 7.
            File.WriteAllText(photo, "a photo");
            using (var device = SignIn())
            {
                ConductAndSubmit(device, name, photo);
                Assert.Contains("[0] \"Upload survey Answer\"", device.Do("pick LeftDrawer Pending Actions"));
            }

            string hash;
            using (var device = Reopen())
            {
                device.Do("pick LeftDrawer Pending Actions");
                Assert.Contains("(0 rows)", Until(device, "(0 rows)"));
                // The answer list and the media browser key an answer by the absolute value of its
                // Id's hash code, so the test computes the same key from the backend's copy.
                hash = Math.Abs(Answer(name).Result.Id.Value.GetHashCode()).ToString();
                device.Do("menu up");
                Assert.Matches($@"\[0\] ""{name}.jpg"" \| ""[^""]+"" \| ""7"" \| ""{hash}""", device.Do("pick LeftDrawer Media browser"));

                device.Do("menu up");
                // With the network off, submitting the media queues an Upload Answer Recording
                // action instead of sending it.
                device.Do("network off");
                device.Do("pick LeftDrawer Surveys");
                device.Do("pick List Household journey survey");
                device.Do("answer View all answers");
                device.Do("pick List " + hash);
                device.Do("answer Media");
                device.Do("menu Submit");
                Assert.Contains("toast: success: Saved", device.Do("answer Yes"));
                for (int i = 0; i < 3; i++)
                    device.Do("menu up");
                Assert.Contains("[0] \"Upload Answer Recording\"", device.Do("pick LeftDrawer Pending Actions"));
            }

            using (var device = Reopen())
            {
                device.Do("pick LeftDrawer Pending Actions");
                Until(device, "(0 rows)");
                device.Do("menu up");
                device.Do("pick LeftDrawer Surveys");
                device.Do("pick List Household journey survey");
                device.Do("answer View all answers");
                device.Do("pick List " + hash);
                // Once the third start has sent that action, the media row reads Image and
                // Submitted.
                Assert.Contains("\"Image\" | \"Submitted\"", device.Do("answer Media"));
            }
        }

        [Fact]
        public void Typed_in_places_of_a_sent_answer_are_uploaded_from_segment_locations()
        {
            var name = "Sami" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var device = SignIn())
                ConductAndSubmit(device, name);

            var id = Guid.Empty;
            using (var device = Reopen())
            {
                device.Do("pick LeftDrawer Pending Actions");
                Until(device, "(0 rows)");
                id = Answer(name).Result.Id.Value;
                // The Segment Locations row holds the answer's hash key followed by the value 1.
                var row = $"\"{Math.Abs(id.GetHashCode())}\" | \"1\"";
                device.Do("menu up");
                Assert.Contains(row, device.Do("pick LeftDrawer Segment Locations"));

                device.Do("network off");
                // Upload with the network off is refused with a dialog and keeps the row. With the
                // network on it succeeds and the row leaves the list.
                Assert.Contains("-- dialog \"No connection\": Please check your internet connection", device.Do("tap Upload"));
                device.Do("answer OK");
                device.Do("network on");
                var list = device.Do("tap Upload");
                Assert.Contains("toast: success: Upload", list);
                Assert.DoesNotContain(row, list);
            }
            // The backend then lists the answer's id among the existing survey answers that
            // segment locations read.
            Assert.Contains(id, new SegmentLocationAPI().GetExistingSurveyAnswersAsync(Session().Result).Result);
        }
    }
}
