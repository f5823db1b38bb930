/*
 * Exercises the task screens end to end: each test seeds data on the backend through the REST task
 * API, drives a Device with text commands whose returned screen text the assertions search, and
 * then checks what the backend holds. The final checks run inside ProjectTests.Reopen on the same
 * device folder, after the first Device has been disposed. Tests share the "Backend" collection
 * and sign in as the same user, so one session string serves both direct API calls and device
 * sign-in.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Footprints.Core.API;
using Footprints.Core.Tasks;
using Footprints.Payload;
using Footprints.Payload.REST;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// Tasks, their form and media, on the device against the backend replacement.
    /// </summary>
    [Collection("Backend")]
    public class TaskTests
    {
        /// <summary>
        /// Base address handed to every Device this class creates.
        /// </summary>
        readonly string _api;
        /// <summary>
        /// Session for Amal, used for every direct TaskAPI call so that seeded tasks belong to the
        /// user who signs in on the device.
        /// </summary>
        readonly string _session;

        public TaskTests(BackendServer server)
        {
            _api = ApiConfig.BaseUrl;
            _session = ProjectTests.Session("amal@example.org");
        }

        /// <summary>A task of the backend's own, made by Amal.</summary>
        Guid NewTask(string title, TaskStatusType status = TaskStatusType.Active, Guid? projectId = null, string projectName = null)
        {
            // The status enum is converted to the payload's status object because TaskItem carries
            // that object, not the enum.
            var task = new TaskItem { Id = Guid.NewGuid(), Title = title, Status = TaskStatusMap.Convert(status) };
            if (projectId != null)
                task.Project = new ProjectItem { Id = projectId.Value, Name = projectName };
            // Blocks until the backend has stored the task, so a later refresh on the device can
            // list it.
            new TaskAPI().UpdateTaskAsync(_session, task).Wait();
            return task.Id;
        }

        /// <summary>
        /// Blocking read of a task together with its media, used for the final backend checks.
        /// </summary>
        TaskItem Held(Guid id) => new TaskAPI().GetTaskWithMediaAsync(_session, id).Result.Task;

        [Fact]
        public void Task_lists_from_home_drawer_and_project_add_complete_and_delete()
        {
            var project = ProjectTests.NewProject("Salt flats");
            var permits = NewTask("Check permits", projectId: project);
            NewTask("Old notes");
            var folder = ProjectTests.NewFolder();
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                ProjectTests.SignIn(device, "amal@example.org");
                device.Do("tap OpenTasks");
                var list = device.Do("menu Refresh");
                Assert.Contains("\"Check permits\"", list);
                Assert.Contains("\"Old notes\"", list);
                // Reads the current row count from text such as "List: ListView (2 rows)", so the
                // checks below need no fixed count.
                var rows = int.Parse(Regex.Match(list, @"List: ListView \((\d+) rows\)").Groups[1].Value);
                // Tapping AddTask with no title typed must leave the count unchanged; with 2 rows
                // the screen still shows 2.
                Assert.Contains($"List: ListView ({rows} rows)", device.Do("tap AddTask"));

                device.Do("type TaskTitle Book a boat");
                var added = device.Do("tap AddTask");
                // Once a title is typed the same tap adds one row, so 2 becomes 3.
                Assert.Contains($"List: ListView ({rows + 1} rows)", added);
                Assert.Contains("\"Book a boat\"", added);
                Assert.Contains("options: Details | Edit | Mark as completed | Delete | Cancel", device.Do("pick List Check permits"));
                device.Do("answer Mark as completed");
                // A completed task no longer offers "Mark as completed".
                Assert.Contains("options: Details | Edit | Delete | Cancel", device.Do("pick List Check permits"));
                device.Do("answer Cancel");
                device.Do("pick List Old notes");
                // After the delete, the returned screen no longer shows the task.
                Assert.DoesNotContain("Old notes", device.Do("answer Delete"));

                device.Do("back");
                // The drawer's Tasks entry must show the task added from the home screen.
                Assert.Contains("\"Book a boat\"", device.Do("pick LeftDrawer Tasks"));
                device.Do("back");
                device.Do("pick LeftDrawer Projects");
                device.Do("menu Refresh");
                device.Do("pick List Salt flats");
                var projectTasks = device.Do("answer Tasks");
                // Only the task seeded with this project's id is listed under the project, so
                // exactly one row is expected.
                Assert.Contains("List: ListView (1 rows)", projectTasks);
                Assert.Contains("\"Check permits\"", projectTasks);
            }
            using (ProjectTests.Reopen(_api, folder))
            {
                var held = new TaskAPI().GetUserTasksAsync(_session, 1).Result.Tasks;
                // The added task and the one marked completed are told apart by their stored
                // status ids.
                Assert.Equal(10, held.Single(t => t.Title == "Book a boat").Status.Id);
                Assert.Equal(20, held.Single(t => t.Id == permits).Status.Id);
            }
        }

        [Fact]
        public void Task_form_edits_every_field_and_the_saved_task_reaches_the_backend()
        {
            // The 3 given here is the value later expected as the delegate's user id.
            var project = ProjectTests.NewProject("Reed beds", 3);
            // Seeded as completed and linked to the project by id and name, so the details screen
            // can show both before any edit.
            var id = NewTask("Count birds", TaskStatusType.Completed, project, "Reed beds");
            var due = DateTime.Today.AddDays(30);
            var folder = ProjectTests.NewFolder();
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                ProjectTests.SignIn(device, "amal@example.org");
                device.Do("pick LeftDrawer Projects");
                device.Do("menu Refresh");
                device.Do("pick List Reed beds");
                device.Do("answer Tasks");
                device.Do("menu Refresh");
                device.Do("pick List Count birds");
                var details = device.Do("answer Details");
                Assert.Contains("TaskProject: TextView \"Reed beds\"", details);
                Assert.Contains("Status: TextView \"Completed\"", details);
                device.Do("back");

                device.Do("pick List Count birds");
                device.Do("answer Edit");
                device.Do("type TaskTitle Count herons");
                device.Do("type TaskDescription Along the east bank");
                device.Do("type TaskTags herons");
                device.Do("pick Members Lina");
                device.Do("tap Delegated");
                device.Do("tap TaskDueDate");
                // A date one day in the past is rejected with an inline error.
                Assert.Contains("[error: The due date cannot be in the past]", device.Do("answer " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")));
                // While the error stands, Save keeps the form open.
                Assert.Contains("== TaskFormActivity", device.Do("tap Save"));
                device.Do("tap TaskDueDate");
                // A date 30 days ahead clears the error, and Save then returns to a list showing
                // the new title.
                Assert.DoesNotContain("[error:", device.Do("answer " + due.ToString("yyyy-MM-dd")));
                Assert.Contains("\"Count herons\"", device.Do("tap Save"));

                device.Do("pick List Count herons");
                details = device.Do("answer Details");
                Assert.Contains("Member: TextView \"Lina Haddad\"", details);
                Assert.Contains("Status: TextView \"Delegated\"", details);
                Assert.Contains("TaskTags: TextView \"herons\"", details);
            }
            using (ProjectTests.Reopen(_api, folder))
            {
                var held = Held(id);
                // Array equality compares element by element, so the stored due date must equal
                // today plus 30 days at midnight.
                Assert.Equal(new object[] { "Count herons", "Along the east bank", "herons", due, 3, 40 },
                    new object[] { held.Title, held.Description, held.Tag, held.DueDate, held.DelegatedTo.UserId, held.Status.Id });
            }
        }

        [Fact]
        public void Media_renamed_on_the_media_screen_stays_when_the_task_form_saves()
        {
            var folder = ProjectTests.NewFolder();
            var picture = Path.Combine(folder, "pier.png");
            // Writes the shared test image to a real file that the device's "file" command can
            // pick.
            File.WriteAllBytes(picture, Convert.FromBase64String(ProjectTests.Picture));
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                ProjectTests.SignIn(device, "amal@example.org");
                device.Do("tap OpenTasks");
                device.Do("type TaskTitle Map the pier");
                device.Do("tap AddTask");
                device.Do("pick List Map the pier");
                device.Do("answer Edit");
                // Saves the form, attaches the picture titled "Pier", then renames it to "Pier at
                // dawn" on the media screen and goes back to the form.
                foreach (var command in new[] { "menu action_save", "answer Add an image", "answer Pick an image", "file " + picture, "type txtDialogTitle Pier", "tap btnDialogSave",
                    "menu Media", "pick ImageGrid Pier", "answer Edit image", "type txtTitleEditMedia Pier at dawn", "tap btnEditMediaOk", "back" })
                    device.Do(command);
                device.Do("tap TaskDueDate");
                device.Do("answer " + DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"));
                // Saving the form after the rename returns to the task list.
                Assert.Contains("== TaskListEntryActivity", device.Do("tap Save"));
                device.Do("pick List Map the pier");
                device.Do("answer Edit");
                // Opening the form again must show the name given on the media screen, not the one
                // typed in the dialog.
                Assert.Contains("[0] \"Pier at dawn\"", device.Do("menu Media"));
            }
        }

        [Fact]
        public void Image_attached_on_the_device_is_uploaded_and_the_resources_list_what_the_backend_holds()
        {
            var id = NewTask("Film the quay");
            // A video is stored on the backend before the device starts, so it can only appear on
            // the device after a refresh.
            new TaskAPI().UploadMediaAsync(_session, new TaskMedia { Id = Guid.NewGuid(), TaskId = id, Type = MediaType.Video, Name = "Dock clip", FileName = "dock.mp4", Content = new byte[] { 1, 2, 3 } }).Wait();
            var folder = ProjectTests.NewFolder();
            var picture = Path.Combine(folder, "quay.png");
            File.WriteAllBytes(picture, Convert.FromBase64String(ProjectTests.Picture));
            using (var device = new Device(_api, Path.Combine(folder, "device")))
            {
                ProjectTests.SignIn(device, "amal@example.org");
                device.Do("tap OpenTasks");
                device.Do("menu Refresh");
                device.Do("pick List Film the quay");
                device.Do("answer Edit");
                device.Do("menu action_save");
                device.Do("answer Add an image");
                device.Do("answer Pick an image");
                // Picking the file brings back the "Add an image" dialog for the title.
                Assert.Contains("-- dialog \"Add an image\"", device.Do("file " + picture));
                device.Do("type txtDialogTitle Quay");
                Assert.Contains("toast: success: Image Added", device.Do("tap btnDialogSave"));

                var media = device.Do("menu Media");
                Assert.Contains("[0] \"Quay\"", media);
                // The backend's video is not listed yet because the media screen has not been
                // refreshed.
                Assert.Contains("VideoGrid: GridView (0 rows)", media);
                // The option that queues the upload is labelled with the "delete" string.
                Assert.Contains("options: View image | Edit image | Delete image | Delete | Cancel", device.Do("pick ImageGrid Quay"));
                device.Do("answer Delete");
                // The refresh lists the backend's video as the first video.
                Assert.Contains("[0] \"Dock clip\"", device.Do("menu Refresh"));
            }
            using (ProjectTests.Reopen(_api, folder))
                Assert.Equal("Quay", Held(id).Images.Single().Name);
        }
    }
}
