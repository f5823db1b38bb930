// Replacement for the app's REST backend, which is not in the repo: the server's state in memory
// and the rules that the routes in Program.cs share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Footprints.Payload.JsonConverters;
using Footprints.Payload.REST;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Footprints.Backend
{
	/// <summary>A user account: the registration it came from plus what the server keeps.</summary>
	public class Account : Registration
	{
		public int Id;
		public bool Community, Disabled;
		public int FailedLogins;
	}

	/// <summary>The shape of seed.json.</summary>
	public class Seed
	{
		public List<Account> Users;
		public Lookup Lookup;
		public List<LocationSummary> Locations;
		public List<ProjectItem> Projects;
		public List<Survey> Surveys;
		public List<Question> QuestionBank;
	}

	public class State
	{
		const int MaxFailedLogins = 5;

		// The same settings as the app's Core/API/HttpClientExtensions.cs.
		public static JsonSerializerSettings Settings => new JsonSerializerSettings
		{
			Converters = { new QuestionConverter(), new ConditionConverter(), new QuestionAnswerConverter() }
		};

		public readonly List<Account> Users;
		public readonly Lookup Lookup;
		public readonly List<LocationSummary> Locations;
		public readonly Dictionary<string, Account> Sessions = new Dictionary<string, Account>();
		public readonly Dictionary<Guid, ProjectItem> Projects = new Dictionary<Guid, ProjectItem>();
		// Who created each project or task.
		public readonly Dictionary<Guid, int> Creator = new Dictionary<Guid, int>();
		public readonly Dictionary<Guid, ProjectMedia> ProjectMedia = new Dictionary<Guid, ProjectMedia>();
		public readonly Dictionary<Guid, TaskItem> Tasks = new Dictionary<Guid, TaskItem>();
		public readonly Dictionary<Guid, TaskMedia> TaskMedia = new Dictionary<Guid, TaskMedia>();
		public readonly Dictionary<Guid, Survey> Surveys = new Dictionary<Guid, Survey>();
		public readonly Dictionary<Guid, SurveyAnswer> Answers = new Dictionary<Guid, SurveyAnswer>();
		// Approvals and interview numbers are kept apart from the answers, so they hold whether they
		// arrive before the answer or it is sent again afterwards.
		public readonly Dictionary<Guid, SurveyAnswer.Approve> Approvals = new Dictionary<Guid, SurveyAnswer.Approve>();
		public readonly Dictionary<Guid, string> Numbers = new Dictionary<Guid, string>();
		public readonly Dictionary<Guid, QuestionAnswerMedia> AnswerMedia = new Dictionary<Guid, QuestionAnswerMedia>();
		public readonly Dictionary<Guid, Question> Bank = new Dictionary<Guid, Question>();
		public readonly Dictionary<Guid, int> Usage = new Dictionary<Guid, int>();
		// Questions suggested to the bank before their survey arrived.
		public readonly HashSet<Guid> Pending = new HashSet<Guid>();
		public readonly Dictionary<Guid, SurveyAnswerLocations> Segments = new Dictionary<Guid, SurveyAnswerLocations>();

		public State(Seed seed)
		{
			Users = seed.Users;
			Lookup = seed.Lookup;
			Locations = seed.Locations;
			foreach (var p in seed.Projects)
			{
				p.IsActive = true;
				p.Members = p.Members.Select(Fill).ToList();
				Projects[p.Id] = p;
				Creator[p.Id] = p.Members.First(m => m.IsCoordinator).UserId;
			}
			foreach (var s in seed.Surveys)
				Surveys[s.Id.Value] = s;
			foreach (var q in seed.QuestionBank)
				Bank[q.Id.Value] = q;
		}

		/// <summary>
		/// Reads the body as T with the app's settings, answers 401 to a route that needs a session
		/// when the sessionId is unknown, and writes what the job returns as JSON. One job at a time.
		/// </summary>
		public async Task Do<T>(HttpContext c, bool needsSession, Func<T, Account, object> job)
		{
			var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
			string reply;
			lock (this)
			{
				Account me = null;
				if (needsSession && !Sessions.TryGetValue(c.Request.Query["sessionId"].ToString(), out me))
				{
					c.Response.StatusCode = 401;
					return;
				}
				reply = JsonConvert.SerializeObject(job(string.IsNullOrWhiteSpace(body) ? default : JsonConvert.DeserializeObject<T>(body, Settings), me), Settings);
			}
			c.Response.ContentType = "application/json";
			await c.Response.WriteAsync(reply);
		}

		public Account Find(string email) =>
			Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

		public Login.Reply Authenticate(Login login)
		{
			var u = Find(login.Email);
			var reply = new Login.Reply { Status = AuthenticationResult.AccountNotFound };
			if (u == null)
				return reply;
			if (u.Disabled)
				reply.Status = AuthenticationResult.AccountDisabled;
			else if (u.FailedLogins >= MaxFailedLogins)
				reply.Status = AuthenticationResult.TooManyFailedLogin;
			// The statuses have no "wrong password": it answers as an unknown account until the lock.
			else if (u.Password != login.UnencryptedPassword)
				reply.Status = ++u.FailedLogins >= MaxFailedLogins ? AuthenticationResult.TooManyFailedLogin : AuthenticationResult.AccountNotFound;
			else
			{
				u.FailedLogins = 0;
				reply.Status = AuthenticationResult.OK;
				reply.UserSessionId = Guid.NewGuid().ToString("N");
				Sessions[reply.UserSessionId] = u;
				reply.User = ToUser(u, reply.UserSessionId);
			}
			return reply;
		}

		public Registration.Reply Register(Account a)
		{
			if (string.IsNullOrWhiteSpace(a.Email) || string.IsNullOrEmpty(a.Password))
				return new Registration.Reply { Status = Registration.RegistrationResult.Error, Message = "An e-mail address and a password are needed." };
			if (Find(a.Email) != null)
				return new Registration.Reply { Status = Registration.RegistrationResult.EmailUsedBefore, Message = "This e-mail address has an account already." };
			a.Email = a.Email.Trim();
			a.Id = Users.Max(u => u.Id) + 1;
			Users.Add(a);
			return new Registration.Reply { User = ToUser(a, null) };
		}

		public User ToUser(Account u, string sessionId) => new User
		{
			Id = u.Id,
			FirstName = u.FirstName,
			LastName = u.LastName,
			Email = u.Email,
			PhoneNumber = u.PhoneNumber,
			SessionId = sessionId,
			Organization = Lookup.Organizations.FirstOrDefault(o => o.Id == u.OrganizationId),
			CurrentCountry = Lookup.Nationalities.FirstOrDefault(n => n.Id == u.CountryCode),
			Projects = ProjectsOf(u.Id).Select(p => new ProjectSummary { Id = p.Id, Name = p.Name, Description = p.Description }).ToList()
		};

		/// <summary>Fills a member's user id and names from the accounts.</summary>
		public MemberItem Fill(MemberItem m)
		{
			var u = Users.FirstOrDefault(x => x.Id == (m.UserId != 0 ? m.UserId : m.Id)) ?? Find(m.Email);
			if (u != null)
			{
				m.UserId = m.Id = u.Id;
				m.FirstName ??= u.FirstName;
				m.LastName ??= u.LastName;
				m.Email ??= u.Email;
			}
			return m;
		}

		/// <summary>The project with this id; a stub when its members or its update came first.</summary>
		public ProjectItem Project(Guid id, Account me)
		{
			if (!Projects.TryGetValue(id, out var p))
			{
				Projects[id] = p = new ProjectItem { Id = id, IsActive = true, Members = new List<MemberItem>() };
				Creator[id] = me.Id;
			}
			return p;
		}

		public IEnumerable<ProjectItem> ProjectsOf(int userId) =>
			Projects.Values.Where(p => Creator[p.Id] == userId || p.Members.Any(m => m.UserId == userId));

		/// <summary>A project as sent back: its members and the surveys that name it.</summary>
		public ProjectItem Out(ProjectItem p)
		{
			p.Surveys = Surveys.Values.Where(s => s.ProjectId == p.Id).Select(Summary).ToList();
			return p;
		}

		public ProjectItem.ListReply ProjectList(IEnumerable<ProjectItem> projects) =>
			new ProjectItem.ListReply { Projects = projects.Select(Out).ToList() };

		public SurveySummary Summary(Survey s) => new SurveySummary { Id = s.Id.Value, Name = s.Name, LastUpdated = s.LastModified };

		/// <summary>A task as sent back, with its media (base64) or with empty media lists.</summary>
		public TaskItem Out(TaskItem t, bool withMedia)
		{
			var media = TaskMedia.Values.Where(m => withMedia && m.TaskId == t.Id).ToList();
			t.Videos = media.Where(IsVideo).ToList();
			t.Images = media.Except(t.Videos).ToList();
			return t;
		}

		// The client's media kinds are not all in MediaType; anything not a video is shown as an image.
		static bool IsVideo(Media m)
		{
			var kind = m.TypeId != 0 ? m.TypeId : (int)m.Type;
			return kind == (int)MediaType.Video || kind != (int)MediaType.Image
				&& new[] { ".mp4", ".3gp", ".mov", ".avi", ".mkv", ".webm" }.Contains(Path.GetExtension(m.FileName ?? "").ToLowerInvariant());
		}

		public TaskItem.ListReply TaskList(Func<TaskItem, bool> filter) =>
			new TaskItem.ListReply { Tasks = Tasks.Values.Where(filter).Select(t => Out(t, false)).ToList() };

		/// <summary>Surveys the user submitted or that belong to the user's projects.</summary>
		public IEnumerable<Survey> SurveysOf(int userId)
		{
			var projects = ProjectsOf(userId).Select(p => p.Id).ToList();
			return Surveys.Values.Where(s => s.SubmitedByUserId == userId.ToString() || s.ProjectId.HasValue && projects.Contains(s.ProjectId.Value));
		}

		/// <summary>A question of any stored survey, looked for in sub-questions too.</summary>
		public Question FindQuestion(Guid? id) => Surveys.Values.Select(s => FindQuestion(s, id)).FirstOrDefault(q => q != null);

		static Question FindQuestion(Survey s, Guid? id) => FindQuestion(s?.Sections.SelectMany(x => x.Questions ?? new List<Question>()), id);

		static Question FindQuestion(IEnumerable<Question> questions, Guid? id) =>
			questions?.Select(q => q.Id == id ? q : FindQuestion(q.SubQuestions, id)).FirstOrDefault(q => q != null);

		public SurveyAnswer.ListReply AnswerList(Func<SurveyAnswer, bool> filter) =>
			new SurveyAnswer.ListReply { SurveyAnswers = Answers.Values.Where(filter).Select(Out).ToList() };

		/// <summary>
		/// An answer as sent back: survey name, interviewer name, approval and interview number
		/// filled in, and each question answer with its question's number (SN), which the client
		/// sorts by.
		/// </summary>
		SurveyAnswer Out(SurveyAnswer a)
		{
			Surveys.TryGetValue(a.SurveyId, out var s);
			a.SurveyName = s?.Name ?? a.SurveyName;
			a.ConductedByUser = Name(a.ConductedBy) ?? a.ConductedByUser;
			a.Answers ??= new QuestionAnswer[0];
			var n = 0;
			foreach (var qa in a.Answers)
			{
				var q = FindQuestion(s, qa.QuestionId);
				qa.Question ??= Question.GetQuestionModel(qa.QuestionTypeId);
				qa.Question.Id ??= qa.QuestionId;
				qa.Question.SN = q?.SN ?? qa.Question.SN ?? (++n).ToString();
				qa.Question.Text ??= q?.Text;
			}
			if (Approvals.TryGetValue(a.Id.Value, out var ap))
			{
				a.IsApproved = true;
				a.ApprovedByUserId = ap.UserId;
				a.ApprovedBy = Name(ap.UserId);
				a.ApprovalDateTime = ap.ApprovalDate;
			}
			if (Numbers.TryGetValue(a.Id.Value, out var number))
				a.UniqueNumber = number;
			return a;
		}

		string Name(int userId) => Users.Where(u => u.Id == userId).Select(u => u.FirstName + " " + u.LastName).FirstOrDefault();
	}
}
