/*
 * Runs whole surveys on simulated phones and checks the answers, media, navigation and charts, on
 * the phone and on the backend. Each phone keeps its data in its own temporary directory. `Reopen`
 * disposes a phone and starts a new one on that same directory, which copies a restart: the PIN
 * login runs, then Home sends the queued actions to the server. Tests build their steps from small
 * helpers: sign in and list the surveys, start an interview, jump to the answer details. They then
 * assert on the last screen returned, or on the server's data through the API clients. Tests that
 * reassign their device in `Reopen` dispose it in `finally`, so whichever phone is current gets
 * disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// Conducting "Household journey survey" on the phone, then its answers, their media and charts.
    /// </summary>
    [Collection("Backend")]
    public class ConductTests
    {
        /// <summary>
        /// Identifies the survey whose answers are read back from the server through
        /// `SurveyAnswerAPI`.
        /// </summary>
        static readonly Guid SurveyId = new Guid("b0000000-0000-0000-0000-000000000001");
        readonly string _api;

        public ConductTests(BackendServer server)
        {
            _api = ApiConfig.BaseUrl;
        }

        /// <summary>
        /// Returns only a unique path and creates nothing. Each call gives a phone fresh storage.
        /// </summary>
        static string NewData() => Path.Combine(Path.GetTempPath(), "footprints-device-" + Guid.NewGuid().ToString("N"));

        static string NewFile(string name)
        {
            // Each file holds just its own name as text. The GUID prefix keeps the same name from
            // clashing across tests.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Runs the commands in order and returns only the final screen. With no commands it
        /// returns null.
        /// </summary>
        static string Run(Device device, params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = device.Do(command);
            return screen;
        }

        // Signs in on a new phone, fetches the projects (the coordinator's role, the consent
        // photo's project) and the surveys, and stays on the survey list.
        Device SurveysOnNewPhone(string email, string password, string data)
        {
            var device = new Device(_api, data);
            // Accepts the terms, signs in, and sets PIN 1234 that `Reopen` later uses. It joins
            // the researcher community, refreshes the projects and backs out, then refreshes the
            // surveys.
            Run(device, "tap Accept", "type Email " + email, "type Password " + password, "type Pin 1234", "type ConfirmedPin 1234", "tap Login", "tap IsJoinResearcherCommunity", "tap Continue",
                "pick LeftDrawer Projects", "menu Refresh", "back", "pick LeftDrawer Surveys", "menu Refresh");
            return device;
        }

        // Starts the phone again on the same data: the PIN login, then Home sends the queue.
        Device Reopen(Device device, string data)
        {
            device.Dispose();
            device = new Device(_api, data);
            // The PIN replaces the full login because the account data is already stored. The 3000
            // ms wait gives Home time to send the queue before the survey list opens.
            Run(device, "type Pin 1234", "tap Login", "wait 3000", "pick LeftDrawer Surveys");
            return device;
        }

        // A new interview with the consent given and no consent photo; the first question answered.
        static void StartInterview(Device device, string name) =>
            Run(device, "pick List 0", "answer Conduct", "answer Yes", "answer No", "type #1 " + name);

        // From the current question to the last one, then to the answer details.
        static string ToDetails(Device device) =>
            Run(device, "tap Next", "menu Questions", "pick LeftDrawer Needed medical care", "tap Next", "tap Preview");

        [Fact]
        public void Conduct_every_question_type_with_consent_and_media()
        {
            string photo = NewFile("photo.jpg"), clip = NewFile("clip.mp4"), voice = NewFile("voice.mp3");
            using (var device = SurveysOnNewPhone("amal@example.org", "amal-pass", NewData()))
            {
                // Picks a country from the drawer and conducts from that screen, then returns to
                // the survey list.
                Run(device, "menu up", "pick LeftDrawer Countries", "pick List Egypt", "answer Conduct a survey", "back", "pick LeftDrawer Surveys");
                Assert.Contains("-- dialog \"Consent\": I agree to take part.", Run(device, "pick List 0", "answer Conduct"));
                // Gives consent and attaches a titled consent photo. Its upload is only queued, as
                // the toast says.
                Run(device, "answer Yes", "answer Yes", "answer Take a picture", "file " + photo, "type txtTitle Consent of Ali");
                Assert.Contains("toast: success: Image will be uploaded soon", device.Do("tap btnUpload"));

                Run(device, "type #1 Ali", "tap AddNote", "type txtNote Spoke slowly", "tap btnSaveNote");
                // Reopening the note shows the saved text, which proves `btnSaveNote` kept it.
                Assert.Contains("txtNote: EditText \"Spoke slowly\"", Run(device, "tap AddNote"));
                device.Do("back");
                Assert.Contains("Picture added successfully", Run(device, "tap AddPicture", "file " + photo));
                Assert.Contains("Video added successfully", Run(device, "tap AddVideo", "file " + clip));
                Assert.Contains("Audio added successfully", Run(device, "tap AddAudio", "file " + voice, "tap btnStart", "tap btnStop", "tap btnSave"));

                // Answers each question type in turn. Some fields are filled by typing a prefix,
                // tapping the field, then picking the full suggestion (Cai, then Cairo). The route
                // question does this for both its origin and its destination.
                Run(device, "tap Next", "type #1 Five people", "tap Next", "pick #1 Student", "tap Next", "tap #3", "tap Next", "tap #1", "tap #3", "tap Next",
                    "type #1 Cai", "tap #2", "pick #1 Cairo", "tap Next", "tap #1", "answer 07:30", "tap Next", "tap #2", "tap Next",
                    "type #1 3", "tap Next", "type #1 120.5", "tap Next", "pick #1 March", "pick #2 2024", "tap Next", "type #1 12", "tap Next", "type #1 4", "tap Next",
                    "tap #1", "type #3 Cai", "tap #4", "pick #3 Cairo", "type #6 Alex", "tap #7", "pick #6 Alexandria", "tap Next", "type #1 Bus");
                Assert.Contains("\"Part B\"", device.Do("tap Next"));
                Assert.Contains("\"Lost documents\"", Run(device, "tap #2", "tap Next"));
                // The Preview button appears only once the last question is reached.
                Assert.Contains("Preview: Button", Run(device, "tap #2", "tap Next", "tap #1", "type #3 Broken arm", "tap Next"));

                var details = device.Do("tap Preview");
                Assert.Contains("== SurveyAnswerDetailsActivity", details);
                // Expected answers are shown in their display form: bullets for choices, one line
                // per language, a time with seconds, month and year together, and a score with
                // "points".
                foreach (var answer in new[] { "Ali", "Five people", "• Student", "• Legal aid", "• Arabic\n• French", "Cairo", "07:30:00", "No", "3", "120.5",
                    "March 2024", "12 points", "4", "From Cairo to Alexandria", "Bus", "Broken arm" })
                    Assert.Contains("\"" + answer + "\"", details);
            }
        }

        [Fact]
        public void Branching_asks_before_dropping_the_old_path()
        {
            using (var device = SurveysOnNewPhone("amal@example.org", "amal-pass", NewData()))
            {
                StartInterview(device, "Rana");
                // "menu Questions" opens the drawer used here to jump to a question by its title
                // prefix.
                Assert.Contains("Drawer: DrawerLayout (open)", device.Do("menu Questions"));
                Run(device, "pick LeftDrawer 8. Have you moved", "tap #1");
                // With the first choice on question 8, Next lands on question 12 rather than 9.
                Assert.Contains("\"12. When were you on the road?\"", device.Do("tap Next"));
                Assert.Contains("\"11. When did you arrive?\"", Run(device, "type #1 12", "tap Previous"));

                // Changing question 8 to the second choice and moving on asks before the old path
                // is dropped. "Stay" keeps question 8 on screen, and "Go on" moves to question 9.
                Assert.Contains("-- dialog \"Conditional question\"", Run(device, "pick LeftDrawer 8. Have you moved", "tap #2", "tap Next"));
                Assert.Contains("\"8. Have you moved in the last year?\"", device.Do("answer Stay"));
                Assert.Contains("\"9. How many people travelled with you?\"", Run(device, "tap Next", "answer Go on"));
                Assert.Contains("#1: EditText \"1\"", device.Do("pick LeftDrawer 12. When were you"));
            }
        }

        [Fact]
        public async Task Answer_details_mark_unanswered_then_edit_submit_and_send()
        {
            var data = NewData();
            var device = SurveysOnNewPhone("amal@example.org", "amal-pass", data);
            try
            {
                // The location is set before the interview starts; it is checked on the
                // server-side answer further down.
                device.Do("gps 30.05 31.25");
                StartInterview(device, "Huda");
                var details = ToDetails(device);
                // Answered questions have no background marker. Unanswered question 2 is marked
                // with the `#FFFFFF00` background.
                Assert.Contains("\"1. What is your first name?\"\n", details);
                Assert.Contains("\"Huda\"", details);
                Assert.Contains("\"2. Describe your household.\" (background #FFFFFF00)", details);

                // Editing returns to the first question, and the new name replaces the old one in
                // the details.
                Run(device, "tap EditSurvey", "type #1 Hala");
                Assert.Contains("\"Hala\"", ToDetails(device));
                Run(device, "tap SubmitSurvey", "answer My surveys");
                // Conducting again asks for consent first; answering No returns to the details of
                // the saved answer.
                Assert.Contains("-- dialog \"Consent\"", device.Do("tap ConductSurveyAgain"));
                Assert.Contains("== SurveyAnswerDetailsActivity", device.Do("answer No"));

                // Restarting sends the queued answer. The test then signs in through the API and
                // looks for the answer whose serialized answers contain "Hala". `Single` fails if
                // no answer matches, or more than one does.
                device = Reopen(device, data);
                var login = await new IdentityAPI().AuthenticateAsync(new Login { Email = "amal@example.org", UnencryptedPassword = "amal-pass" });
                var held = (await new SurveyAnswerAPI().GetSurveyAnswersAsync(SurveyId, login.UserSessionId)).SurveyAnswers
                    .Single(a => JsonConvert.SerializeObject(a.Answers).Contains("\"Hala\""));
                // Both coordinates are compared to 3 decimal places.
                Assert.Equal(30.05, held.Location.Lat, 3);
                Assert.Equal(31.25, held.Location.Lng, 3);
            }
            finally
            {
                device.Dispose();
            }
        }

        [Fact]
        public void Answer_list_refresh_submit_approve_update_id_and_media()
        {
            string amalData = NewData(), karimData = NewData();
            // Two phones with separate data directories, one per seed user.
            var karim = SurveysOnNewPhone("karim@example.org", "karim-pass", karimData);
            var amal = SurveysOnNewPhone("amal@example.org", "amal-pass", amalData);
            try
            {
                StartInterview(karim, "Karim's guest");
                ToDetails(karim);
                Run(karim, "tap SubmitSurvey", "answer My surveys");
                // The first phone submits and restarts, so its submitted answer reaches the server
                // before the other phone refreshes.
                karim = Reopen(karim, karimData);

                StartInterview(amal, "Amal's guest");
                // This answer is left in progress on purpose, then the answer list opens from the
                // survey's menu.
                Run(amal, "tap Next", "back", "pick List 0", "answer View all answers");
                var list = amal.Do("menu Refresh");
                Assert.Matches("\"Submitted\" .* \"Karim Nasser", list);
                // Submits the local in-progress answer, approves the other user's answer, and
                // updates its tracking ID. Each of these is queued until the restart.
                Run(amal, "pick List In progress", "answer Submit", "pick List Karim Nasser", "answer Approve", "pick List Karim Nasser", "answer Update tracking ID");
                Assert.Contains("== SurveyAnswerMediaActivity", Run(amal, "pick List Karim Nasser", "answer Media"));

                amal = Reopen(amal, amalData);
                list = Run(amal, "pick List 0", "answer View all answers", "menu Refresh");
                Assert.DoesNotContain("In progress", list);
                // After the restart nothing is left in progress. The other user's answer shows a
                // tracking ID of two capital letters, a dash and four digits, next to "Approved".
                Assert.Matches("\"[A-Z]{2}-[0-9]{4}\" \\| \"Approved\" .* \"Karim Nasser", list);

                // The first phone's refreshed list has one row.
                Assert.Contains("List: ListView (1 rows)", Run(karim, "pick List 0", "answer View all answers", "menu Refresh"));
            }
            finally
            {
                karim.Dispose();
                amal.Dispose();
            }
        }

        [Fact]
        public void Answer_media_listed_uploaded_and_submitted()
        {
            var data = NewData();
            var device = SurveysOnNewPhone("amal@example.org", "amal-pass", data);
            try
            {
                StartInterview(device, "Samir");
                // Both media items are attached to question 1 before the answer is submitted.
                Run(device, "tap AddPicture", "file " + NewFile("photo.jpg"), "tap AddAudio", "file " + NewFile("voice.mp3"), "tap btnStart", "tap btnStop", "tap btnSave");
                ToDetails(device);
                var media = Run(device, "tap SubmitSurvey", "answer Manage media");
                Assert.Contains("[0] \"Q1. What is your first name?\" | \"Image\" | \"Not submitted\"", media);
                Assert.Contains("[1] \"Q1. What is your first name?\" | \"Audio\" | \"Not submitted\"", media);
                // Submitting media is refused while the answer exists only on the phone.
                Assert.Contains("toast: error: Please save the survey answer first", device.Do("menu Submit"));

                device = Reopen(device, data);
                // After one restart the answer is on the server, so the first media item can be
                // uploaded, and then all of them submitted after confirming.
                Run(device, "pick List 0", "answer View all answers", "pick List 0", "answer Media");
                Assert.Contains("toast: success: Saved", Run(device, "pick List 0", "answer Upload"));
                Assert.Contains("toast: success: Saved", Run(device, "menu Submit", "answer Yes"));

                device = Reopen(device, data);
                media = Run(device, "pick List 0", "answer View all answers", "pick List 0", "answer Media");
                // A second restart reloads the list, which shows both items as submitted.
                Assert.Contains("[0] \"Q1. What is your first name?\" | \"Image\" | \"Submitted\"", media);
                Assert.Contains("[1] \"Q1. What is your first name?\" | \"Audio\" | \"Submitted\"", media);
            }
            finally
            {
                device.Dispose();
            }
        }

        [Fact]
        public void Pie_and_bar_charts_of_the_local_answers()
        {
            using (var device = SurveysOnNewPhone("amal@example.org", "amal-pass", NewData()))
            {
                // Three interviews: two choose #1 with 3 people and one chooses #2 with 5. This
                // gives Yes=2 and No=1, and for the people question two counts of 3 and one count
                // of 5.
                foreach (var (choice, people) in new[] { ("#1", "3"), ("#1", "3"), ("#2", "5") })
                {
                    StartInterview(device, "Nour");
                    Run(device, "tap Next", "menu Questions", "pick LeftDrawer 8. Have you moved", "tap " + choice, "tap Next",
                        "menu Questions", "pick LeftDrawer 9. How many people", "type #1 " + people, "tap Next", "back");
                }
                Run(device, "pick List 0", "answer Visualize");
                Assert.Contains("PlotView: PlotView pie[Yes=2, No=1]", Run(device, "pick List Have you moved", "answer Pie chart"));
                Assert.Contains("PlotView: PlotView bars[2, 1]", Run(device, "back", "pick List Have you moved", "answer Bar chart"));
                // A number chart counts its answers, not its distinct values.
                var numbers = Run(device, "back", "pick List How many people", "answer Bar chart");
                Assert.Contains("Stats: TextView \"3 responses\"", numbers);
                Assert.Contains("PlotView: PlotView bars[2, 1]", numbers);
                // No interview here answers this question, so choosing it gives the no-data dialog
                // instead of a chart menu.
                Assert.Contains("-- dialog: Sorry, there is no relevant answers data available for visualization", Run(device, "back", "pick List Which services"));
            }
        }
    }
}
