/*
 * Lists the questions of one survey version and turns the recorded answers to a tapped question
 * into a pie or bar chart. OnCreate reads the survey and version ids from the intent, loads that
 * version and every answer for the survey, and fills the list with the version's questions. A tap
 * checks the question type with IsVisualizable, filters the answers to that version and question
 * with GetMatchingAnswers, then offers an action sheet. Choosing a chart builds a
 * QuestionChartData with ProduceChartData, sets its chart type and starts QuestionChartActivity
 * with it as JSON.
 */
namespace Footprints.Android.Surveys
{
    using Acr.UserDialogs;
    using Adapters;
    using global::Android.App;
    using global::Android.Content;
    using ChatServer.Client;
    using Core;
    using Core.Surveys;
    using Footprints.Core.Surveys;
    using global::Android.OS;
    using global::Android.Support.V7.App;
    using global::Android.Support.V7.Widget;
    using global::Android.Views;
    using global::Android.Widget;
    using Newtonsoft.Json;
    using Payload;
    using ReactiveUI;
    using ReactiveUI.AndroidSupport;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class SurveyVisualizationListActivity : ReactiveActionBarActivity
    {
        #region Fields
        /// <summary>
        /// Shared by every callback below through ?. calls; OnDestroy nulls it, so alerts raised
        /// after the activity is gone are skipped.
        /// </summary>
        private IUserDialogs _dialog = Locator.Current.GetService<IUserDialogs>();
        private SurveyRegistry _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
        private AnswerRegistry _answerRegistry = Locator.Current.GetService<AnswerRegistry>();
        #endregion

        #region Methods
        /// <summary>
        /// async void, so the awaits run after the layout is in place; if the version is not found
        /// the list simply stays empty. new Guid throws if either intent extra is null or not a
        /// GUID.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SurveyVisualizationList);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.INTERNAL_NAME__SELECT_A_QUESTION);

            // The Up arrow only appears when launched from the survey list; OnOptionsItemSelected
            // finishes the activity when it is pressed.
            if (Navigation.IsFrom(Intent, "SurveyListActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            var surveyId = Intent.GetStringExtra("SurveyId");
            var surveyVersionId = Intent.GetStringExtra("SurveyVersionId");
            
            var answer = await _surveyRegistry.GetVersionAsync(new Guid(surveyVersionId));
            if (answer.IsFound)
            {
                // Answers are fetched by survey id and so cover every version; GetMatchingAnswers
                // narrows them to this version at tap time.
                var surveyAnswer = await this._answerRegistry.GetAllSurveyAnswersAsync(new Guid(surveyId));
                var answers = surveyAnswer;
                var manager = new SurveyManager(answer.Item.Survey);
                // The same list is given to the adapter and captured by the click handler, so
                // e.Position indexes it directly.
                var questions = manager.Select(x => x).ToList();
                List.Adapter = new SurveyVisualizationListAdapter(this, questions);

                List.ItemClick += (sender, e) =>
                {
                    var question = questions[e.Position];
                    // Taps on question types that cannot be charted are ignored without any
                    // message.
                    if (!IsVisualizable(question.QuestionTypeId))
                        return;

                    var matchingAnswers = GetMatchingAnswers(question.Id, new Guid(surveyVersionId), answers.Items);
                    if (!matchingAnswers.IsFound)
                    {
                        _dialog?.Alert("Sorry, there is no relevant answers data available for visualization");
                        return;
                    }

                    var actionSheetConfig = new ActionSheetConfig();
                    actionSheetConfig.SetCancel(GetString(Resource.String.COMMON__CANCEL));

                    // Chart data is computed only when an option is chosen; the pie and bar
                    // actions differ only in the ChartType they set.
                    var pieChartOption = new ActionSheetOption(GetString(Resource.String.CHART__PIE), () =>
                    {
                        var chartData = ProduceChartData(question, matchingAnswers.Items);
                        if (chartData == null)
                        {
                            _dialog?.Alert("We cannot process visualization for this question");
                            return;
                        }

                        chartData.ChartType = ChartType.Pie;
                        var intent = new Intent(this, typeof(QuestionChartActivity));
                        Navigation.SetFrom(intent, "SurveyVisualizationListActivity");
                        // The chart travels as a JSON string extra, so QuestionChartActivity has
                        // to deserialize the same QuestionChartData shape.
                        intent.PutExtra("QuestionChartData", JsonConvert.SerializeObject(chartData));
                        StartActivity(intent);
                    });
                    actionSheetConfig.Options.Add(pieChartOption);

                    var barChartOption = new ActionSheetOption(GetString(Resource.String.CHART__BAR), () =>
                    {
                        var chartData = ProduceChartData(question, matchingAnswers.Items);
                        if (chartData == null)
                        {
                            _dialog?.Alert("We cannot process visualization for this question");
                            return;
                        }

                        chartData.ChartType = ChartType.Bar;
                        var intent = new Intent(this, typeof(QuestionChartActivity));
                        Navigation.SetFrom(intent, "SurveyVisualizationListActivity");
                        intent.PutExtra("QuestionChartData", JsonConvert.SerializeObject(chartData));
                        StartActivity(intent);
                    });
                    actionSheetConfig.Options.Add(barChartOption);

                    _dialog?.ActionSheet(actionSheetConfig);
                };
            }
        }

        /// <summary>
        /// Loading is hidden before the reference is dropped so no spinner outlives the activity.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Returns null for any type id outside the switch. Colors are given out by position, so
        /// the first label gets the first color.
        /// </summary>
        private QuestionChartData ProduceChartData(Question question, IEnumerable<Answer> answers)
        {
            var _colors = new[]
                {
                	"#7DA137", "#6EA6F3", "#999999", "#3B8DA5", "#F0BA22", "#EC8542",
                    "#FF5733", "#F3FF33", "#A5FF33", "#33FF36", "#33FFE3",
                    "#33ACFF", "#FF33FF", "#FF3396", "#FF3368", "#F8FF00", "#002EFF"
                };

            switch (question.QuestionTypeId)
            {
                case 8:
                    {
                        // Answers without a BooleanValue are left out of both counts: true, false,
                        // true, null gives Values {2, 1} and Responses 3.
                        var yesCount = answers.Where(x => x.BooleanValue.HasValue && x.BooleanValue.Value).Count();
                        var noCount = answers.Where(x => x.BooleanValue.HasValue && !x.BooleanValue.Value).Count();
                        return new QuestionChartData()
                        {
                            Labels = new[] { "Yes", "No" },
                            Values = new[] { yesCount, noCount },
                            Colors = _colors.Take(2).ToArray(),
                            Question = question.Content,
                            Responses = (yesCount + noCount)
                        };
                    }
                case 3:
                case 4:
                    {
                        // Every choice id of every answer is flattened, grouped and sorted by
                        // count, highest first. Answers [A, B] and [A] give A:2, B:1, and
                        // Responses 3, which counts selections rather than answers.
                        var all = (from sum in answers.Select(x => x.ChoiceValues)
                                   from result in sum
                                   select result.ChoiceId).GroupBy(g => g, x => x).Select(g => new { g, count = g.Count() }).OrderByDescending(c => c.count).Select(c => new { id = c.g.Key, count = c.count });
                        // A choice id not found among the question's choices gets an empty label.
                        var labels = all.Select(x => question.Choices.FirstOrDefault(m => m.Id == x.id)?.Text ?? "").ToArray();
                        var values = all.Select(x => x.count).ToArray();
                        var responses = all.Select(x => x.count).Sum();
                        return new QuestionChartData()
                        {
                            Labels = labels,
                            Values = values,
                            Colors = _colors.Take(all.Count()).ToArray(),
                            Question = question.Content,
                            Responses = responses
                        };
                    }
                case 9:
                case 13:
                    {
                        // Counts how often each integer occurs: 2, 2, 5 gives {2:2, 5:1}.
                        var valuesMap = new Dictionary<int, int>();
                        var all = answers.Where(x => x.IntValue.HasValue).Select(x => x.IntValue.Value);
                        foreach (var val in all)
                        {
                            if (valuesMap.ContainsKey(val))
                            {
                                valuesMap[val] += 1;
                            }
                            else
                            {
                                valuesMap[val] = 1;
                            }
                        }

                        // At most ten distinct values are kept; the Responses below still counts
                        // every answer with a value, including ones whose value was dropped here.
                        if (valuesMap.Count > 10)
                        {
                            valuesMap = valuesMap.Take(10).ToDictionary(x => x.Key, x => x.Value);
                        }

                        var values = valuesMap.Values.ToArray();
                        // Labels and values come from the same dictionary, so index i of each
                        // refers to the same integer.
                        var labels = valuesMap.Keys.Select(x => "" + x).ToArray();
                        // Responses is the number of answers with a value: values 2,2,5 give 3.
                        var responses = all.Count();
                        return new QuestionChartData()
                        {
                            Labels = labels,
                            Values = values,
                            Colors = _colors.Take(labels.Length).ToArray(),
                            Responses = responses,
                            Question = question.Content
                        };
                    }
            }

            return null;
        }

        /// <summary>
        /// Must accept exactly the type ids handled in ProduceChartData; an id accepted here but
        /// missing there ends in the "cannot process" alert.
        /// </summary>
        private bool IsVisualizable(int questionTypeId)
        {
            if (questionTypeId == 8 ||
                questionTypeId == 3 ||
                questionTypeId == 4 ||
                questionTypeId == 9 ||
                questionTypeId == 13)
            {
                return true;
            }

            return false;
        }

        private IQuerySetMany<Answer> GetMatchingAnswers(Guid questionId, Guid surveyVersionId, IEnumerable<SurveyAnswers> answers)
        {
            // Flattens the answer sets of the given version and keeps those for the question; the
            // caller uses IsFound on the result to decide whether there is anything to chart.
            return QuerySet.Many(from sum in answers.Where(x => x.SurveyVersionId == surveyVersionId).Select(x => x.Answers)
                                 from result in sum
                                 where result.QuestionId == questionId
                                 select result);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home closes this screen and returns to the previous one; the base handler still runs
            // for every item.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Toolbar and List are filled by WireUpControls from the layout, so they are null until
        /// that call in OnCreate.
        /// </summary>
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public global::Android.Widget.ListView List { get; set; }
        #endregion
    }
}
