/*
 * Drives the scripted device through the survey screens and, for changes the backend has to keep,
 * checks them by polling the backend's survey and question bank APIs directly. Those tests make
 * their own survey with NewSurvey, sign in on a fresh data folder, act on the phone, then restart
 * the device on the same folder with PinIn so its pending actions are sent, and poll with the Func
 * overload of Until. The string overload of Until instead repeats a device command until the
 * screen shows a text. Session signs in over the API again for every backend read, and Held and
 * NewSurvey build on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Core.CrossPlatform.API;
using Footprints.Payload.REST;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>
    /// The survey jobs on the device: the survey list, details, preview, the question form and its
    /// drawer, sections and the question bank. Changes the backend must hold are made on surveys
    /// of the test's own; the seed survey is only changed on the phone.
    /// </summary>
    [Collection("Backend")]
    public class SurveyTests
    {
        /// <summary>
        /// Name of the survey the account's lists show without any test creating it; the sheet,
        /// preview, question form and section tests all work on it.
        /// </summary>
        const string Seed = "Household journey survey";
        readonly string _api;

        /// <summary>
        /// xUnit supplies the BackendServer fixture of the collection; the API address is taken
        /// from ApiConfig.BaseUrl.
        /// </summary>
        public SurveyTests(BackendServer server)
        {
            _api = ApiConfig.BaseUrl;
        }

        /// <summary>
        /// Only builds a unique path under the temp folder; passing the same path to Device and
        /// later to PinIn lets a restarted device reuse the stored data.
        /// </summary>
        static string NewData() => Path.Combine(Path.GetTempPath(), "footprints-surveys-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Unlike NoteTests.SignIn, this does not assert where sign-in lands; a null data path is
        /// passed on to Device as it stands.
        /// </summary>
        Device SignIn(string data = null)
        {
            var device = new Device(_api, data);
            AccountTests.SignIn(device, "amal@example.org", "amal-pass");
            return device;
        }

        // The phone started again on its data: the PIN login leads Home, whose offline service
        // sends the pending actions at once.
        Device PinIn(string data)
        {
            var device = new Device(_api, data);
            device.Do("type Pin 1234");
            device.Do("tap Login");
            return device;
        }

        // The survey list from the drawer, refreshed from the backend.
        static string Surveys(Device device)
        {
            device.Do("menu homeMenu");
            device.Do("pick LeftDrawer Surveys");
            // Returns the screen after the refresh so callers can assert on its rows.
            return device.Do("menu action_refresh");
        }

        /// <summary>
        /// Picks a survey row by name and answers its options sheet, returning the screen the
        /// option leads to.
        /// </summary>
        static string Sheet(Device device, string survey, string option)
        {
            device.Do("pick List " + survey);
            return device.Do("answer " + option);
        }

        // Repeats the command (by default a short wait) until the screen shows the text: screens
        // reload after a result, and the offline service works in the background.
        static string Until(Device device, string text, string command = "wait 300")
        {
            // The check runs before each command, so a screen that already shows the text costs no
            // command; after 30 commands the screen is returned anyway, and the caller's assertion
            // reports what is missing.
            for (int i = 0; !device.Screen.Contains(text) && i < 30; i++)
                device.Do(command);
            return device.Screen;
        }

        /// <summary>
        /// Blocks on each check; the assertion follows every false result, so the 101st false
        /// result fails the test after 100 sleeps of 200 ms, about 20 seconds.
        /// </summary>
        static void Until(Func<Task<bool>> done)
        {
            for (int i = 0; !done().Result; i++)
            {
                Assert.True(i < 100, "the backend did not get the change");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Authenticates the test account over the API on every call and returns the new session
        /// id.
        /// </summary>
        static async Task<string> Session() =>
            (await new IdentityAPI().AuthenticateAsync(new Login { Email = "amal@example.org", UnencryptedPassword = "amal-pass" })).UserSessionId;

        /// <summary>
        /// Finds the survey with the given id among the account's surveys the API returns; First
        /// throws when none matches, which fails the calling poll.
        /// </summary>
        static async Task<Survey> Held(Guid id) =>
            (await new SurveyAPI().GetUserSurveysAsync(await Session(), 1)).Surveys.First(s => s.Id == id);

        // A survey of amal's own on the backend, with two questions, in the project if one is given.
        static Survey NewSurvey(string name, bool draft, Guid? projectId = null)
        {
            // A draft is locked and not finalized, and the reverse otherwise; the dates and the 12
            // interviews are what the details tests read back, and both question texts end with
            // the survey name so each can be found by name.
            var survey = new Survey
            {
                Id = Guid.NewGuid(), Name = name, ProjectId = projectId, Objective = "Objective of " + name, IsLocked = draft, IsFinalized = !draft,
                TimePeriodStart = new DateTime(2026, 3, 1), TimePeriodEnd = new DateTime(2026, 6, 30),
                TargetedNoOfInterviews = 12, Categories = new[] { new Guid("90000000-0000-0000-0000-000000000002") }, TargetGroups = new[] { "LB" },
                Sections = new List<Section> { new Section { Id = Guid.NewGuid(), Name = "Part one", SortField = 1, Questions = new List<Question> {
                    new ShortTextQuestion { Id = Guid.NewGuid(), TypeId = 1, SortField = 1, SN = "1", Text = "Where do you live? " + name },
                    new YesNoQuestion { Id = Guid.NewGuid(), TypeId = 8, SortField = 2, SN = "2", Text = "Do you work? " + name } } } }
            };
            // Fails the test unless the backend returns a Status of 0; the survey built here is
            // returned, so its ids can be used for later lookups.
            Assert.Equal(0, (int)new SurveyAPI().UpdateSurveyAsync(Session().Result, survey).Result.Status);
            return survey;
        }

        [Fact]
        public void Survey_list_refreshes_from_the_drawer_and_its_sheet_opens_each_screen()
        {
            using (var device = SignIn())
            {
                Assert.Contains("\"" + Seed + "\"", Surveys(device));
                // Each option opens its own screen, and menu up returns to the list before the
                // next sheet is opened.
                Assert.Contains("== SurveyDetailsActivity", Sheet(device, Seed, "Details"));
                device.Do("menu up");
                Assert.Contains("== PreviewSurveyActivity", Sheet(device, Seed, "Preview"));
                device.Do("menu up");
                Assert.Contains("== SurveyAnswerListActivity", Sheet(device, Seed, "View all answers"));
                device.Do("menu up");
                Assert.Contains("== SurveyVisualizationListActivity", Sheet(device, Seed, "Visualize"));
                device.Do("menu up");
                Assert.Contains("== ConductSurveyActivity", Sheet(device, Seed, "Conduct"));
            }
        }

        [Fact]
        public void Survey_list_from_a_project_and_from_home_refreshes()
        {
            // The same data folder is used by the first device and by the PinIn restart below.
            var data = NewData();
            using (var device = SignIn(data))
            {
                device.Do("pick LeftDrawer Projects");
                device.Do("menu menu_refresh");
                device.Do("pick List Journeys 2024");
                Assert.Contains("== SurveyListActivity", device.Do("answer Surveys"));
                Assert.Contains("\"" + Seed + "\"", device.Do("menu action_refresh"));
            }

            // Changed on the backend on a later day than the phone's copy, the survey is outdated:
            // Home offers its list.
            var session = Session().Result;
            // The seed is read from the backend and sent back unchanged; the update alone is what
            // the phone's copy is compared against.
            var seed = new SurveyAPI().GetUserSurveysAsync(session, 1).Result.Surveys.First(s => s.Name == Seed);
            new SurveyAPI().UpdateSurveyAsync(session, seed).Wait();
            using (var device = PinIn(data))
            {
                // Home fills its list of outdated surveys in the background, so Home is picked
                // again until the bulleted seed line appears.
                Assert.Contains("• " + Seed, Until(device, "• " + Seed, "pick LeftDrawer Home"));
                device.Do("tap RefreshSurveys");
                Assert.Contains("\"" + Seed + "\"", device.Do("menu action_refresh"));
            }
        }

        [Fact]
        public void New_survey_from_the_list_menu_numbers_its_first_question_and_reaches_the_backend_finalized()
        {
            // Six hex digits of a new Guid keep the name unique across runs.
            var name = "Market " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var data = NewData();
            using (var device = SignIn(data))
            {
                Surveys(device);
                device.Do("menu action_new_survey");
                // Create with an empty name shows the field error and stays on the form.
                Assert.Contains("SurveyName: EditText \"\" [error: Please enter a survey name]", device.Do("tap Create"));
                // The target group and category are chosen in multi-select dialogs, each closed
                // with OK.
                foreach (var command in new[] { "type SurveyName " + name, "type DateFrom 2026-03-01", "type DateTo 2026-06-30", "type NumberOfInterviews 8",
                    "type Objective Count the stalls", "tap TargetGroup", "answer Jordan", "answer OK", "tap SurveyCategory", "answer Health", "answer OK" })
                    device.Do(command);
                // The survey's first question of its own comes after the three built-in ones.
                Assert.Contains("== QuestionFormActivity \"Question 4\"", device.Do("tap Create"));
                device.Do("back");
                device.Do("menu up");
                device.Do("pick LeftDrawer Surveys");
                Sheet(device, name, "Details");
                // Finalize is done on the phone only; the backend learns of it once the restarted
                // device sends its pending actions.
                Assert.Contains("toast: success: ", device.Do("tap Finalize"));
            }
            using (PinIn(data))
                Until(async () => (await new SurveyAPI().GetUserSurveysAsync(await Session(), 1)).Surveys.Any(s => s.Name == name && s.IsFinalized && s.TargetGroups.Contains("JO")));
        }

        [Fact]
        public void Details_show_the_facts_and_finalize_is_held_by_the_backend()
        {
            var survey = NewSurvey("Finalize test " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
            var data = NewData();
            using (var device = SignIn(data))
            {
                // A survey made with draft true is listed with the Draft status.
                Assert.Contains("\"" + survey.Name + "\" | \"Draft\"", Surveys(device));
                var details = Sheet(device, survey.Name, "Details");
                // Dates are shown day first: 1 March 2026 from NewSurvey reads 01/03/2026.
                Assert.Contains("DateFrom: TextView \"01/03/2026\"", details);
                Assert.Contains("DateTo: TextView \"30/06/2026\"", details);
                Assert.Contains("NumberOfInterviews: TextView \"12\"", details);
                Assert.Contains("SurveyCategory: TextView \"Health\"", details);
                Assert.Contains("TargetGroup: TextView \"Lebanon\"", details);
                Assert.Contains("Objective: TextView \"" + survey.Objective + "\"", details);
                Assert.Contains("RequireConsent: TextView \"No\"", details);
                Assert.Contains("toast: success: ", device.Do("tap Finalize"));
            }
            using (PinIn(data))
                Until(async () => (await Held(survey.Id.Value)).IsFinalized);
            // Finalizing on the phone also clears the lock the draft survey had on the backend.
            Assert.False(Held(survey.Id.Value).Result.IsLocked);
        }

        [Fact]
        public void Edited_details_are_shown_listed_and_held_by_the_backend_and_the_sheet_edit_opens_the_question_form()
        {
            var survey = NewSurvey("Edit test " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
            var name = "Edited " + survey.Name;
            var data = NewData();
            using (var device = SignIn(data))
            {
                Surveys(device);
                Sheet(device, survey.Name, "Details");
                device.Do("tap Edit");
                // Typing with no text clears the name, and the form already shows the
                // required-name error.
                Assert.Contains("SurveyName: EditText \"\" [error: Please enter a survey name]", device.Do("type SurveyName"));
                foreach (var command in new[] { "type SurveyName " + name, "type DateFrom 2026-04-01", "type DateTo 2026-05-31", "type NumberOfInterviews 9" })
                    device.Do(command);
                device.Do("tap Create");
                // The details screen reloads after Create, so the test waits for the new start
                // date before reading the other fields.
                var details = Until(device, "DateFrom: TextView \"01/04/2026\"");
                Assert.Contains("== SurveyDetailsActivity", details);
                Assert.Contains("DateTo: TextView \"31/05/2026\"", details);
                Assert.Contains("NumberOfInterviews: TextView \"9\"", details);
                // Two ups lead from the details back to Home, whose drawer reopens the survey
                // list.
                device.Do("menu up");
                device.Do("menu up");
                Assert.Contains("\"" + name + "\"", device.Do("pick LeftDrawer Surveys"));
                // The sheet's Edit option opens the question form, not the survey details form.
                Assert.Contains("== QuestionFormActivity", Sheet(device, name, "Edit"));
                Assert.Contains("== SurveyListActivity", device.Do("menu up"));
                Sheet(device, name, "Details");
                Assert.Contains("toast: success: ", device.Do("tap Finalize"));
            }
            using (PinIn(data))
                Until(async () => (await Held(survey.Id.Value)).Name == name);
            // A second device signed in without the first one's data folder lists the new name and
            // dates, read from the backend.
            using (var device = SignIn())
            {
                Assert.Contains("\"" + name + "\"", Surveys(device));
                Assert.Contains("DateFrom: TextView \"01/04/2026\"", Sheet(device, name, "Details"));
            }
        }

        [Fact]
        public void New_survey_from_a_project_is_listed_in_the_project_surveys()
        {
            var name = "Project survey " + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var device = SignIn())
            {
                device.Do("pick LeftDrawer Projects");
                device.Do("menu menu_refresh");
                device.Do("pick List Journeys 2024");
                // The project form's AddSurvey button starts a survey bound to that project.
                device.Do("answer Edit project");
                device.Do("tap AddSurvey");
                foreach (var command in new[] { "type SurveyName " + name, "type DateFrom 2026-03-01", "type DateTo 2026-06-30", "type Objective Ask" })
                    device.Do(command);
                Assert.Contains("== QuestionFormActivity", device.Do("tap Create"));
                // Two backs leave the question form and the project form, returning to the project
                // list whose sheet lists the project's surveys.
                device.Do("back");
                device.Do("back");
                device.Do("pick List Journeys 2024");
                Assert.Contains("\"" + name + "\"", device.Do("answer Surveys"));
            }
        }

        [Fact]
        public void Survey_bank_searches_the_stored_surveys_by_category_and_opens_the_details()
        {
            // Lina sees only the surveys of her projects: this one, of Health.
            var survey = NewSurvey("Bank test " + Guid.NewGuid().ToString("N").Substring(0, 6), false, ProjectTests.NewProject("Bank fieldwork", 3));
            // Signs in as the other account through ProjectTests.SignIn; before any filter, its
            // bank search finds only the finalized survey just made.
            using (var device = new Device(_api, NewData()))
            {
                ProjectTests.SignIn(device, "lina@example.org");
                Surveys(device);
                device.Do("menu action_survey_bank");
                Assert.Contains("List: ListView (1 rows)\n    [0] \"" + survey.Name + "\"", device.Do("tap Search"));
                foreach (var command in new[] { "tap SurveyCategory", "answer Migration", "answer OK" })
                    device.Do(command);
                // With Migration as the category, the search finds nothing.
                Assert.Contains("List: ListView (0 rows)", device.Do("tap Search"));
                // Migration is answered again before Health, and the next search finds the survey
                // again.
                foreach (var command in new[] { "tap SurveyCategory", "answer Migration", "answer Health", "answer OK" })
                    device.Do(command);
                Assert.Contains("\"" + survey.Name + "\"", device.Do("tap Search"));
                // Picking the bank row opens the survey's details with the values NewSurvey set.
                var details = device.Do("pick List " + survey.Name);
                Assert.Contains("DateFrom: TextView \"01/03/2026\"", details);
                Assert.Contains("Objective: TextView \"" + survey.Objective + "\"", details);
            }
        }

        [Fact]
        public void Mark_as_draft_is_held_by_the_backend_and_a_draft_refuses_to_be_conducted()
        {
            // This survey starts finalized, so MarkAsDraft is a real change for the backend to
            // hold.
            var survey = NewSurvey("Draft test " + Guid.NewGuid().ToString("N").Substring(0, 6), false);
            var data = NewData();
            using (var device = SignIn(data))
            {
                Surveys(device);
                Sheet(device, survey.Name, "Details");
                Assert.Contains("toast: success: ", device.Do("tap MarkAsDraft"));
            }
            using (var device = PinIn(data))
            {
                // The poll runs while the restarted device is still open, because the pending
                // actions are sent from its Home screen.
                Until(async () => (await Held(survey.Id.Value)).IsLocked);
                Assert.Contains("\"" + survey.Name + "\" | \"Draft\"", Surveys(device));
                // Conduct on a draft does not open the conduct screen: the list stays and shows an
                // error toast.
                var refused = Sheet(device, survey.Name, "Conduct");
                Assert.Contains("== SurveyListActivity", refused);
                Assert.Contains("toast: error: A draft survey cannot be conducted", refused);
            }
        }

        [Fact]
        public void Delete_after_confirmation_removes_the_survey_and_returns_home()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Sheet(device, Seed, "Details");
                // The delete menu asks first; Cancel keeps the details screen open.
                Assert.Contains("Delete this survey?", device.Do("menu itemDelete"));
                Assert.Contains("== SurveyDetailsActivity", device.Do("answer Cancel"));
                device.Do("menu itemDelete");
                // Confirming returns to Home, and the survey list drawn after it no longer names
                // the seed.
                Assert.Contains("== HomeActivity", device.Do("answer Delete"));
                device.Do("pick LeftDrawer Surveys");
                Assert.DoesNotContain(Seed, device.Screen);
            }
        }

        [Fact]
        public void Preview_draws_every_question_and_shows_an_edit_on_return()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                var preview = Sheet(device, Seed, "Preview");
                // Each string is one question type as the preview draws it: text fields, spinners,
                // check boxes, an auto-complete field, radio buttons, date parts, a seek bar,
                // sub-question numbering and labels.
                foreach (var view in new[] { "\"1. What is your first name?\"\n    #2: EditText", "#6: Spinner = \"Employed\"", "CheckBox [ ] \"Legal aid\"",
                    "CheckBox [ ] \"Arabic\"", "AutoCompleteTextView", "RadioButton [ ] \"N/A\"", "TextView \"Month\"", "TextView \"days ago\"",
                    "SeekBar 0/5", "TextView \"New trip?\"", "\"14.1. How did you travel on this leg?\"", "TextView \"Needed medical care\"" })
                    Assert.Contains(view, preview);

                // #3 is the edit button beside the second question, so tapping it opens that
                // question's form.
                Assert.Contains("Question: EditText \"Describe your household.\"", device.Do("tap #3"));
                device.Do("type Question Describe everyone at home.");
                device.Do("tap Save");
                // The preview reloads after the save, so the test waits until the new text appears
                // under number 2.
                Assert.Contains("\"2. Describe everyone at home.\"", Until(device, "2. Describe everyone"));
            }
        }

        [Fact]
        public void Question_form_edits_text_type_categories_section_and_choices()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Sheet(device, Seed, "Preview");
                device.Do("tap #3");
                device.Do("type Question Who lives with you?");
                // Switching the type to Select one adds the AddChoice button to the form.
                Assert.Contains("AddChoice: Button", device.Do("pick Types Select one"));
                device.Do("tap Categories");
                device.Do("answer Journey");
                device.Do("answer OK");
                device.Do("pick Sections Journey");
                foreach (var choice in new[] { "Alone", "Family" })
                {
                    device.Do("tap AddChoice");
                    device.Do("type txtChoice " + choice);
                    device.Do("tap btnChoice");
                }
                // The first choice's edit button reopens the choice dialog under an Edit title;
                // the typed text replaces Alone.
                Assert.Contains("\"Edit choice\"", device.Do("tap ChoiceList[0].choiceEditButton"));
                device.Do("type txtChoice On my own");
                device.Do("tap btnChoice");
                // Removing the second choice, Family, leaves one choice.
                device.Do("tap ChoiceList[1].choiceRemoveButton");
                device.Do("tap Save");

                // After the reload, the question appears under the Journey section as a spinner
                // whose only item is the edited choice.
                Assert.Contains("\"Journey\"\n    #3: ImageButton (icon_edit_big)\n    -: TextView \"2. Who lives with you?\"\n    #4: Spinner = \"On my own\" [0] of: \"On my own\"\n",
                    Until(device, "2. Who lives"));
                // Reopening the form shows that section, type, category and single choice were all
                // stored.
                var form = device.Do("tap #3");
                Assert.Contains("Sections: Spinner = \"Journey\"", form);
                Assert.Contains("Types: Spinner = \"Select one\"", form);
                Assert.Contains("Categories: MultiSelectSpinner = \"Journey\"", form);
                Assert.Contains("ChoiceList: ListView (1 rows)", form);
            }
        }

        [Fact]
        public void Question_form_adds_links_and_removes_conditions()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Sheet(device, Seed, "Preview");
                // The question at #5 already has one condition row, Other.
                Assert.Contains("[0] \"Other\" | <conditionViewButton>", device.Do("tap #5"));
                device.Do("tap AddConditions");
                device.Do("type txtName Studying");
                device.Do("tap Student");
                // The new condition is appended as row 1 after the existing one.
                Assert.Contains("[1] \"Studying\"", device.Do("tap btnCondition"));
                // The new condition's add button links another question to it, and its view button
                // then lists that question.
                device.Do("tap ConditionList[1].conditionAddQuestionButton");
                device.Do("pick questions When did you arrive?");
                device.Do("tap linkQuestion");
                Assert.Contains("When did you arrive?", device.Do("tap ConditionList[1].conditionViewButton"));
                device.Do("back");
                // Removing row 0 leaves only the new condition.
                Assert.Contains("ConditionList: ListView (1 rows)", device.Do("tap ConditionList[0].conditionRemoveButton"));
                device.Do("tap Save");

                Until(device, "== PreviewSurveyActivity");
                var form = device.Do("tap #5");
                // After the save and reload, the kept condition has moved up to row 0.
                Assert.Contains("[0] \"Studying\"", form);
                Assert.Contains("ConditionList: ListView (1 rows)", form);
            }
        }

        [Fact]
        public void Yes_no_condition_stores_the_value_its_label_reads()
        {
            var survey = NewSurvey("Condition test " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
            var data = NewData();
            using (var device = SignIn(data))
            {
                Surveys(device);
                Sheet(device, survey.Name, "Preview");
                // #3 opens the form of the survey's second question, the yes/no one, which the
                // backend check below reads at index 1.
                device.Do("tap #3");
                device.Do("tap IsConditional");
                device.Do("tap AddConditions");
                device.Do("type txtName Working");
                device.Do("tap Yes");
                Assert.Contains("[0] \"Working\"", device.Do("tap btnCondition"));
                device.Do("tap Save");
                Until(device, "== PreviewSurveyActivity");
                // #1 opens the first question's form, whose drawer holds the Finalize Survey entry
                // that saves the survey.
                device.Do("tap #1");
                device.Do("menu open_main_drawer");
                Assert.Contains("toast: success: Successfully Saved", device.Do("pick LeftDrawer Finalize Survey"));
            }
            using (PinIn(data))
                Until(async () => (await Held(survey.Id.Value)).Sections[0].Questions[1].Conditions?.OfType<QuestionSimpleCondition>().SingleOrDefault()?.TrueFalseNaChoice == true);
        }

        [Fact]
        public void Question_list_opens_the_form_with_sub_question_previous_and_next()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Assert.Contains("== QuestionListActivity", Sheet(device, Seed, "Questions"));
                device.Do("pick List What is your first name?");
                // A sub-question's form is numbered under its parent, 1.1, and names the parent
                // question.
                var sub = device.Do("tap AddSubQuestion");
                Assert.Contains("\"Question 1.1\"", sub);
                Assert.Contains("ParentQuestion: TextView \"What is your first name?\"", sub);
                device.Do("type Question What is your family name?");
                // Saving returns to the parent's form, which then lists the new sub-question.
                Assert.Contains("\"Question 1\"", device.Do("tap Save"));
                Assert.Contains("[0] \"What is your family name?\"", Until(device, "SubQuestionList: ListView (1 rows)"));
                // The first question's form has no Previous button.
                Assert.DoesNotContain("Previous: ImageButton", device.Screen);

                // Next opens the second question, and Previous goes back to the first.
                Assert.Contains("Question: EditText \"Describe your household.\"", device.Do("tap Next"));
                Assert.Contains("Question: EditText \"What is your first name?\"", device.Do("tap Previous"));
                // After a save has refreshed the form, a sub-question opens one form.
                device.Do("tap Save");
                device.Do("pick SubQuestionList 0");
                // One back from the sub-question form reaches the question list.
                Assert.Contains("== QuestionListActivity", device.Do("back"));
            }
        }

        [Fact]
        public void Move_a_question_after_and_before_another()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Sheet(device, Seed, "Preview");
                device.Do("tap #1");
                device.Do("menu open_main_drawer");
                // The drawer's Move Question entry opens a dialog where after or before is chosen
                // together with a target question.
                Assert.Contains("\"Move question\"", device.Do("pick LeftDrawer Move Question"));
                device.Do("tap after");
                device.Do("pick questions Which services have you used?");
                device.Do("tap btnMoveQuestion");
                // Taking out question 1 moves the others up by one, so placing it after the target
                // gives it the target's old number, 4.
                Assert.Contains("\"4. What is your first name?\"", Until(device, "4. What is your first name?"));

                device.Do("tap #9");
                device.Do("menu open_main_drawer");
                device.Do("pick LeftDrawer Move Question");
                device.Do("tap before");
                device.Do("pick questions Describe your household.");
                device.Do("tap btnMoveQuestion");
                Assert.Contains("\"1. What is your first name?\"", Until(device, "1. What is your first name?"));

                // Before a target that is not the first: directly before it, not one slot earlier.
                device.Do("tap #1");
                device.Do("menu open_main_drawer");
                device.Do("pick LeftDrawer Move Question");
                device.Do("tap before");
                device.Do("pick questions Which services have you used?");
                device.Do("tap btnMoveQuestion");
                // Here the moved question is first and the target fourth; once the moved question
                // is taken out the target is third, and inserting directly before it gives slot 3.
                Assert.Contains("\"3. What is your first name?\"", Until(device, "3. What is your first name?"));
            }
        }

        [Fact]
        public void Question_form_drawer_opens_the_map_and_sections_finalizes_and_suggests_to_the_bank()
        {
            var survey = NewSurvey("Drawer test " + Guid.NewGuid().ToString("N").Substring(0, 6), true);
            var data = NewData();
            using (var device = SignIn(data))
            {
                Surveys(device);
                Sheet(device, survey.Name, "Preview");
                device.Do("tap #1");
                device.Do("menu open_main_drawer");
                // The drawer's question map lists the survey's questions, and picking one opens
                // its form.
                Assert.Contains("== QuestionListMapActivity", device.Do("pick LeftDrawer Survey Questions"));
                Assert.Contains("Question: EditText \"Do you work? ", device.Do("pick List Do you work?"));
                device.Do("menu open_main_drawer");
                // The sections screen lists the one section NewSurvey created.
                Assert.Contains("[0] \"Part one\"", device.Do("pick LeftDrawer Survey Sections"));
                device.Do("menu up");
                device.Do("menu open_main_drawer");
                Assert.Contains("toast: success: Successfully Saved", device.Do("pick LeftDrawer Finalize Survey"));
                device.Do("menu open_main_drawer");
                Assert.Contains("toast: success: Successfully added", device.Do("pick LeftDrawer Suggest to question bank"));
            }
            using (PinIn(data))
            {
                // The finalize is polled first, then the question suggested to the bank, found by
                // its name-suffixed text.
                Until(async () => (await Held(survey.Id.Value)).IsFinalized);
                Until(async () => (await new QuestionBankAPI().GetQuestionBankAsync(await Session())).Questions.Any(q => q.Text == "Do you work? " + survey.Name));
            }
        }

        [Fact]
        public void Question_form_shows_messages_for_an_empty_text_and_a_range_outside_1_to_100()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Sheet(device, Seed, "Preview");
                device.Do("tap #1");
                device.Do("type Question");
                // Saving an empty question text shows the field error and stays on the form.
                Assert.Contains("Question: EditText \"\" [error: Please enter the question]", device.Do("tap Save"));
                device.Do("type Question How old are you?");
                device.Do("pick Types Scale Range");
                // Both 0 and 101 are refused with the same maximum-versus-minimum message, and
                // each refused save stays on the form.
                foreach (var wrong in new[] { "0", "101" })
                {
                    device.Do("type RangeMaximum " + wrong);
                    var refused = device.Do("tap Save");
                    Assert.Contains("RangeMaximum: EditText \"" + wrong + "\" [error: The maximum must be greater than the minimum]", refused);
                    Assert.Contains("== QuestionFormActivity", refused);
                }
            }
        }

        [Fact]
        public void Survey_sections_add_edit_and_delete()
        {
            using (var device = SignIn())
            {
                Surveys(device);
                Sheet(device, Seed, "Preview");
                device.Do("tap #1");
                device.Do("menu open_main_drawer");
                device.Do("pick LeftDrawer Survey Sections");
                // A blank section name adds no row; the list keeps its two sections.
                device.Do("type SectionName  ");
                Assert.Contains("List: ListView (2 rows)", device.Do("tap AddSection"));
                device.Do("type SectionName Costs");
                // The new section is appended as row 2.
                Assert.Contains("[2] \"Costs\"", device.Do("tap AddSection"));
                device.Do("pick List Journey");
                device.Do("answer Edit");
                device.Do("type etSectionNameEdit The journey");
                Assert.Contains("\"The journey\"", device.Do("tap btnEditSection"));
                // The About you section is deleted; reopening the screen from the drawer shows the
                // renamed and the added sections as the only two rows.
                device.Do("pick List About you");
                device.Do("answer Delete");
                device.Do("menu up");
                device.Do("menu open_main_drawer");
                var sections = device.Do("pick LeftDrawer Survey Sections");
                Assert.Contains("List: ListView (2 rows)", sections);
                Assert.Contains("\"The journey\"", sections);
                Assert.Contains("\"Costs\"", sections);
            }
        }

        [Fact]
        public void Question_bank_lists_the_backend_questions_and_an_import_records_its_use()
        {
            var data = NewData();
            using (var device = SignIn(data))
            {
                Surveys(device);
                Sheet(device, Seed, "Preview");
                device.Do("tap #1");
                device.Do("tap QuestionBank");
                // Refresh loads the bank from the backend; each row shows the question text and
                // its type.
                var bank = device.Do("menu Refresh");
                Assert.Contains("\"What is your age group?\" | \"Drop down list\"", bank);
                Assert.Contains("\"Do you have a valid ID?\" | \"Yes/No\"", bank);
                // Picking a bank question imports it into the survey, and the preview shows it as
                // question 1.
                device.Do("pick List Do you have a valid ID?");
                Assert.Contains("\"1. Do you have a valid ID?\"", Until(device, "1. Do you have a valid ID?"));
                device.Do("menu up");
                device.Do("menu up");
                // The import is recorded as a Use Question Bank pending action on this device's
                // data.
                Assert.Contains("\"Use Question Bank\"", device.Do("pick LeftDrawer Pending Actions"));
            }
            using (var device = PinIn(data))
            {
                device.Do("pick LeftDrawer Pending Actions");
                // After the restart, Home sends the action, so refreshing the pending list
                // eventually shows no rows.
                Assert.Contains("List: ListView (0 rows)", Until(device, "List: ListView (0 rows)", "menu refresh"));
            }
        }
    }
}
