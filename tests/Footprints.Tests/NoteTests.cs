/*
 * Drives a scripted device through the app's note screens against the shared backend, asserting on
 * the screen text each command returns. Each test signs in, sends text commands such as tap, type,
 * pick, answer and menu, and checks the resulting screen. The tests cover adding and editing a
 * note, attachments from files written to a temporary folder, and deleting a note after a
 * confirmation. A note list row shows the title followed by four counts, one per attachment kind
 * in the order image, video, audio, file, as the 1/1/1/1 and 1/1/1/0 rows show.
 */
using System;
using System.IO;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// Tests in the "Backend" collection share its fixture, and xUnit does not run them in parallel
    /// with one another.
    /// </summary>
    [Collection("Backend")]
    public class NoteTests
    {
        readonly string _api;

        /// <summary>
        /// xUnit supplies the BackendServer fixture of the collection here; the address the devices
        /// use comes from ApiConfig.BaseUrl.
        /// </summary>
        public NoteTests(BackendServer server)
        {
            _api = Footprints.Core.API.ApiConfig.BaseUrl;
        }

        /// <summary>
        /// Starts a new device with the test account and fails the test unless sign-in lands on
        /// Home; the caller disposes the returned device.
        /// </summary>
        Device SignIn()
        {
            var device = new Device(_api);
            Assert.Contains("== HomeActivity", AccountTests.SignIn(device, "amal@example.org", "amal-pass"));
            return device;
        }

        [Fact]
        public void A_note_is_added_from_home_then_edited_from_the_list()
        {
            using (var device = SignIn())
            {
                Assert.Contains("== NoteFormActivity", device.Do("tap AddNote"));
                // Saving with an empty title keeps the form open and marks the title field, so the
                // later Save is the first one that stores the note.
                Assert.Contains("NoteTitle: EditText \"\" [error: Please enter a title]", device.Do("tap Save"));
                device.Do("type NoteTitle Market visit");
                device.Do("type NoteBody Prices went up");
                Assert.Contains("toast: success: Note Saved", device.Do("tap Save"));

                // menu up returns to Home, whose drawer opens the note list; the new note has zero
                // attachments of every kind.
                device.Do("menu up");
                Assert.Contains("[0] \"Market visit\" | \"0\" | \"0\" | \"0\" | \"0\"", device.Do("pick LeftDrawer Notes"));
                // Picking the row reopens the form with the stored body, so the following Save
                // edits this note.
                Assert.Contains("NoteBody: EditText \"Prices went up\"", device.Do("pick List Market visit"));
                device.Do("type NoteTitle Market visit, day 2");
                Assert.Contains("toast: success: Note Saved", device.Do("tap Save"));
                // The list still has one row after the second save, so the edit replaced the note
                // rather than adding another.
                var list = device.Do("menu up");
                Assert.Contains("[0] \"Market visit, day 2\"", list);
                Assert.Contains("List: ListView (1 rows)", list);
            }
        }

        [Fact]
        public void Attachments_are_added_listed_renamed_and_deleted()
        {
            // A uniquely named temp folder holds one small file per attachment kind; the device's
            // file command supplies these paths whenever the app waits for a pick.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "footprints-notes-" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (var name in new[] { "photo.jpg", "clip.mp4", "voice.3gp", "form.pdf" })
                File.WriteAllText(Path.Combine(folder, name), name);
            using (var device = SignIn())
            {
                device.Do("pick LeftDrawer Notes");
                device.Do("menu Refresh");
                // Typing a title and saving creates the note that the attachments below are added
                // to.
                device.Do("type NoteTitle Interviews");
                device.Do("tap Save");
                // Each tuple holds the answer to the kind dialog, the answer to the source dialog,
                // the file to pick and the attachment title.
                foreach (var (kind, source, file, title) in new[] {
                    ("Add an image", "Pick from the gallery", "photo.jpg", "Stall"),
                    ("Add a video", "Pick from the gallery", "clip.mp4", "Street"),
                    ("Add audio", "Record audio", "voice.3gp", "Vendor") })
                {
                    device.Do("menu Add attachment");
                    device.Do("answer " + kind);
                    device.Do("answer " + source);
                    device.Do("file " + Path.Combine(folder, file));
                    device.Do("type txtAttachmentTitle " + title);
                    device.Do("tap btnSaveAttachment");
                }
                // The file kind leaves the app for a pick intent and waits there until the file
                // command answers it.
                device.Do("menu Add attachment");
                Assert.Contains("outside app: com.sec.android.app.myfiles.PICK_DATA (waiting", device.Do("answer Add a file"));
                device.Do("file " + Path.Combine(folder, "form.pdf"));
                // Saving without a title reopens the File dialog instead of storing the
                // attachment; only the titled save reports File Added.
                Assert.Contains("-- dialog \"File\"", device.Do("tap btnSaveAttachment"));
                device.Do("type txtAttachmentTitle Consent");
                Assert.Contains("toast: success: File Added", device.Do("tap btnSaveAttachment"));

                // With one attachment of each kind, all four counts in the row read 1.
                Assert.Contains("[0] \"Interviews\" | \"1\" | \"1\" | \"1\" | \"1\"", device.Do("menu up"));
                device.Do("pick List Interviews");
                var attachments = device.Do("menu Attachments");
                foreach (var title in new[] { "Stall", "Street", "Vendor", "Consent" })
                    Assert.Contains("\"" + title + "\"", attachments);

                // The first image's sheet offers Rename; the update reloads the grid and its first
                // row carries the new title.
                device.Do("pick ImageGrid 0");
                device.Do("answer Rename");
                device.Do("type editText Fruit stall");
                Assert.Contains("[0] \"Fruit stall\"", device.Do("tap editPerformUpdateButton"));
                // The reloaded grid opens one sheet.
                device.Do("pick ImageGrid 0");
                Assert.DoesNotContain("options:", device.Do("answer Cancel"));
                device.Do("pick FileGrid 0");
                // Open with passes the stored file path to a view intent with a wildcard MIME
                // type; back returns from it.
                Assert.Contains("opened: android.intent.action.VIEW file://" + Path.Combine(folder, "form.pdf") + " */*", device.Do("answer Open with"));
                device.Do("back");
                device.Do("pick FileGrid 0");
                // Deleting the only file empties the file grid.
                Assert.Contains("FileGrid: GridView (0 rows)", device.Do("answer Delete"));
                // The note form's Save keeps what the attachments screen changed.
                device.Do("menu up");
                Assert.Contains("toast: success: Note Saved", device.Do("tap Save"));
                // The counts drop to 1/1/1/0, and the image keeps its new title after the note's
                // save.
                Assert.Contains("[0] \"Interviews\" | \"1\" | \"1\" | \"1\" | \"0\"", device.Do("menu up"));
                device.Do("pick List Interviews");
                Assert.Contains("[0] \"Fruit stall\"", device.Do("menu Attachments"));
            }
            // Removes the temporary folder together with its four files.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void A_note_is_deleted_after_the_confirmation_and_home_shows()
        {
            using (var device = SignIn())
            {
                device.Do("tap AddNote");
                device.Do("type NoteTitle Draft");
                device.Do("tap Save");
                // Delete first asks for confirmation; Cancel keeps the note form open.
                Assert.Contains("-- dialog \"Confirm\": Delete this note?", device.Do("menu Delete"));
                Assert.Contains("== NoteFormActivity", device.Do("answer Cancel"));
                device.Do("menu Delete");
                // OK deletes the note and returns to Home, and the empty note list shows the note
                // is gone.
                Assert.Contains("== HomeActivity", device.Do("answer OK"));
                Assert.Contains("List: ListView (0 rows)", device.Do("pick LeftDrawer Notes"));
            }
        }
    }
}
