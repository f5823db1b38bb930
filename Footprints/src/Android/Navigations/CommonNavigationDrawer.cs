/*
 * Builds the list adapters and item-click handlers for the app's side drawers: the logged-in home
 * menu, the no-login menu, the conduct-survey question list and the question-form menu. Each click
 * handler maps the clicked position back into the same static array or list its adapter was built
 * from, so item order and text must stay in step between the two. The survey part keeps the
 * current survey view model, the built rows and a list of question ids to skip in static fields
 * shared by every caller. A survey adapter method must therefore run before its click handler, and
 * rows are rebuilt from scratch on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Acr.UserDialogs;
using Footprints.Android.Adapters;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.ViewModels;
using Footprints.Payload;
using static Footprints.Core.Config;
using Footprints.Android.Surveys.Adapters;
using Footprints.Core.Surveys;
using Footprints.Android.Messaging;

namespace Footprints.Android.Navigations
{
    /// <summary>
    /// Common navigation drawer.
    /// Collects array based nvigations.
    /// </summary>
    public static class CommonNavigationDrawer
    {
        /// <summary>
        /// The menu items for logged in usere.
        /// </summary>
        public static HomeDrawerViewModel[] LoggedInHomeMenu = new HomeDrawerViewModel[]
        {
            new HomeDrawerViewModel(
                "Home",
                Resource.Drawable.home
            ),
            new HomeDrawerViewModel(
                "Projects",
                Resource.Drawable.projects
            ), new HomeDrawerViewModel(
                "Surveys",
                Resource.Drawable.surveys
            ),
            new HomeDrawerViewModel(
                "Tasks",
                Resource.Drawable.tasks
            ),
            new HomeDrawerViewModel(
                "Contacts",
                Resource.Drawable.contacts
            ),
            new HomeDrawerViewModel(
                "Notes",
                Resource.Drawable.notes
            ),
            new HomeDrawerViewModel(
                "Countries",
                Resource.Drawable.country
            ),
            new HomeDrawerViewModel(
                "Profile",
                Resource.Drawable.account
            ),
            new HomeDrawerViewModel(
                "Media browser",
                Resource.Drawable.gps_marker
            ),
            new HomeDrawerViewModel(
                "Pending Actions",
                Resource.Drawable.my_location
            ),
            new HomeDrawerViewModel(
                "Segment Locations",
                Resource.Drawable.my_location
            ),
            new HomeDrawerViewModel(
                "Log out",
                Resource.Drawable.logout
            )
        };

        /// <summary>
        /// Navigation menu for loggedin users.
        /// </summary>
        /// <param name="ctx">Ctx.</param>
        /// <returns>list view adapter.</returns>
        public static HomeDrawerAdapter LoggedInHomeAdapter(Activity ctx)
        {
            // Wraps a list copy of LoggedInHomeMenu in the same order, so adapter positions equal
            // indexes into that array, which LoggedInHomeClick relies on when it reads
            // LoggedInHomeMenu[e.Position].
            return new HomeDrawerAdapter(
                ctx,
                LoggedInHomeMenu.ToList()
            );
        }

        /// <summary>
        /// navigation menu for no-login users.
        /// </summary>
        public static string[] NoLoginHomeMenu = new string[]
        {
            "Home",
            "Explore Public Data",
            "Login",
        };

        /// <summary>
        /// Navigation menu click liestener for loggedin user.
        /// </summary>
        /// <returns>The home click.</returns>
        /// <param name="ctx">Ctx.</param>
        /// <param name="dlg">Dlg.</param>
        /// <param name="drawer">Drawer.</param>
        public static EventHandler<AdapterView.ItemClickEventArgs> LoggedInHomeClick(
            Context ctx,
            IUserDialogs dlg,
            string source,
            global::Android.Support.V4.Widget.DrawerLayout drawer = null
        )
        {
            // The handler resolves the clicked row by position and then branches on its Text, so
            // an entry only navigates if its Text matches a case label exactly; an entry with no
            // matching case falls to the default branch and is shown as an alert.
            return (o, e) =>
            {
                // Closes the drawer before navigating; when no drawer was passed this step is
                // skipped.
                drawer?.CloseDrawers();
                // ctx must be an Activity: every navigating case calls StartActivity on act, which
                // is null when the cast fails and would throw.
                var act = ctx as Activity;
                var c = LoggedInHomeMenu[e.Position];

                switch (c.Text)
                {
                    case "Home":
                        {
                            var intent = new Intent(ctx, typeof(HomeActivity));
                            // Each in-app case passes the caller's source to Navigation.SetFrom
                            // along with the intent before starting the activity.
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            // Home finishes the current activity after starting HomeActivity, so
                            // the drawer's host leaves the back stack; the other in-app cases keep
                            // it so Back returns to it.
                            act.Finish();

                            break;
                        }

                    case "Projects":
                        {
                            var intent = new Intent(ctx, typeof(Projects.ProjectListActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Surveys":
                        {
                            var intent = new Intent(ctx, typeof(Surveys.SurveyListActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Tasks":
                        {
                            var intent = new Intent(ctx, typeof(Tasks.TaskListEntryActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Messages":
                        {
                            var intent = new Intent(ctx, typeof(ConversationListActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Contacts":
                        {
                            var intent = new Intent(ctx, typeof(ContactListActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Notes":
                        {
                            var intent = new Intent(ctx, typeof(Notes.NoteListActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Countries":
                        {
                            var intent = new Intent(ctx, typeof(CountryListActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Profile":
                        {
                            var intent = new Intent(ctx, typeof(Members.MyProfileActivity));
                            Navigation.SetFrom(intent, source);
                            act.StartActivity(intent);
                            break;
                        }

                    case "Media browser":
                        {
                            var intent = new Intent(ctx, typeof(SurveyMediaBrowserActivity));
                            Navigation.SetFrom(intent, source);
                            act.StartActivity(intent);
                            break;
                        }

                    case "Pending Actions":
                        {
                            var intent = new Intent(ctx, typeof(ActionListActivity));
                            Navigation.SetFrom(intent, source);
                            act.StartActivity(intent);
                            break;
                        }

                    case "Segment Locations":
                        {
                            var intent = new Intent(ctx, typeof(SegmentsActivity));
                            Navigation.SetFrom(intent, source);
                            act.StartActivity(intent);
                            break;
                        }

                    case "Log out":
                        {
                            // FinishAffinity finishes this activity and those below it in the task
                            // with the same affinity, then Environment.Exit(0) ends the process,
                            // so the break below is never reached.
                            act.FinishAffinity();
                            System.Environment.Exit(0);
                            break;
                        }

                    default:
                        // dlg may be null, in which case an unmatched entry does nothing beyond
                        // closing the drawer.
                        dlg?.Alert(c.Text);
                        break;
                }
            };
        }

        /// <summary>
        /// Shows each plain string with the text_input_layout row layout; NoLoginHomeClick reads
        /// NoLoginHomeMenu by the same position.
        /// </summary>
        public static ArrayAdapter<string> NoLoginHomeAdapter(Context ctx)
        {
            return new ArrayAdapter<string>(
                ctx,
                Resource.Layout.text_input_layout,
                NoLoginHomeMenu
            );
        }

        /// <summary>
        /// Navigation menu click liestener for non-loggedin user.
        /// </summary>
        /// <returns>The home click.</returns>
        /// <param name="ctx">Ctx.</param>
        /// <param name="dlg">Dlg.</param>
        /// <param name="drawer">Drawer.</param>
        public static EventHandler<AdapterView.ItemClickEventArgs> NoLoginHomeClick(
            Context ctx,
            IUserDialogs dlg,
            string source,
            global::Android.Support.V4.Widget.DrawerLayout drawer = null
        )
        {
            // Same pattern as LoggedInHomeClick, but over the plain string array and switching on
            // the string itself; ctx must again be an Activity.
            return (o, e) =>
            {
                drawer?.CloseDrawers();
                var act = ctx as Activity;
                var c = NoLoginHomeMenu[e.Position];
                switch (c)
                {
                    case "Home":
                        {
                            var intent = new Intent(ctx, typeof(HomeActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            act.Finish();

                            break;
                        }

                    case "Explore Public Data":
                        {
                            // Website.ExplorePublicData comes from Core.Config through the static
                            // using; ActionView hands the URI to whatever app handles it, and no
                            // source is set because the target is outside the app.
                            var uri = global::Android.Net.Uri.Parse(Website.ExplorePublicData);
                            var intent = new Intent(Intent.ActionView, uri);

                            act.StartActivity(intent);
                            break;
                        }

                    case "Login":
                        {
                            var intent = new Intent(ctx, typeof(LoginActivity));
                            Navigation.SetFrom(intent, source);

                            act.StartActivity(intent);
                            // Login, like Home, finishes the current activity, so Back from the
                            // login screen does not return to the no-login menu.
                            act.Finish();
                            break;
                        }

                    default:
                        dlg?.Alert(c);
                        break;
                }
            };
        }

        /// <summary>
        /// Ids of questions to leave out of the current pass. ConductSurveyAdapterQuestions and
        /// DisableConditionTargets each reset it and fill it during their own work, so its contents
        /// only mean something during those calls.
        /// </summary>
        public static List<Guid> SkipList = new List<Guid>();

        /// <summary>
        /// Survey view model captured by the last adapter build and read by every survey helper and
        /// click handler below; each adapter call replaces it.
        /// </summary>
        public static ConductSurveyViewModel Model;

        /// <summary>
        /// Rows shown by the question drawer, in display order; ConductSurveyClickQuestion indexes
        /// it by position, and the condition pass sets flags on its rows.
        /// </summary>
        public static List<ConductSurveyDrawerViewModel> QuestionsForDisplay;

        /// <summary>
        /// Conduct survey menu.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <param name="model">ConductSurveyViewModel</param>
        /// <returns>The survey adapter.</returns>
        public static ConductSurveyDrawerAdapter ConductSurveyAdapter(Activity ctx, ConductSurveyViewModel model)
        {
            // Each answer yields one row in the answers' own order, which ConductSurveyClick
            // relies on when it reads Answers.ElementAt(e.Position).
            Model = model;

            var list = new List<ConductSurveyDrawerViewModel>();

            foreach (var x in Model.SurveyAnswers.Answers)
            {
                // Find must resolve every answer's QuestionId; a null question would throw on
                // question.Id just below.
                var question = Model.SurveyManager.Find(x.QuestionId);

                // Selected only when question id, segment number and headline id all equal the
                // model's current values; a missing current segment or headline matches only
                // answers whose segment number or headline id is null.
                var answerView = new ConductSurveyDrawerViewModel()
                {
                    Answer = x,
                    Question = question,
                    IsSelected = question.Id == Model.CurrentQuestion?.Id &&
                        x.SegmentNumber == Model.CurrentSegment?.Number &&
                        x.HeadlineId == Model.CurrentHeadline?.Id
                };

                // Only answers inside a contextual headline carry a HeadlineId; the headline is
                // looked up so the row can show it.
                if (x.HeadlineId != null)
                {
                    answerView.Headline = Model.SurveyManager.SearchHeadline(x.HeadlineId.Value);
                }

                list.Add(answerView);
            }

            var adapter = new ConductSurveyDrawerAdapter(ctx, list);
            return adapter;
        }

        /// <summary>
        /// Conduct survey menu with all the questions in the survey.
        /// </summary>
        /// <param name="ctx">Context.</param>
        /// <param name="model">ConductSurveyViewModel</param>
        /// <returns>The survey adapter.</returns>
        public static ConductSurveyDrawerAdapter ConductSurveyAdapterQuestions(Activity ctx, ConductSurveyViewModel model)
        {
            // The whole build is guarded: any exception leaves QuestionsForDisplay empty, so the
            // drawer shows no rows instead of failing.
            try
            {
                Model = model;
                var list = new List<ConductSurveyDrawerViewModel>();
                // Reset here and filled by the group and segment helpers with sub-question ids, so
                // that when SurveyManager later yields those sub-questions on their own they are
                // not listed twice; this only holds for sub-questions enumerated after their
                // parent.
                SkipList = new List<Guid>();

                foreach (var question in Model.SurveyManager)
                {
                    // The type decides the row shape: a contextual group expands per headline, a
                    // Question type expands per segment, and any other type is a single row.
                    var isContextual = question.QuestionTypeId == (int)QuestionType.ContextualGroup;
                    var isSegment = question.QuestionTypeId == (int)QuestionType.Question;

                    Answer answer = null;
                    if (isContextual)
                    {
                        var answers = GetContextualQuestions(question);
                        list.AddRange(answers);
                    }
                    else if (isSegment)
                    {
                        var answers = GetSegmentQuestions(question);
                        list.AddRange(answers);
                    }
                    else if (!SkipList.Contains(question.Id))
                    {
                        // A plain question takes its first answer, or null when unanswered, in
                        // which case the row has no Answer and is never selected.
                        answer = Model.SurveyAnswers.Answers.FirstOrDefault(x => x.QuestionId == question.Id);

                        var answerView = GetAnswerView(question, answer);

                        list.Add(answerView);
                    }
                }

                // Assigned before the condition pass because DisableTargetsForQuestion finds and
                // flags rows through QuestionsForDisplay, not through the list argument; both
                // refer to the same row objects.
                QuestionsForDisplay = list;

                // DisableConditionTargets hands back the instance it was given; its effect is the
                // PreventNavigation flags it sets on the shared rows.
                list = DisableConditionTargets(list);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                QuestionsForDisplay = new List<ConductSurveyDrawerViewModel>();
            }


            // If the build throws, the adapter gets an empty row list.
            return new ConductSurveyDrawerAdapter(ctx, QuestionsForDisplay);
        }

        /// <summary>
        /// Expands a contextual group into, for each headline, one row for the group question
        /// followed by one row per sub-question, each paired with its answer for that headline. For
        /// 2 headlines and 3 sub-questions that is 2 × (1 + 3) = 8 rows. Sub-question ids go into
        /// SkipList once per headline, so duplicates are expected; only Contains reads the list.
        /// </summary>
        private static List<ConductSurveyDrawerViewModel> GetContextualQuestions(Question question)
        {
            Answer answer = null;
            ConductSurveyDrawerViewModel navigation = null;

            var list = new List<ConductSurveyDrawerViewModel>();

            foreach (var header in question.Headlines)
            {
                answer = Model.SurveyAnswers.Answers
                    .FirstOrDefault(x => 
                        x.QuestionId == question.Id &&
                        x.HeadlineId == header.Id);

                navigation = GetAnswerView(question, answer);

                // GetAnswerView sets Headline only from an answer, so an unanswered row takes the
                // headline being iterated, keeping every row tied to one headline for the
                // condition pass.
                if (navigation.Headline == null)
                {
                    navigation.Headline = header;
                }

                list.Add(navigation);

                foreach (var subQuestion in question.SubQuestions)
                {
                    SkipList.Add(subQuestion.Id);

                    answer = Model.SurveyAnswers.Answers
                        .FirstOrDefault(x =>
                            x.QuestionId == subQuestion.Id &&
                            x.HeadlineId == header.Id);

                    navigation = GetAnswerView(subQuestion, answer);

                    if (navigation.Headline == null)
                    {
                        navigation.Headline = header;
                    }

                    list.Add(navigation);
                }
            }

            return list;
        }

        /// <summary>
        /// Expands a segmented question into one row per segment slot. count is the number of
        /// distinct non-negative segment numbers among this question's answers; answers with a null
        /// segment number are not counted.
        /// </summary>
        private static List<ConductSurveyDrawerViewModel> GetSegmentQuestions(Question question)
        {
            Answer answer = null;
            ConductSurveyDrawerViewModel navigation = null;

            var list = new List<ConductSurveyDrawerViewModel>();
            var count = Model.SurveyAnswers.Answers
                .Where(x => x.QuestionId == question.Id)
                .Where(x => x.SegmentNumber >= 0)
                .Select(x => x.SegmentNumber)
                .Distinct()
                .Count();
            
            // With no segmented answers the question gets a single row for segment 0, and its
            // sub-questions are put on SkipList without rows, so they do not appear at all.
            if (count == 0)
            {
                answer = Model.SurveyAnswers.Answers
                    .FirstOrDefault(x =>
                        x.QuestionId == question.Id);

                navigation = GetAnswerView(question, answer);

                if (navigation.Segment == null)
                {
                    // GetAnswerView only builds a Segment for numbers above 0, so segment 0 rows
                    // and unanswered rows take theirs from the model.
                    navigation.Segment = Model.GetSegment(0);
                }

                SkipList.AddRange(question.SubQuestions.Select(x => x.Id));

                list.Add(navigation);
            }
            else
            {
                // Runs to count inclusive, giving count + 1 rows: answers in segments 0 and 1 give
                // count 2 and rows for 0, 1 and 2, the last one without an answer. Answers are
                // looked up by i, so segment numbers are expected to run contiguously from 0.
                for (int i = 0; i <= count; i++)
                {
                    answer = Model.SurveyAnswers.Answers
                        .FirstOrDefault(x =>
                            x.QuestionId == question.Id &&
                            x.SegmentNumber == i);

                    navigation = GetAnswerView(question, answer);

                    if (navigation.Segment == null)
                    {
                        navigation.Segment = Model.GetSegment(i);
                    }

                    list.Add(navigation);

                    // Sub-question rows appear under a segment only when that segment's answer has
                    // BooleanValue true; a false, null or missing answer shows just the parent row
                    // for that segment.
                    if (answer != null)
                    {
                        if (answer.BooleanValue == true)
                        {
                            foreach (var subQuestion in question.SubQuestions)
                            {
                                // On this path sub-question ids enter SkipList once per segment
                                // whose answer is true.
                                SkipList.Add(subQuestion.Id);

                                answer = Model.SurveyAnswers.Answers
                                    .FirstOrDefault(x =>
                                        x.QuestionId == subQuestion.Id &&
                                        x.SegmentNumber == i);

                                navigation = GetAnswerView(subQuestion, answer);

                                if (navigation.Segment == null)
                                {
                                    navigation.Segment = Model.GetSegment(i);
                                }

                                list.Add(navigation);
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Runs after the rows are built and only sets PreventNavigation on rows in
        /// QuestionsForDisplay. SkipList is reset and reused here for ids of sub-questions already
        /// evaluated within a headline or segment, so the final loop does not evaluate them again
        /// without a scope.
        /// </summary>
        private static List<ConductSurveyDrawerViewModel> DisableConditionTargets(List<ConductSurveyDrawerViewModel> list)
        {
            SkipList = new List<Guid>();

            DisableContextualConditionTargets();
            // Both scoped passes must fill SkipList before the unscoped loop below checks it.
            DisableSegmentConditionTargets();

            // Remaining questions with conditions are evaluated without a scope, with null
            // headline and segment, which matches only answers whose HeadlineId and SegmentNumber
            // are both null.
            foreach (var question in Model.SurveyManager.Where(x => x.ConditionalNavigations?.Any() == true).ToList())
            {
                if (!SkipList.Contains(question.Id))
                {
                    DisableTargetsForQuestion(question);
                }
            }

            return list;
        }

        /// <summary>
        /// Evaluates every sub-question that has conditions once per headline of its contextual
        /// group, so each headline's answers drive only that headline's rows.
        /// </summary>
        private static void DisableContextualConditionTargets()
        {
            foreach (var question in Model.SurveyManager.Where(x => x.QuestionTypeId == (int)QuestionType.ContextualGroup).ToList())
            {
                foreach (var header in question.Headlines)
                {
                    foreach (var subQuestion in question.SubQuestions)
                    {
                        if (subQuestion.ConditionalNavigations?.Any() == true)
                        {
                            SkipList.Add(subQuestion.Id);

                            DisableTargetsForQuestion(subQuestion, headline: header);
                        }
                    }
                }
            }
        }

        private static void DisableSegmentConditionTargets()
        {
            foreach (var question in Model.SurveyManager.Where(x => x.QuestionTypeId == (int)QuestionType.Question).ToList())
            {
                // Counts distinct segment numbers above 0, so segment 0 is not evaluated here:
                // answers in segments 0, 1 and 2 give 2, and the loop covers segments 1 and 2.
                var segmentAnswerCount = Model.SurveyAnswers.Answers
                    .Where(x => x.QuestionId == question.Id)
                    .Where(x => x.SegmentNumber > 0)
                    .Select(x => x.SegmentNumber)
                    .Distinct()
                    .Count();

                for (int i = 1; i <= segmentAnswerCount; i++)
                {
                    // The Segment from GetSegment supplies the Number that scopes the answer and
                    // row lookups in DisableTargetsForQuestion.
                    var segment = Model.GetSegment(i);

                    foreach (var subQuestion in question.SubQuestions)
                    {
                        if (subQuestion.ConditionalNavigations?.Any() == true)
                        {
                            SkipList.Add(subQuestion.Id);

                            DisableTargetsForQuestion(subQuestion, segment:  segment);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides which rows reachable from one question are blocked within one headline or
        /// segment scope. Answers and rows are matched on exact equality of headline id and segment
        /// number, with null matching only null. It only ever sets PreventNavigation to true; fresh
        /// rows from each build are the only way flags clear.
        /// </summary>
        private static void DisableTargetsForQuestion(
            Question question,
            QuestionHeadline headline = null,
            Segment segment = null
        )
        {
            var answer = Model.SurveyAnswers.Answers
                .FirstOrDefault(x =>
                    x.QuestionId == question.Id &&
                    x.HeadlineId == headline?.Id &&
                    x.SegmentNumber == segment?.Number);

            // Without an answer, the question's own sub-question rows in this scope are blocked,
            // and every row named as a navigation target by any of its conditions is blocked
            // unless that row already has an answer; the second match is not limited to this
            // scope.
            if (answer == null)     //if answer is not available, all others should be disabled
            {
                foreach (var x in QuestionsForDisplay.Where(x => question.SubQuestions.Any(y => y.Id == x.Question.Id && x.Headline?.Id == headline?.Id && x.Segment?.Number == segment?.Number)).ToList())
                {
                    x.PreventNavigation = true;
                }

                foreach (var target in QuestionsForDisplay.Where(x => question.ConditionalNavigations.Any(y => y.Navigation?.Any() == true && y.Navigation.Contains(x.Question.Id))).ToList())
                {
                    var targetAnswerAvailable = Model.SurveyAnswers.Answers
                        .FirstOrDefault(x =>
                            x.QuestionId == target.Question.Id &&
                            x.HeadlineId == target.Headline?.Id &&
                            x.SegmentNumber == target.Segment?.Number);

                    if (targetAnswerAvailable == null)
                    {
                        target.PreventNavigation = true;
                    }
                }

                return;
            }

            // With an answer, conditions are split by IsMatched; both sequences are lazy, so
            // IsMatched runs again each time they are enumerated.
            var notMatchedConditions = question.ConditionalNavigations
                .Where(z => z.IsMatched(answer) == false);

            var matchedConditions = question.ConditionalNavigations
                .Where(z => z.IsMatched(answer));

            var targetsToRemove = QuestionsForDisplay
                .Where(x =>
                    x.Headline?.Id == headline?.Id &&
                    x.Segment?.Number == segment?.Number &&
                    matchedConditions.Any(y => y.Navigation.Contains(x.Question.Id)))
                .ToList();

            // Rows in this scope named by a condition the answer does not match are blocked unless
            // they already hold an answer of their own; rows named only by matched conditions keep
            // their current flag.
            var targetsToEnable = QuestionsForDisplay
                .Where(x =>
                    x.Headline?.Id == headline?.Id &&
                    x.Segment?.Number == segment?.Number &&
                    notMatchedConditions.Any(y => y.Navigation.Contains(x.Question.Id)))
                .ToList();

            foreach(var target in targetsToEnable)
            {
                var targetAnswerAvailable = Model.SurveyAnswers.Answers
                    .FirstOrDefault(x =>
                        x.QuestionId == target.Question.Id &&
                        x.HeadlineId == target.Headline?.Id &&
                        x.SegmentNumber == target.Segment?.Number);

                if (targetAnswerAvailable == null)
                {
                    target.PreventNavigation = true;
                }
            }
        }

        /// <summary>
        /// Builds one drawer row. Headline and Segment come only from the answer, with a Segment
        /// created only for numbers above 0, so callers fill them for unanswered rows and segment
        /// 0. Selection mirrors ConductSurveyAdapter: question id, segment number and headline id
        /// must all equal the model's current values.
        /// </summary>
        private static ConductSurveyDrawerViewModel GetAnswerView(Question question, Answer answer)
        {
            var view = new ConductSurveyDrawerViewModel()
            {
                Question = question,
                IsSelected = false
            };

            if (answer != null)
            {
                view.Answer = answer;
                if (answer.HeadlineId != null)
                {
                    view.Headline = Model.SurveyManager.SearchHeadline(answer.HeadlineId.Value);
                }
                if (answer.SegmentNumber != null && answer.SegmentNumber > 0)
                {
                    view.Segment = new Segment
                    {
                        Number = answer.SegmentNumber.Value,
                        Name = answer.SegmentName
                    };
                }

                view.IsSelected = question.Id == Model.CurrentQuestion?.Id &&
                    answer.SegmentNumber == Model.CurrentSegment?.Number &&
                    answer.HeadlineId == Model.CurrentHeadline?.Id;
            }

            return view;
        }

        /// <summary>
        /// Conduct survey drawer menu click listener with all the questions of survey
        /// </summary>
        /// <returns>The survey click.</returns>
        /// <param name="ctx">Context.</param>
        /// <param name="dlg">IUserDialogs.</param>
        public static EventHandler<AdapterView.ItemClickEventArgs> ConductSurveyClickQuestion(
            Context ctx,
            IUserDialogs dlg,
            string source,
            string surveyId,
            string versionId,
            global::Android.Support.V4.Widget.DrawerLayout drawer = null)
        {
            // Pairs with ConductSurveyAdapterQuestions: it reads QuestionsForDisplay by position
            // and passes the row to Model.ShowQuestion. Any exception, such as a click before any
            // adapter was built, is caught and ignored, so a failed click does nothing.
            return (o, e) =>
            {
                try
                {
                    drawer?.CloseDrawers();

                    var item = QuestionsForDisplay.ElementAt(e.Position);

                    Model.ShowQuestion(item);
                }
                catch (Exception)
                {

                }
            };
        }




        /// <summary>
        /// Conduct survey drawer menu click listener.
        /// </summary>
        /// <returns>The survey click.</returns>
        /// <param name="ctx">Context.</param>
        /// <param name="dlg">IUserDialogs.</param>
        public static EventHandler<AdapterView.ItemClickEventArgs> ConductSurveyClick(
            Context ctx,
            IUserDialogs dlg,
            string source,
            string surveyId,
            string versionId,
            global::Android.Support.V4.Widget.DrawerLayout drawer = null
        )
        {
            // Pairs with ConductSurveyAdapter: the position indexes the model's answers in the
            // order the rows were built, so answers added or removed after the build shift which
            // answer a row opens. Exceptions are not caught here.
            return (o, e) =>
            {
                drawer?.CloseDrawers();

                var item = Model.SurveyAnswers.Answers.ElementAt(e.Position);
                Model.ShowAnswer(item);
            };
        }

        /// <summary>
        /// Question form view model captured by QuestionFormAdapter; the finalize and question-bank
        /// entries do nothing while it is null.
        /// </summary>
        public static Footprints.Core.Surveys.ViewModels.QuestionFormViewModel _viewModel;

        /// <summary>
        /// The menu array for question form behaviors.
        /// </summary>
        public static string[] QuestionFormMenu = new string[]
        {
            "Preview/Edit Survey",
            "Finalize Survey",
            "Survey Questions",
            "Survey Sections",
            "Move Question",
            "Suggest to question bank",
            "Exit to Home",
        };

        /// <summary>
        /// Stores viewModel in the shared _viewModel field, so it must run before QuestionFormClick
        /// handles a click.
        /// </summary>
        public static ArrayAdapter<string> QuestionFormAdapter(Context ctx, QuestionFormViewModel viewModel)
        {
            _viewModel = viewModel;

            return new ArrayAdapter<string>(
                ctx,
                Resource.Layout.text_input_layout,
                QuestionFormMenu
            );
        }

        /// <summary>
        /// Conduct survey drawer menu click listener.
        /// </summary>
        /// <returns>The conduct survey form click.</returns>
        /// <param name="ctx">Context.</param>
        /// <param name="dlg">IUserDialogs</param>
        /// <param name="drawer">Android.Support.V4.Widget.DrawerLayout</param>
        public static EventHandler<AdapterView.ItemClickEventArgs> QuestionFormClick(
            Context ctx,
            IUserDialogs dlg,
            string source,
            string surveyId,
            string versionId,
            Dialog moveDialog,
            global::Android.Support.V4.Widget.DrawerLayout drawer = null)
        {
            // The delegate type returns void, so this async lambda cannot be awaited by the
            // caller; it branches on menu text, so entries must match the QuestionFormMenu strings
            // exactly.
            return async (o, e) =>
            {
                drawer?.CloseDrawers();

                var act = ctx as Activity;
                var c = QuestionFormMenu[e.Position];

                if (c == "Exit to Home")
                {
                    var intent = new Intent(ctx, typeof(HomeActivity));
                    // ClearTask with NewTask empties the current task before HomeActivity starts,
                    // so Back does not return to the form.
                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                    Navigation.SetFrom(intent, source);

                    act.StartActivity(intent);
                    act.Finish();
                }
                else if (c == "Preview/Edit Survey")
                {
                    var intent = new Intent(ctx, typeof(Surveys.PreviewSurveyActivity));
                    // Survey screens receive the survey and version ids under the SurveyId and
                    // SurveyVersionId extra keys.
                    intent.PutExtra("SurveyId", surveyId);
                    intent.PutExtra("SurveyVersionId", versionId);
                    Navigation.SetFrom(intent, source);

                    act.StartActivity(intent);
                }
                else if (c == "Finalize Survey")
                {
                    if (_viewModel != null)
                    {
                        // Loading is shown around the await and hidden before the outcome message,
                        // which stays for 3000 ms.
                        dlg?.ShowLoading("Saving...");
                        var ok = await _viewModel.FinalizeSurvey();
                        dlg?.HideLoading();

                        if (ok)
                        {
                            dlg?.ShowSuccess("Successfully Saved", 3000);
                        }
                        else
                        {
                            dlg?.ShowError("Failed", 3000);
                        }
                    }
                }
                else if (c == "Survey Questions")
                {
                    var intent = new Intent(ctx, typeof(Surveys.QuestionListMapActivity));
                    intent.PutExtra("SurveyId", surveyId);
                    intent.PutExtra("SurveyVersionId", versionId);
                    Navigation.SetFrom(intent, source);

                    // Request code 2 identifies this result in the host activity's
                    // OnActivityResult.
                    act.StartActivityForResult(intent, 2);
                }
                else if (c == "Survey Sections")
                {
                    var intent = new Intent(ctx, typeof(Surveys.SurveySectionsActivity));
                    intent.PutExtra("SurveyId", surveyId);
                    intent.PutExtra("SurveyVersionId", versionId);
                    Navigation.SetFrom(intent, source);

                    act.StartActivity(intent);
                }
                else if (c == "Move Question")
                {
                    // The move dialog comes from the caller; when none was passed this entry does
                    // nothing.
                    moveDialog?.Show();
                }
                else if (c == "Suggest to question bank")
                {
                    if (_viewModel != null)
                    {
                        dlg?.ShowLoading("Saving...");
                        var ok = await _viewModel.AddToQuestionBank();
                        dlg?.HideLoading();

                        if (ok)
                        {
                            dlg?.ShowSuccess("Successfully added", 3000);
                        }
                        else
                        {
                            dlg?.ShowError("Failed", 3000);
                        }
                    }
                }
                else
                {
                    // Fallback for any entry without a branch; does nothing when dlg is null.
                    dlg?.Alert(c);
                }
            };
        }
    }
}
