/*
 * Exercises each REST job without the device screens: view models and the pending action executor
 * run against the backend, with stores opened on Akavache's BlobCache. Sign-in through
 * LoginViewModel fills _me from its remote authentication callback. The registry properties read
 * the user id from _me, so they are used only after a successful SignIn. Changes made by view
 * models are appended to the shared PendingActionRegistry and reach the backend only when
 * ExecuteAsync runs with a session. After that, the test reads the backend or refreshes a view
 * model to see the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core;
using Footprints.Core.API;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.ViewModels;
using Footprints.Payload;
using Newtonsoft.Json;
using Xunit;
using Config = Footprints.Core.Config;

namespace Footprints.Tests
{
    /// <summary>
    /// Each REST job through the app's view models and offline queue against the backend
    /// replacement, with the stores built as the Android app's Bootstrap builds them.
    /// </summary>
    [Collection("Backend")]
    public class RestTests
    {
        static readonly Guid JourneysId = new Guid("a0000000-0000-0000-0000-000000000001");
        static readonly Guid SurveyId = new Guid("b0000000-0000-0000-0000-000000000001");

        // The message keys stand for the texts the activities read from strings.xml.
        static Dictionary<string, string> Messages => new[] { LoginViewModel.MSG_ACCOUNT_DISABLED, LoginViewModel.MSG_CANNOT_FIND_ACCOUNT,
            LoginViewModel.MSG_TOO_MANY_FAILED_LOGIN, LoginViewModel.MSG_UNKNOWN_ERROR }.ToDictionary(k => k);

        /// <summary>
        /// Set only by the remote authentication callback in SignIn; it stays null while every
        /// sign-in has failed.
        /// </summary>
        UserInfo _me;
        string Session => _me.User.SessionId;
        /// <summary>
        /// Each access builds a new registry on the same store and key, bound to the signed-in
        /// user's id. Reading it before sign-in throws, because _me is still null.
        /// </summary>
        ProjectRegistry Projects => new ProjectRegistry(BlobCache.Secure, Config.Store.ProjectRegistry, _me.User.Id);
        TaskRegistry Tasks => new TaskRegistry(BlobCache.Secure, Config.Store.TaskRegistry, _me.User.Id);
        SurveyRegistry Surveys => new SurveyRegistry(BlobCache.LocalMachine, Config.Store.SurveyRegistry, _me.User.Id);
        static Sensors Sensors => new Sensors(BlobCache.LocalMachine, Config.Store.GpsSensor);
        /// <summary>
        /// One queue on the local machine cache for every test and user, so an action left behind
        /// by one test would show in another test's counts.
        /// </summary>
        static PendingActionRegistry Queue => new PendingActionRegistry(BlobCache.LocalMachine, Config.Store.PendingActionRegistry);

        /// <summary>
        /// SignIn passes a null session id, since none exists yet; later calls pass the current
        /// session.
        /// </summary>
        static UserService Users(string sessionId) => new UserService(new UserRegistry(BlobCache.Secure, Config.Store.UserRegistry),
            new CommunityRegistry(BlobCache.Secure, Config.Store.CommunityRegistry), new ActiveUsersRegistry(BlobCache.Secure, Config.Store.ActiveUsersRegistry), sessionId);

        async Task<LoginViewModel> SignIn(string email, string password)
        {
            var vm = new LoginViewModel(Users(null), new LocalPassword(BlobCache.Secure, Config.Store.LocalPassword))
            {
                Email = email, Password = password, Pin = "1234", ConfirmedPin = "1234", MessageTable = Messages,
                OnUserRemoteAuthenticated = (user, sessionId) => _me = new UserInfo(user)
            };
            // The command reports its outcome through the view model's flags and message, so
            // failures are read there rather than caught.
            await vm.NormalLoginAsync.Execute();
            return vm;
        }

        [Fact]
        public async Task Sign_in_checks_password_and_account()
        {
            Assert.Equal(LoginViewModel.MSG_CANNOT_FIND_ACCOUNT, (await SignIn("karim@example.org", "wrong")).OnLoginMessage);
            Assert.Equal(LoginViewModel.MSG_ACCOUNT_DISABLED, (await SignIn("omar@example.org", "omar-pass")).OnLoginMessage);
            // Neither failed attempt reaches the callback, so _me is still unset.
            Assert.Null(_me);

            Assert.True((await SignIn("karim@example.org", "karim-pass")).OnLoginDone);
            Assert.Equal(2, _me.User.Id);
            // The user service reads back the stored current user, whose session must be the one
            // the callback received.
            Assert.Equal(Session, (await Users(null).GetCurrentUserAsync()).SessionId);
            Assert.False(string.IsNullOrEmpty(Session));
        }

        [Fact]
        public async Task Request_account_then_sign_in_with_it()
        {
            var vm = new RequestAccountViewModel { Email = "nadia@example.org", Password = "nadia-pass", FirstName = "Nadia", LastName = "Aziz", CountryCode = "JO", AssociatedOrganization = 1 };
            await vm.RequestAccountAsync.Execute();
            Assert.True(vm.OnRequestAccountDone);
            Assert.True((await SignIn("nadia@example.org", "nadia-pass")).OnLoginDone);
            Assert.Equal("Nadia", _me.User.FirstName);

            // Running the same request again for the same email now fails with the backend's
            // message.
            await vm.RequestAccountAsync.Execute();
            Assert.False(vm.OnRequestAccountDone);
            Assert.Equal("This e-mail address has an account already.", vm.OnRegistrationMessage);
        }

        [Fact]
        public async Task Reset_password_of_known_and_unknown_email()
        {
            var vm = new ResetPasswordViewModel { Email = "lina@example.org", MessageTable = Messages };
            await vm.ResetPasswordAsync.Execute();
            Assert.True(vm.OnResetPasswordDone);

            vm.Email = "nobody@example.org";
            await vm.ResetPasswordAsync.Execute();
            Assert.False(vm.OnResetPasswordDone);
            Assert.Equal(ResetPasswordViewModel.MSG_CANNOT_FIND_ACCOUNT, vm.OnResetPasswordMessage);
        }

        [Fact]
        public async Task Created_project_is_sent_through_the_queue_and_listed()
        {
            await SignIn("amal@example.org", "amal-pass");
            var executor = new PendingActionExecutor(Queue);
            var form = new ProjectFormViewModel(Projects, executor, _me);
            form.Form.Name = "Border crossings";
            form.Form.Description = "Where people cross";
            await form.CreateAsync.Execute();
            // Creating a project queues two actions, the project and its members, before anything
            // is sent.
            Assert.Equal(new[] { PendingActionType.UpdateProject, PendingActionType.UpdateMembers }, (await executor.GetPendingActionsAsync()).Select(a => a.Type));
            // Two actions sent and none refused; the last item counts actions refused and kept, as
            // the unknown-session test shows.
            Assert.Equal(Tuple.Create(2, 0, 0), await executor.ExecuteAsync(Session));

            // The list is refreshed from the backend and then loaded from the stores. The new
            // project must show its one member, and the seeded project its one survey.
            var list = new ProjectListViewModel(Projects, Tasks, Surveys, Sensors, Users(Session));
            await list.RefreshAsync.Execute();
            await list.Load();
            Assert.Contains(list.Projects, p => p.Id == form.Form.Id && p.Name == "Border crossings" && p.MemberCount == 1);
            Assert.Contains(list.Projects, p => p.Id == JourneysId && p.SurveyCount == 1);
        }

        [Fact]
        public async Task Added_task_reaches_the_server_through_the_queue()
        {
            await SignIn("amal@example.org", "amal-pass");
            var executor = new PendingActionExecutor(Queue);
            var vm = new TaskListViewModel(Sensors, executor, Tasks, _me) { Project = new ProjectMeta { Id = JourneysId, Name = "Journeys 2024" } };
            var task = new TaskInfo { Title = "Visit the camp", Description = "Meet the families", DueDate = DateTime.UtcNow.AddDays(3) };
            await vm.AddTaskAsync.Execute(task);
            // The task is listed locally at once under its own id, before the queue is sent.
            Assert.Equal(task.Id, vm.Tasks.Single().Task.Id);
            Assert.Equal(Tuple.Create(1, 0, 0), await executor.ExecuteAsync(Session));

            var held = (await new TaskAPI().GetProjectTasksAsync(Session, JourneysId)).Tasks.Single(t => t.Id == task.Id);
            Assert.Equal(new[] { "Visit the camp", "Meet the families" }, new[] { held.Title, held.Description });
        }

        [Fact]
        public async Task Survey_list_refresh_stores_the_survey_with_all_question_types()
        {
            await SignIn("amal@example.org", "amal-pass");
            var vm = new SurveyListViewModel(Surveys, Projects, Sensors, _me);
            await vm.RefreshSurveysAsync.Execute();
            var listed = vm.Surveys.Single(s => s.SurveyId == SurveyId);
            Assert.Equal("Household journey survey", listed.Name);
            Assert.Equal(15, listed.QuestionCount);

            var stored = (await Surveys.GetVersionAsync(listed.VersionId)).Item.Survey;
            // The seed survey uses every question type from 1 to 15 at least once.
            Assert.Equal(Enumerable.Range(1, 15), stored.Questions.Select(q => q.QuestionTypeId).Distinct().OrderBy(t => t));
        }

        [Fact]
        public async Task Submitted_answer_is_approved_through_the_queue()
        {
            await SignIn("amal@example.org", "amal-pass");
            await new SurveyListViewModel(Surveys, Projects, Sensors, _me).RefreshSurveysAsync.Execute();
            var answers = new AnswerRegistry(BlobCache.Secure, Config.Store.AnswerRegistry, _me.User.Id);
            var answer = new SurveyAnswers { Id = Guid.NewGuid(), SurveyId = SurveyId, SurveyName = "Household journey survey", DateCreated = DateTime.UtcNow };
            await answers.SaveAnswersAsync(answer);

            // The executor is given the answer registry, which the answer actions use. Submit and
            // approve then queue one action each.
            var executor = new PendingActionExecutor(Queue) { AnswerRegistry = answers };
            var vm = new SurveyAnswersViewModel(answers, Surveys, Projects, Sensors, executor, _me);
            await vm.SubmitAsync(SurveyId, answer.Id);
            await vm.ApproveAsync(SurveyId, answer.Id);
            Assert.Equal(Tuple.Create(2, 0, 0), await executor.ExecuteAsync(Session));

            var held = (await new SurveyAnswerAPI().GetSurveyAnswersAsync(SurveyId, Session)).SurveyAnswers.Single(a => a.Id == answer.Id);
            Assert.True(held.IsApproved);
            Assert.Equal(1, held.ApprovedByUserId);
            // After a refresh from the backend, the local answer also shows as approved.
            await vm.RefreshAsync(SurveyId);
            Assert.True(vm.Answers.Single(a => a.SurveyAnswersId == answer.Id).IsApproved);
        }

        [Fact]
        public async Task Question_bank_refresh_lists_the_bank()
        {
            await SignIn("amal@example.org", "amal-pass");
            var vm = new QuestionListViewModel(Surveys, new QuestionBankRegistry(BlobCache.Secure, Config.Store.QuestionBankRegistry, _me.User.Id), Sensors, Users(Session));
            await vm.RefreshAsync.Execute();
            Assert.True(vm.Questions.Count >= 2);
            Assert.Contains(vm.Questions, q => q.Content == "What is your age group?" && q.IsFromBank);
        }

        [Fact]
        public async Task Action_refused_for_unknown_session_stays_queued()
        {
            var executor = new PendingActionExecutor(Queue);
            // A task payload in its REST form is appended to the queue directly, without going
            // through a view model.
            var action = new PendingAction { Type = PendingActionType.UpdateTask, Payload = JsonConvert.SerializeObject(new TaskInfo { Title = "Offline" }.ToREST()) };
            await executor.AppendAsync(action);
            // The backend refuses the unknown session: nothing is sent, one action is refused, and
            // that action stays in the queue.
            Assert.Equal(Tuple.Create(0, 0, 1), await executor.ExecuteAsync("unknown-session"));
            Assert.Contains(action.Id, (await executor.GetPendingActionsAsync()).Select(a => a.Id));
            // Removed here so the shared queue does not carry it into other tests' counts.
            await Queue.RemoveAsync(action.Id);
        }
    }
}
