// Replacement for the app's REST backend, which is not in the repo: every route the app's REST
// clients call, on the app's own Payload classes and JSON settings, with its state in memory,
// loaded at start from seed.json. Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Footprints.Backend;
using Footprints.Payload.REST;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SP = Footprints.Payload.REST.SurveyPayload;

var st = new State(JsonConvert.DeserializeObject<Seed>(
	File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), State.Settings));
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

// Identity: login, accounts, community.
app.MapPost("v2/identity/authenticate", (HttpContext c) => st.Do<Login>(c, false, (l, _) => st.Authenticate(l)));
app.MapPost("v2/identity/requestaccount", (HttpContext c) => st.Do<Account>(c, false, (a, _) => st.Register(a)));
app.MapPost("v2/identity/resetpassword", (HttpContext c) => st.Do<ResetPassword>(c, false, (r, _) =>
	st.Find(r.Email) != null ? ResetPassword.Reply.Ok() : ResetPassword.Reply.AccountNotFound("No account uses this e-mail address.")));
app.MapPost("v2/identity/updateCommunityFlag", (HttpContext c) => st.Do<UpdateUserCommunityFlag>(c, true, (f, me) =>
{
	var u = st.Users.FirstOrDefault(x => x.Id == f.Id);
	if (u == null)
		return new UpdateUserCommunityFlag.Reply { Message = "Unknown user." };
	u.Community = f.BePartOfCommuity;
	return new UpdateUserCommunityFlag.Reply { IsSuccess = true };
}));
app.MapGet("v2/identity/community", (HttpContext c) => st.Do<object>(c, true, (_, me) => st.Users.Where(u => u.Community).Select(u => st.ToUser(u, null)).ToList()));
app.MapGet("v2/identity/active", (HttpContext c) => st.Do<object>(c, true, (_, me) => st.Users.Where(u => !u.Disabled).Select(u => st.ToUser(u, null)).ToList()));

// Lookups and places (anonymous).
app.MapGet("v2/lookup", (HttpContext c) => st.Do<object>(c, false, (_, me) => st.Lookup));
app.MapGet("v2/location", (HttpContext c) => st.Do<object>(c, false, (_, me) =>
{
	var codes = c.Request.Query["CountryCodes"].ToString().Split(',');
	return st.Locations.Where(l => codes.Contains(l.CountryCode, StringComparer.OrdinalIgnoreCase)).ToList();
}));

// Projects and their members and media.
app.MapGet("v2/project/user/{userId:int}", (HttpContext c, int userId) => st.Do<object>(c, true, (_, me) => st.ProjectList(st.ProjectsOf(userId))));
app.MapGet("v2/project", (HttpContext c) => st.Do<object>(c, false, (_, me) => st.ProjectList(st.Projects.Values.Where(p => p.IsActive))));
app.MapPost("v2/project/update", (HttpContext c) => st.Do<ProjectItem>(c, true, (p, me) =>
{
	var s = st.Project(p.Id, me);
	s.Name = p.Name;
	s.Description = p.Description;
	s.Organization = p.Organization ?? s.Organization;
	if (p.Members != null)
		s.Members = p.Members.Select(st.Fill).ToList();
	return new ProjectItem.Reply { Project = st.Out(s) };
}));
app.MapPut("v2/member/{projectId:guid}/update", (HttpContext c, Guid projectId) => st.Do<List<MemberItem>>(c, true, (m, me) =>
{
	var p = st.Project(projectId, me);
	p.Members = m.Select(st.Fill).ToList();
	return new MemberItem.Reply { Members = p.Members.ToList() };
}));
app.MapPost("v2/project/{projectId:guid}/media", (HttpContext c, Guid projectId) => st.Do<ProjectMedia>(c, true, (m, me) =>
{
	m.ProjectId = projectId;
	st.ProjectMedia[m.Id] = m;
	return new object();
}));

// Tasks and their media.
app.MapGet("v2/task/project/{projectId:guid}", (HttpContext c, Guid projectId) => st.Do<object>(c, true, (_, me) =>
	st.TaskList(t => t.Project?.Id == projectId)));
app.MapGet("v2/task/user/{userId:int}", (HttpContext c, int userId) => st.Do<object>(c, true, (_, me) =>
	st.TaskList(t => st.Creator[t.Id] == userId || t.DelegatedTo?.UserId == userId)));
app.MapGet("v2/task/{taskId:guid}", (HttpContext c, Guid taskId) => st.Do<object>(c, true, (_, me) =>
	st.Tasks.TryGetValue(taskId, out var t)
		? new TaskItem.Reply { Task = st.Out(t, true) }
		: new TaskItem.Reply { Status = TaskItem.UpdateTaskResult.TaskNotFound, Message = "Unknown task." }));
app.MapPost("v2/task/update", (HttpContext c) => st.Do<TaskItem>(c, true, (t, me) =>
{
	if (!st.Tasks.ContainsKey(t.Id))
		st.Creator[t.Id] = me.Id;
	st.Tasks[t.Id] = t;
	return new TaskItem.Reply { Task = st.Out(t, false) };
}));
app.MapPost("v2/task/{taskId:guid}/media", (HttpContext c, Guid taskId) => st.Do<TaskMedia>(c, true, (m, me) =>
{
	m.TaskId = taskId;
	st.TaskMedia[m.Id] = m;
	return new object();
}));

// Surveys.
app.MapGet("v2/survey/project/{projectId:guid}", (HttpContext c, Guid projectId) => st.Do<object>(c, true, (_, me) =>
	new SP.ListReply { Surveys = st.Surveys.Values.Where(s => s.ProjectId == projectId).ToList() }));
app.MapGet("v2/survey/user/{userId:int}", (HttpContext c, int userId) => st.Do<object>(c, true, (_, me) =>
	new SP.ListReply { Surveys = st.SurveysOf(userId).ToList() }));
app.MapGet("v2/survey/summary/user/{userId:int}", (HttpContext c, int userId) => st.Do<object>(c, true, (_, me) =>
	SP.SurveySummaryReply.OK(st.SurveysOf(userId).Select(st.Summary).ToList())));
app.MapPost("v2/survey/update", (HttpContext c) => st.Do<Survey>(c, true, (s, me) =>
{
	s.Sections ??= new List<Section>();
	s.LastModified = DateTime.UtcNow;
	s.DateCreated = st.Surveys.TryGetValue(s.Id.Value, out var old) ? old.DateCreated : s.LastModified;
	if (string.IsNullOrEmpty(s.SubmitedByUserId))
		s.SubmitedByUserId = me.Id.ToString();
	st.Surveys[s.Id.Value] = s;
	// Questions suggested to the bank before their survey arrived join it now.
	foreach (var id in st.Pending.ToList())
		if (st.FindQuestion(id) is Question q && st.Pending.Remove(id))
			st.Bank[id] = q;
	return new SP.Reply();
}));
app.MapPost("v2/survey/{surveyId:guid}/draft", (HttpContext c, Guid surveyId) => st.Do<object>(c, true, (_, me) =>
{
	if (!st.Surveys.TryGetValue(surveyId, out var s))
		return new SP.DraftReply { Status = SP.DraftSurveyResult.SurveyNotFound, Message = "Unknown survey." };
	s.IsLocked = true;
	s.IsFinalized = false;
	s.LastModified = DateTime.UtcNow;
	return new SP.DraftReply();
}));

// Survey answers (interviews).
app.MapGet("v2/surveyanswer/{surveyId:guid}", (HttpContext c, Guid surveyId) => st.Do<object>(c, true, (_, me) =>
	st.AnswerList(a => a.SurveyId == surveyId)));
app.MapGet("v2/surveyanswer/{surveyId:guid}/user/{userId:int}", (HttpContext c, Guid surveyId, int userId) => st.Do<object>(c, true, (_, me) =>
	st.AnswerList(a => a.SurveyId == surveyId && a.ConductedBy == userId)));
app.MapPost("v2/surveyanswer/update", (HttpContext c) => st.Do<SurveyAnswer>(c, true, (a, me) =>
{
	a.Id ??= Guid.NewGuid();
	if (a.ConductedBy == 0)
		a.ConductedBy = me.Id;
	st.Answers[a.Id.Value] = a;
	return new SurveyAnswer.Reply();
}));
app.MapPost("v2/surveyanswer/approve", (HttpContext c) => st.Do<SurveyAnswer.Approve>(c, true, (p, me) =>
{
	st.Approvals[p.SurveyAnswerId] = p;
	return SurveyAnswer.ApproveReply.OK();
}));
app.MapPost("v2/surveyanswer/interviewid", (HttpContext c) => st.Do<UpdateSurveyAnswerId>(c, true, (r, me) =>
{
	if (!st.Numbers.TryGetValue(r.Id, out var n))
		st.Numbers[r.Id] = n = $"{(string.IsNullOrEmpty(r.CountryCode) ? "XX" : r.CountryCode.ToUpperInvariant())}-{st.Numbers.Count + 1:D4}";
	return new UpdateSurveyAnswerId.Reply { UniqueNumber = n };
}));
app.MapPost("v2/surveyanswer/media", (HttpContext c) => st.Do<QuestionAnswerMedia>(c, true, (m, me) =>
{
	st.AnswerMedia[m.Id] = m;
	return new object();
}));

// Question bank.
app.MapGet("v2/questionbank", (HttpContext c) => st.Do<object>(c, true, (_, me) => QuestionBankReply.OK(st.Bank.Values.ToList())));
app.MapPost("v2/questionbank/submit/{questionId:guid}", (HttpContext c, Guid questionId) => st.Do<object>(c, true, (_, me) =>
{
	var q = st.FindQuestion(questionId);
	if (q == null)
	{
		st.Pending.Add(questionId);
		// Without a Question key: the app's QuestionConverter cannot read "Question": null.
		return new { Status = QuestionBankResult.Error, Message = "The question's survey has not arrived yet; the question joins the bank when it does." };
	}
	st.Bank[questionId] = q;
	return SubmitQuestionBankReply.OK(q);
}));
app.MapPost("v2/questionbank/{id:guid}/Used", (HttpContext c, Guid id) => st.Do<object>(c, true, (_, me) =>
{
	if (!st.Bank.ContainsKey(id))
		return QuestionBankUsageReply.Error("Not in the question bank.");
	st.Usage[id] = st.Usage.GetValueOrDefault(id) + 1;
	return QuestionBankUsageReply.OK();
}));

// Segment locations of journey answers.
app.MapPost("v2/SegementLocation/Update/{surveyAnswerId:guid}", (HttpContext c, Guid surveyAnswerId) => st.Do<SurveyAnswerLocations>(c, true, (l, me) =>
{
	st.Segments[surveyAnswerId] = l;
	return SurveyAnswerLocations.Reply.OK();
}));
app.MapGet("v2/SegementLocation/Existing", (HttpContext c) => st.Do<object>(c, true, (_, me) => st.Segments.Keys.ToList()));

app.Run();
