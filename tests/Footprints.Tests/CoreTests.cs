/*
 * Tests for the app's core layer: cached registries over Akavache blob caches, sign-in conditions,
 * the offline pending-action queue, round trips between app and REST shapes, survey navigation and
 * numbering, and saving from the question form. Each registry gets a fresh key from Config, so no
 * test reads entries written by another test or an earlier run. The queue tests send real requests
 * to the BackendServer fixture, which points ApiConfig.BaseUrl at the in-process backend. They
 * mostly start from an emptied LocalMachine queue, so their result counts reflect only the actions
 * they add.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core;
using Footprints.Core.API;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using Xunit;
using Question = Footprints.Payload.Question;
using Survey = Footprints.Payload.Survey;
using ChoiceAnswer = Footprints.Payload.ChoiceAnswer;
using QuestionChoice = Footprints.Payload.QuestionChoice;

namespace Footprints.Tests
{
    /// <summary>
    /// Joins the "Backend" collection, whose BackendServer fixture sets ApiConfig.BaseUrl before
    /// any test runs, so the ExecuteAsync calls below have a live server to reach.
    /// </summary>
    [Collection("Backend")]
    public class CoreTests
    {
        /// <summary>
        /// Appends a new Guid to the key, e.g. "user" plus a random suffix, so every registry
        /// starts empty; the expiration is passed through as given.
        /// </summary>
        static CacheConfig Config(string key, TimeSpan expiration) => new CacheConfig { Key = key + Guid.NewGuid(), Expiration = expiration };

        [Fact]
        public async Task Registry_keeps_the_user_until_it_expires()
        {
            var kept = new UserRegistry(BlobCache.Secure, Config("user", TimeSpan.FromDays(1)));
            await kept.StoreCurrentUserAsync(new User { Id = 7, Email = "a@b.c", SessionId = "s1" });
            Assert.Equal("s1", (await kept.GetCurrentUserAsync()).Item.SessionId);

            // The lifetime is 200 ms and the test waits 400 ms, twice that, before expecting no
            // user; a wait shorter than the lifetime would make the Null assertion fail.
            var brief = new UserRegistry(BlobCache.Secure, Config("user", TimeSpan.FromMilliseconds(200)));
            await brief.StoreCurrentUserAsync(new User { Id = 7 });
            await Task.Delay(400);
            Assert.Null((await brief.GetCurrentUserAsync()).Item);
        }

        [Fact]
        public async Task Local_password_matches_only_the_stored_pin_until_erased()
        {
            var pin = new LocalPassword(BlobCache.Secure, Config("pin", TimeSpan.FromDays(30)));
            // This starts false only because Config handed the registry a key nobody has written.
            Assert.False(await pin.ExistsAsync());
            await pin.StoreAsync("1234");
            Assert.True(await pin.IsMatchAsync("1234"));
            Assert.False(await pin.IsMatchAsync("4321"));
            await pin.EraseAsync();
            Assert.False(await pin.ExistsAsync());
            Assert.False(await pin.IsMatchAsync("1234"));
        }

        [Fact]
        public async Task Consent_and_login_conditions()
        {
            var consent = new ConditionHasSignedConsent(BlobCache.Secure, Config("consent", TimeSpan.FromDays(1)));
            Assert.False(await consent.Determine());
            await consent.Set(true);
            Assert.True(await consent.Determine());

            var offline = new ConnectivitySensorData { IsConnected = false };
            // With the sensor reporting no connection, the result is expected to equal the second
            // constructor argument in both cases.
            Assert.False(await new ConditionCanProceedToLogin(offline, false).Determine());
            Assert.True(await new ConditionCanProceedToLogin(offline, true).Determine());
        }

        [Fact]
        public async Task Pending_queue_replaces_by_payload_id_runs_and_keeps_failures()
        {
            var registry = new PendingActionRegistry(BlobCache.LocalMachine, Config("queue", TimeSpan.FromDays(1)));
            var executor = new PendingActionExecutor(registry);
            executor.AppendExecutors(new TestCall2Executor(), new TestFailCall4Executor());
            // Emptied before anything is queued, so the Single checks and counts below see only
            // the actions added here.
            await registry.DeleteAllAsync();

            var mediaId = Guid.NewGuid().ToString();
            await executor.AppendAsync(new PendingAction { Type = PendingActionType.UploadAnswerMedia, Payload = "{\"Id\":\"" + mediaId + "\",\"v\":1}" }, mediaId);
            // Same id as the second argument both times; the test expects one action left holding
            // the "v":2 payload, so the later append replaced the earlier one.
            await executor.AppendAsync(new PendingAction { Type = PendingActionType.UploadAnswerMedia, Payload = "{\"Id\":\"" + mediaId + "\",\"v\":2}" }, mediaId);
            var media = (await executor.GetPendingActionsAsync()).Single();
            Assert.Contains("\"v\":2", media.Payload);
            // Removed so the execution below counts only the two test-call actions.
            await registry.RemoveAsync(media.Id);

            await executor.AppendAsync(new PendingAction { Type = PendingActionType.TestCall2 });
            var failing = new PendingAction { Type = PendingActionType.TestCall4 };
            await executor.AppendAsync(failing);

            var counts = await executor.ExecuteAsync("session");
            // One action of each executor gives counts 1 and 1 in the first two places; afterwards
            // only the TestCall4 action's Id remains queued.
            Assert.Equal(Tuple.Create(1, 1, 0), counts);
            Assert.Equal(failing.Id, (await executor.GetPendingActionsAsync()).Single().Id);
        }

        /// <summary>An executor over the queue in the shared LocalMachine cache, emptied first.</summary>
        static async Task<PendingActionExecutor> EmptyQueue()
        {
            var registry = new PendingActionRegistry(BlobCache.LocalMachine, Config("queue", TimeSpan.FromDays(1)));
            await registry.DeleteAllAsync();
            return new PendingActionExecutor(registry);
        }

        [Fact]
        public async Task Pending_queue_sends_one_action_after_another_in_queued_order()
        {
            var executor = await EmptyQueue();
            var task = new TaskItem { Id = Guid.NewGuid(), Title = "Added" };
            // The payload is serialized to a string here, so renaming the task on the next line
            // changes only the second action, giving "Added" then "Completed" for one task Id.
            await executor.AppendAsync(new PendingAction { Type = PendingActionType.UpdateTask, Payload = JsonConvert.SerializeObject(task) });
            task.Title = "Completed";
            await executor.AppendAsync(new PendingAction { Type = PendingActionType.UpdateTask, Payload = JsonConvert.SerializeObject(task) });
            var session = ProjectTests.Session("amal@example.org");

            // The requests the queue sends, seen as HttpClient's activities: open at once, at most.
            int open = 0, most = 0;
            // Counts HttpClient activities in flight: Increment returns the new count, and most
            // keeps the highest seen, so most == 1 means no two requests overlapped.
            using (var listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
                ActivityStarted = _ => most = Math.Max(most, Interlocked.Increment(ref open)),
                ActivityStopped = _ => Interlocked.Decrement(ref open)
            })
            {
                // Registered just before ExecuteAsync and disposed right after, so requests from
                // other code outside this span are not counted.
                ActivitySource.AddActivityListener(listener);
                Assert.Equal(Tuple.Create(2, 0, 0), await executor.ExecuteAsync(session));
            }
            Assert.Equal(1, most);
            // The backend ends up with the "Completed" title, the later payload, which fits
            // sending in queued order.
            Assert.Contains(new TaskAPI().GetUserTasksAsync(session, 1).Result.Tasks, t => t.Id == task.Id && t.Title == "Completed");
        }

        [Fact]
        public async Task Sent_approval_is_stored_on_the_answer()
        {
            var answers = new AnswerRegistry(BlobCache.Secure, Config("answers", TimeSpan.FromDays(1)), 1);
            var answer = new SurveyAnswers { Id = Guid.NewGuid(), SurveyId = Guid.NewGuid(), IsSubmitted = true };
            await answers.SaveAnswersAsync(answer);
            var executor = await EmptyQueue();
            // Assigned before ExecuteAsync so the approval's effect can be read back from this
            // registry; the expected ApprovedByUserId of 1 is the UserId in the Approve payload.
            executor.AnswerRegistry = answers;
            await executor.AppendAsync(new PendingAction
            {
                Type = PendingActionType.ApproveSurveyAnswer,
                Payload = JsonConvert.SerializeObject(new SurveyAnswer.Approve { SurveyId = answer.SurveyId, SurveyAnswerId = answer.Id, UserId = 1 })
            });

            Assert.Equal(Tuple.Create(1, 0, 0), await executor.ExecuteAsync(ProjectTests.Session("amal@example.org")));
            var stored = (await answers.GetSurveyAnswerAsync(answer.SurveyId, answer.Id)).Item;
            Assert.True(stored.IsApproved);
            Assert.Equal(1, stored.ApprovedByUserId);
        }

        [Fact]
        public async Task Sent_project_photo_is_marked_submitted_unless_deleted_meanwhile()
        {
            var projects = new ProjectRegistry(BlobCache.LocalMachine, Config("projects", TimeSpan.FromDays(1)), 1);
            var project = new Project { Name = "Photos" };
            var kept = new ProjectMedia { Id = Guid.NewGuid(), ProjectId = project.Id, Name = "kept.jpg" };
            var deleted = new ProjectMedia { Id = Guid.NewGuid(), ProjectId = project.Id, Name = "deleted.jpg" };
            // Only kept is added to the project; deleted is queued for upload but never stored,
            // standing in for media removed while the upload waited.
            project.AddOrUpdateMedia(kept);
            await projects.SaveNewOrUpdateAsync(project);
            var executor = await EmptyQueue();
            executor.ProjectRegistry = projects;
            foreach (var media in new[] { kept, deleted })
                await executor.AppendAsync(new PendingAction { Type = PendingActionType.UploadProjectMedia, Payload = JsonConvert.SerializeObject(media) });

            // Both uploads count as sent, yet the stored project still holds only kept, now marked
            // submitted, so the upload of deleted did not add it back.
            Assert.Equal(Tuple.Create(2, 0, 0), await executor.ExecuteAsync(ProjectTests.Session("amal@example.org")));
            var stored = Assert.Single((await projects.GetProjectAsync(project.Id)).Item.MediaList);
            Assert.Equal(kept.Id, stored.Id);
            Assert.True(stored.IsSubmitted);
        }

        [Fact]
        public void Single_choice_condition_is_read_back_with_its_choice_name()
        {
            var amman = new QuestionChoice("Amman");
            var city = new Question("City", new Guid[0], (int)QuestionTypeEnum.DropDownList) { Choices = new[] { amman } };
            city.ConditionalNavigations = new[] { new QuestionConditionalNavigation { Name = "If Amman", ChoiceId = amman.Id } };
            var read = new Question();
            read.Update(city.ToREST());
            // The condition was named "If Amman" but is read back as "Amman", the name of the
            // choice it points at.
            Assert.Equal("Amman", read.ConditionalNavigations.Single().Name);
        }

        [Fact]
        public void Language_answer_is_read_back_with_its_choices()
        {
            var french = Guid.NewGuid();
            var spoken = new Answer { QuestionId = Guid.NewGuid(), QuestionTypeId = (int)QuestionTypeEnum.Language, ChoiceValues = new[] { new ChoiceAnswer { ChoiceId = french } } };
            var read = new Answer();
            // A Language answer goes through ToREST and back into a new Answer; the choice id is
            // expected to survive.
            read.Update(spoken.ToREST());
            Assert.Equal(french, read.ChoiceValues.Single().ChoiceId);
        }

        [Fact]
        public void Survey_manager_follows_the_condition_else_the_order()
        {
            var yes = Guid.NewGuid();
            var q1 = new Question("Choose", new Guid[0], (int)QuestionTypeEnum.DropDownList) { Id = Guid.NewGuid(), QuestionNumber = 1 };
            var q2 = new Question("Second", new Guid[0], (int)QuestionTypeEnum.ShortText) { Id = Guid.NewGuid(), QuestionNumber = 2 };
            var q3 = new Question("Third", new Guid[0], (int)QuestionTypeEnum.Integer) { Id = Guid.NewGuid(), QuestionNumber = 3 };
            // The jump is tied only to the choice yes and lists q3 as its destination.
            var jump = new QuestionConditionalNavigation { ChoiceId = yes, Choices = null };
            jump.Navigation.Add(q3.Id);
            q1.ConditionalNavigations = new[] { jump };
            var manager = new SurveyManager(new Survey("S") { Questions = new[] { q1, q2, q3 } });

            // A choice with no matching condition falls back to QuestionNumber order, 1 then 2;
            // choosing yes skips q2 and lands on q3.
            Assert.Same(q2, manager.Next(q1, new Answer { ChoiceValues = new[] { new ChoiceAnswer { ChoiceId = Guid.NewGuid() } } }));
            Assert.Same(q3, manager.Next(q1, new Answer { ChoiceValues = new[] { new ChoiceAnswer { ChoiceId = yes } } }));
            Assert.Equal(new[] { q3.Id }, manager.GetConditionPathQuestions(q1, new Answer { ChoiceValues = new[] { new ChoiceAnswer { ChoiceId = yes } } }));
        }

        [Fact]
        public void Survey_manager_numbers_sub_questions_ten_levels_deep()
        {
            var parent = new Question("Level 0", new Guid[0], (int)QuestionTypeEnum.ShortText);
            var manager = new SurveyManager(new Survey("Deep") { Questions = new[] { parent } });
            // Each pass adds one sub question under the current one and continues from the child
            // returned, so ten passes below the root give eleven "1" parts joined by dots.
            for (int level = 1; level <= 10; level++)
                parent = manager.AddSubQuestion(parent, new Question("Level " + level, new Guid[0], (int)QuestionTypeEnum.ShortText)).SubQuestions.Single();
            Assert.Equal("1.1.1.1.1.1.1.1.1.1.1", parent.NumberForDisplay);
        }

        [Fact]
        public void Survey_from_the_server_keeps_the_questions_of_a_held_section_and_their_depth()
        {
            var grandchild = new ShortTextQuestion { Id = Guid.NewGuid(), TypeId = 1, SN = "1.1.1", Text = "Grandchild" };
            var child = new ShortTextQuestion { Id = Guid.NewGuid(), TypeId = 1, SN = "1.1", Text = "Child", SubQuestions = new Footprints.Payload.REST.Question[] { grandchild } };
            var root = new ShortTextQuestion { Id = Guid.NewGuid(), TypeId = 1, SN = "1", Text = "Root", SubQuestions = new Footprints.Payload.REST.Question[] { child } };
            // One section holding a three-level tree, root "1", child "1.1", grandchild "1.1.1".
            var rest = new Footprints.Payload.REST.Survey { Id = Guid.NewGuid(), Name = "Held", Sections = new List<Footprints.Payload.REST.Section> { new Footprints.Payload.REST.Section { Id = Guid.NewGuid(), Name = "Part", SortField = 1, Questions = new List<Footprints.Payload.REST.Question> { root } } } };
            var survey = new Survey();
            survey.Update(rest);
            // Applied a second time with the same data; the test still expects one root question
            // and the grandchild at Level 2 (root 0, child 1), so repeating the update neither
            // duplicates questions nor shifts depth.
            survey.Update(rest);
            Assert.Equal(2, Assert.Single(survey.Questions).SubQuestions.Single().SubQuestions.Single().Level);
        }

        [Fact]
        public async Task Question_form_keeps_bank_headlines_and_links_a_conditional_question_once()
        {
            var surveys = new SurveyRegistry(BlobCache.LocalMachine, Config("surveys", TimeSpan.FromDays(1)), 1);
            var bank = new QuestionBankRegistry(BlobCache.LocalMachine, Config("bank", TimeSpan.FromDays(1)), 1);
            var works = new QuestionConditionalNavigation { Name = "Works", BooleanValue = true };
            var parent = new Question("Do you work?", new Guid[0], (int)QuestionTypeEnum.YesNo) { ConditionalNavigations = new[] { works } };
            // The returned version's VersionId is what both forms below save into.
            var version = (await surveys.SaveNewVersionAsync(new Survey("Form") { Questions = new[] { parent } })).Value;
            var segment = new Question("Journey", new Guid[0], (int)Footprints.Core.Surveys.QuestionType.Segment) { Headlines = new[] { new Footprints.Payload.QuestionHeadline { Id = Guid.NewGuid(), Text = "First leg" } } };
            await bank.SaveNewOrUpdateAsync(segment);

            var imported = new QuestionFormViewModel(surveys, bank, await EmptyQueue());
            imported.Form.SurveyVersionId = version.VersionId;
            Assert.True(await imported.LoadQuestionFromQuestionBankAsync(segment.Id));
            // Loading the bank segment into a new form and saving it should carry its headline
            // into the survey version, checked at the end.
            Assert.True((await imported.SaveAsync(null)).IsTrue);

            // A form tied to the parent's "Works" condition; saving it twice must still leave
            // exactly one entry in that condition's Navigation, as the last assertion checks.
            var conditional = new QuestionFormViewModel(surveys, bank, await EmptyQueue()) { ParentQuestionId = parent.Id, ConditionId = works.Id };
            conditional.Form.SurveyVersionId = version.VersionId;
            conditional.Form.Content = "Where do you work?";
            conditional.Form.QuestionTypeId = (int)QuestionTypeEnum.ShortText;
            await conditional.SaveAsync(null);
            await conditional.SaveAsync(null);

            var stored = new SurveyManager((await surveys.GetVersionAsync(version.VersionId)).Item.Survey);
            Assert.Equal("First leg", stored.Single(q => q.Content == "Journey").Headlines.Single().Text);
            Assert.Single(stored.Find(parent.Id).ConditionalNavigations.Single().Navigation);
        }
    }
}
