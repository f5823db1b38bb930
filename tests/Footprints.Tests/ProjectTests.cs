/*
 * Checks projects end to end: some projects are made straight through the API, others on the
 * device, and the results are read back from the backend. A test signs in on a device whose data
 * sits in a new folder, acts, and disposes the device. Reopen then starts a new device on the same
 * data and waits until the pending-action queue is empty, so offline changes have reached the
 * backend before Held reads them. The helpers derive each account's password from its email and
 * use user 1's session for backend calls. Each test uses its own project names because the backend
 * is shared across the collection and Held expects exactly one match.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Footprints.Core.API;
using Footprints.Payload.REST;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// Projects, their members and media, on the device against the backend replacement.
    /// </summary>
    [Collection("Backend")]
    public class ProjectTests
    {
        /// <summary>
        /// Base64 bytes written out as the picture file that the photo test hands to the device.
        /// </summary>
        internal const string Picture = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";
        readonly string _api;

        public ProjectTests(BackendServer server)
        {
            _api = ApiConfig.BaseUrl;
        }

        /// <summary>A new folder for one test: the device's data and the files handed to it.</summary>
        internal static string NewFolder() => Directory.CreateTempSubdirectory("footprints-test-").FullName;

        /// <summary>
        /// The password is the email's local part plus -pass, so an address with local part x signs
        /// in with x-pass; Result blocks until the API answers.
        /// </summary>
        internal static string Session(string email) =>
            new IdentityAPI().AuthenticateAsync(new Login { Email = email, UnencryptedPassword = email.Split('@')[0] + "-pass" }).Result.UserSessionId;

        /// <summary>A project of the backend's own, made by Amal, with Amal as coordinator and the other users as members.</summary>
        internal static Guid NewProject(string name, params int[] members)
        {
            // User 1 always comes first as the only coordinator, and each given id joins as a
            // plain member, so NewProject(name, 2) yields members 1 (coordinator) and 2.
            var project = new ProjectItem
            {
                Id = Guid.NewGuid(), Name = name, Description = name + " fieldwork",
                Members = new[] { new MemberItem { UserId = 1, IsCoordinator = true } }.Concat(members.Select(m => new MemberItem { UserId = m })).ToList()
            };
            // Saved with user 1's session and waited on, so the project is on the backend before
            // any device fetches it.
            new ProjectAPI().UpdateProjectAsync(Session("amal@example.org"), project).Wait();
            return project.Id;
        }

        /// <summary>The first sign-in on a new phone, up to Home.</summary>
        internal static string SignIn(Device device, string email)
        {
            return AccountTests.SignIn(device, email, email.Split('@')[0] + "-pass");
        }

        /// <summary>
        /// Starts the phone again on the same data: the PIN sign-in reaches Home, whose service sends
        /// the pending-action queue at once; returns on Home once the queue is empty.
        /// </summary>
        internal static Device Reopen(string api, string data)
        {
            // Adds the device subfolder itself, so callers pass the folder from NewFolder,
            // matching the path the first device used.
            var device = new Device(api, Path.Combine(data, "device"));
            device.Do("type Pin 1234");
            device.Do("tap Login");
            device.Do("pick LeftDrawer Pending Actions");
            // Refreshes up to 100 times with 200 ms pauses, which is about 20 seconds plus refresh
            // time, until the queue list is empty.
            for (int i = 0; i < 100 && !device.Do("menu Refresh").Contains("List: ListView (0 rows)"); i++)
                Thread.Sleep(200);
            // Fails here if the queue never emptied, rather than handing back a device whose
            // changes are still unsent.
            Assert.Contains("List: ListView (0 rows)", device.Screen);
            device.Do("back");
            return device;
        }

        /// <summary>
        /// Reads the project from user 1's project list on the backend; Single fails if there is no
        /// match or if several projects share that name.
        /// </summary>
        ProjectItem Held(string name) =>
            new ProjectAPI().GetUserProjectsAsync(Session("amal@example.org"), 1).Result.Projects.Single(p => p.Name == name);

        [Fact]
        public void Project_list_refreshes_and_its_action_sheet_opens_details_surveys_tasks_and_media()
        {
            NewProject("Lighthouse walk", 3);
            using (var device = new Device(_api, Path.Combine(NewFolder(), "device")))
            {
                SignIn(device, "lina@example.org");
                // The project exists only on the backend, so the local list lacks it until Refresh
                // fetches it.
                Assert.DoesNotContain("Lighthouse walk", device.Do("pick LeftDrawer Projects"));
                Assert.Contains("\"Lighthouse walk\"", device.Do("menu Refresh"));
                Assert.Contains("options: Edit project | Surveys | Tasks | Project media | Cancel", device.Do("pick List Lighthouse walk"));

                var details = device.Do("answer Edit project");
                Assert.Contains("== ProjectDetailsActivity", details);
                Assert.Contains("Name: TextView \"Lighthouse walk\"", details);
                Assert.Contains("\"Amal Hassan (amal@example.org) - coordinator\"", details);
                Assert.Contains("\"Lina Haddad (lina@example.org)\"", details);
                // The account is signed in as a plain member, so the details screen offers no
                // AddMember.
                Assert.DoesNotContain("AddMember", details);
                device.Do("back");
                // Back leaves the chosen screen, so the action sheet is opened again before each
                // choice.
                device.Do("pick List Lighthouse walk");
                Assert.Contains("== SurveyListActivity", device.Do("answer Surveys"));
                device.Do("back");
                device.Do("pick List Lighthouse walk");
                Assert.Contains("== TaskListEntryActivity", device.Do("answer Tasks"));
                device.Do("back");
                device.Do("pick List Lighthouse walk");
                Assert.Contains("== ProjectMediaActivity", device.Do("answer Project media"));
            }
        }

        [Fact]
        public void Created_project_opens_with_its_creator_as_coordinator_and_reaches_the_backend()
        {
            var folder = NewFolder();
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                SignIn(device, "amal@example.org");
                device.Do("pick LeftDrawer Projects");
                device.Do("menu Add");
                var empty = device.Do("tap Create");
                // Create with both fields empty stays on the form and flags each field.
                Assert.Contains("ProjectName: EditText \"\" [error: Please enter a project name]", empty);
                Assert.Contains("ProjectDescription: EditText \"\" [error: Please enter a project description]", empty);

                device.Do("type ProjectName Harbour census");
                device.Do("type ProjectDescription Boats and crews");
                var details = device.Do("tap Create");
                Assert.Contains("== ProjectDetailsActivity", details);
                Assert.Contains("Name: TextView \"Harbour census\"", details);
                Assert.Contains("[0] \"Amal Hassan (amal@example.org) - coordinator\"", details);
            }
            // Reopen sends the queued creation, after which the backend holds the description and
            // user 1 as its coordinator.
            using (Reopen(_api, folder))
            {
                var held = Held("Harbour census");
                Assert.Equal("Boats and crews", held.Description);
                Assert.Equal(1, held.Members.Single(m => m.IsCoordinator).UserId);
            }
        }

        [Fact]
        public void Coordinator_adds_edits_and_removes_members_and_saved_members_reach_the_backend()
        {
            NewProject("Olive groves", 2);
            var folder = NewFolder();
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                SignIn(device, "amal@example.org");
                device.Do("pick LeftDrawer Projects");
                device.Do("menu Refresh");
                device.Do("pick List Olive groves");
                device.Do("answer Edit project");
                // The member spinner lists every account, including accounts already in the
                // project.
                Assert.Contains("of: \"Amal Hassan\" / \"Karim Nasser\" / \"Lina Haddad\"", device.Do("tap AddMember"));
                device.Do("pick dialog_member_spinner_member Karim");
                // Picking an existing member shows the error inside the dialog instead of adding a
                // duplicate.
                Assert.Contains("dialog_member_txt_error: TextView \"This member is already in the project\"", device.Do("tap dialog_member_btn_add"));
                device.Do("pick dialog_member_spinner_member Lina");
                Assert.Contains("\"Lina Haddad (lina@example.org)\"", device.Do("tap dialog_member_btn_add"));

                device.Do("pick MemberList Lina");
                Assert.Contains("-- dialog \"Edit member\"", device.Do("answer Edit"));
                device.Do("tap dialog_member_chk_coordinator");
                Assert.Contains("\"Lina Haddad (lina@example.org) - coordinator\"", device.Do("tap dialog_member_btn_add"));
                device.Do("pick MemberList Karim");
                Assert.DoesNotContain("Karim", device.Do("answer Delete"));
                // The member changes stay local until Save, and Reopen below then sends them.
                Assert.Contains("toast: success: Saved", device.Do("tap Save"));
            }
            using (Reopen(_api, folder))
            {
                // Each member becomes its id, plus " coordinator" when flagged, ordered by id, so
                // the expected pair means user 2 was removed and user 3 was added and promoted.
                var members = Held("Olive groves").Members.OrderBy(m => m.UserId).Select(m => m.UserId + (m.IsCoordinator ? " coordinator" : ""));
                Assert.Equal(new[] { "1 coordinator", "3 coordinator" }, members);
            }
        }

        [Fact]
        public void Picture_with_a_title_is_listed_in_the_project_media_and_submitted()
        {
            NewProject("Fish market");
            var folder = NewFolder();
            var picture = Path.Combine(folder, "stalls.png");
            // Writes the picture into the test folder for the file command to hand over.
            File.WriteAllBytes(picture, Convert.FromBase64String(Picture));
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                SignIn(device, "amal@example.org");
                device.Do("pick LeftDrawer Projects");
                device.Do("menu Refresh");
                device.Do("pick List Fish market");
                device.Do("answer Edit project");
                device.Do("menu Add media");
                device.Do("answer Take a photo");
                Assert.Contains("-- dialog \"Upload an image\"", device.Do("file " + picture));
                // Saving before a title is entered leaves the upload dialog open.
                Assert.Contains("-- dialog \"Upload an image\"", device.Do("tap dlg_projects_btnSave"));

                device.Do("type txt_title Stalls");
                device.Do("type txt_description Morning catch");
                device.Do("type txt_tags market fish");
                // The toast only promises a later upload, while the image is listed locally at
                // once.
                Assert.Contains("toast: success: Image will be uploaded soon", device.Do("tap dlg_projects_btnSave"));
                var media = device.Do("menu View media");
                Assert.Contains("ImageGrid: GridView (1 rows)", media);
                Assert.Contains("[0] \"Stalls\"", media);
                device.Do("pick ImageGrid Stalls");
                // Submitting queues the upload, which the next Reopen sends.
                device.Do("answer Submit photo");
            }
            using (var device = Reopen(_api, folder))
            {
                device.Do("pick LeftDrawer Projects");
                device.Do("pick List Fish market");
                device.Do("answer Project media");
                // Shown as submitted once the backend has taken the upload.
                Assert.Contains("options: View photo | Delete photo | Submitted | Cancel", device.Do("pick ImageGrid Stalls"));
            }
        }
    }
}
