/*
 * Android screens for survey data: a chart of one question's responses, two pickers that hand a
 * chosen question back to the screen that opened them, and a list of conducted survey answers with
 * a per-entry action sheet. Each activity resolves its services from the Splat locator in its
 * constructor, binds its views in OnCreate, shows the Up arrow only when Navigation.IsFrom matches
 * a caller name, and closes itself on Home. The list screens await their view model's load before
 * attaching content. They then subscribe to view model observables that hide the loading dialog,
 * rebind the list, show alerts or count authorization failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.AndroidSupport;

using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Support.V7.App;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;

using Acr.UserDialogs;
using Footprints.Core;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.ViewModels;
using Footprints.Payload;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using Splat;

namespace Footprints.Android.Surveys
{
    /// <summary>
    /// Draws a pie or bar chart from the JSON in the "QuestionChartData" intent extra and adds one
    /// legend row per drawn value to PlotDescriptionPanel.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class QuestionChartActivity : ReactiveActionBarActivity<QuestionChartViewModel>
    {
        /// <summary>
        /// WireUpControls fills these properties by matching each property name to a view id in the
        /// inflated layout, so renaming one needs the layout id renamed too.
        /// </summary>
        public TextView Question { get; set; }
        public TextView Stats { get; set; }
        public OxyPlot.Xamarin.Android.PlotView PlotView { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public LinearLayout PlotDescriptionPanel { get; set; }

        /// <summary>
        /// Built once in OnCreate and handed to PlotView; the series generators only add to it.
        /// </summary>
        private PlotModel _plotModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.QuestionChartActivity);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.question_chart);

            // Up navigation is offered only when the caller tagged the intent as coming from the
            // visualization list.
            if (Navigation.IsFrom(Intent, "SurveyVisualizationListActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // The caller must supply this extra as serialized QuestionChartData; its arrays drive
            // both the chart and the legend.
            var data = JsonConvert.DeserializeObject<QuestionChartData>(Intent.GetStringExtra("QuestionChartData"));
            Question.Text = data.Question;
            Stats.Text = string.Format("{0} responses", data.Responses);

            _plotModel = new PlotModel();
            // A chart type other than Pie or Bar leaves the model without a series and the legend
            // panel empty.
            if (data.ChartType == ChartType.Pie)
            {
                _plotModel.Series.Add(GeneratePieSeries(data.Values, data.Labels, data.Colors, this));
            }
            else if (data.ChartType == ChartType.Bar)
            {
                _plotModel.Series.Add(GenerateBarSeries(data.Values, data.Labels, data.Colors, this));
            }
            PlotView.Model = _plotModel;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home closes the screen, and the base handler still runs so the framework sees the
            // usual return value.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Adds one bar and one legend row per index up to the shortest of the three arrays, so
        /// extra values, labels or colors are dropped.
        /// </summary>
        private BarSeries GenerateBarSeries(int[] values, string[] labels, string[] colors, Context context)
        {
            var barSeries = new BarSeries();

            // adding the values
            var size = labels.Length < values.Length ? labels.Length : values.Length;
            // Example: 5 values, 4 labels and 3 colors give size 4 after the first step and 3
            // here, so three bars are drawn.
            size = size < colors.Length ? size : colors.Length;
            for (int i = 0; i < size; i++)
            {
                var item = new BarItem();
                // The bar is placed by its loop index, so bar order follows the order of the input
                // arrays.
                item.CategoryIndex = i;
                item.Value = values[i];
                // The same color string is parsed here by OxyPlot and again below by Android, so
                // it must be in a format both parsers accept, such as "#RRGGBB".
                item.Color = OxyColor.Parse(colors[i]);
                barSeries.Items.Add(item);

                // Attaching labels
                var layout = new LinearLayout(this)
                {
                    Orientation = Orientation.Horizontal
                };
                // This params object is given to the row and later to its label, so the LeftMargin
                // set below belongs to both.
                var llp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layout.LayoutParameters = llp;
                // A 15 by 15 pixel swatch with a 5 pixel top margin sits before the text as the
                // legend's color key.
                var labelColor = new LinearLayout.LayoutParams(15, 15);
                var colorView = new global::Android.Views.View(context);
                labelColor.TopMargin = 5;
                colorView.LayoutParameters = labelColor;
                colorView.SetBackgroundColor(Color.ParseColor(colors[i]));

                // description
                var labelText = new TextView(context);
                labelText.TextSize = 10;
                labelText.SetTextColor(Color.Black);
                // Legend entries are numbered from 1 (i + 1) so they read in the same order as the
                // bars.
                labelText.Text = string.Format(" {0}. {1} - {2} responses", i + 1, labels[i], values[i]);
                llp.LeftMargin = 8;
                labelText.LayoutParameters = llp;
                
                layout.AddView(colorView);
                layout.AddView(labelText);
                // Rows are appended, not replaced; OnCreate calls a generator once, so the panel
                // holds one set of rows.
                PlotDescriptionPanel.AddView(layout);
            }
            return barSeries;
        }

        /// <summary>
        /// Builds an exploded pie from the shortest of the three arrays, like the bar version, with
        /// an unnumbered legend row per slice.
        /// </summary>
        private PieSeries GeneratePieSeries(int[] values, string[] labels, string[] colors, Context context)
        {
            var pieSeries = new PieSeries
            {
                StrokeThickness = 2.0,
                InsideLabelPosition = 0.8,
                AngleSpan = 360,
                StartAngle = 0
            };

            // Setting InsideLabelFormat to null drops the text inside the slices, and
            // OutsideLabelFormat is cleared in the loop, so the legend panel is the only place
            // labels appear.
            pieSeries.InsideLabelFormat = null;
            // adding the values
            var size = labels.Length < values.Length ? labels.Length : values.Length;
            size = size < colors.Length ? size : colors.Length;
            for (int i = 0; i < size; i++)
            {
                // Each slice takes its label and value at the same index, and IsExploded pulls it
                // slightly away from the centre.
                var slice = new PieSlice(labels[i], values[i])
                {
                    Fill = OxyColor.Parse(colors[i]),
                    IsExploded = true
                };
                pieSeries.Slices.Add(slice);

                // This is reassigned on every pass, which has the same effect as setting it once.
                pieSeries.OutsideLabelFormat = null;
                // Attaching labels
                var layout = new LinearLayout(this)
                {
                    Orientation = Orientation.Horizontal
                };
                var llp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layout.LayoutParameters = llp;
                var labelColor = new LinearLayout.LayoutParams(15, 15);
                var colorView = new global::Android.Views.View(context);
                labelColor.TopMargin = 5;
                colorView.LayoutParameters = labelColor;
                colorView.SetBackgroundColor(Color.ParseColor(colors[i]));

                // description
                var labelText = new TextView(context);
                labelText.TextSize = 10;
                labelText.SetTextColor(Color.Black);
                // Unlike the bar legend, pie entries carry no number because slices have no fixed
                // visual order to match.
                labelText.Text = string.Format(" {0} - {1} responses", labels[i], values[i]);
                llp.LeftMargin = 8;
                labelText.LayoutParameters = llp;

                layout.AddView(colorView);
                layout.AddView(labelText);
                PlotDescriptionPanel.AddView(layout);
            }
            return pieSeries;
        }
    }

    /// <summary>
    /// Lets the user pick a question from the question bank and returns its id as "QuestionBankId"
    /// in the result intent, then closes.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class QuestionBankActivity : ReactiveActionBarActivity
    {
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public Fragments.QuestionListFragment QuestionList { get; set; }

        // registries
        SurveyRegistry _registry;

        // use dialog
        IUserDialogs _dialog;

        /// <summary>
        /// The services are resolved at construction, before OnCreate, and the dialog service is
        /// later accessed with ?. because OnDestroy sets it to null.
        /// </summary>
        public QuestionBankActivity()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        /// <summary>
        /// OnCreate is async void, so code after each await may run after the activity has been
        /// finished or destroyed.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ActivityQuestionBank);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.question_bank);

            if (Navigation.IsFrom(Intent, "QuestionFormActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            Intent.GetStringArrayExtra("CategoryId");
            
            QuestionList = Fragments.QuestionListFragment.NewInstance();
            // Bank questions are shown without their position numbers.
            QuestionList.ShowNumber = false;

            // The bank is loaded before the click handler and the fragment are attached, so the
            // list is populated when it first appears.
            await QuestionList.ViewModel.LoadQuestionBankAsync();
            QuestionList.ViewModel.ClickQuestionItem.Subscribe(x =>
            {
                // The click payload is a triple of Guids; this picker reads only the third item as
                // the bank question id.
                var questionBankId = (x as Tuple<Guid, Guid, Guid>).Item3;
                var intent = new Intent(this, typeof(QuestionFormActivity));
                intent.PutExtra("QuestionBankId", questionBankId.ToString());
                // The result is set before Finish so the caller's activity result receives the
                // intent; the target class here only labels the data holder.
                SetResult(Result.Ok, intent);
                Finish();
            });

            // Without this guard, a user who left during the awaited load would trigger a fragment
            // transaction on a dead activity.
            if (IsFinishing || IsDestroyed)
                return;
            var trans = FragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.QuestionBankContainerLayout, QuestionList);
            // CommitAllowingStateLoss lets the commit go through even when the await resumed after
            // the instance state was saved.
            trans.CommitAllowingStateLoss();

            // A completed refresh dismisses the loading dialog started from the Refresh menu item
            // and rebuilds the fragment's list.
            QuestionList.ViewModel.OnRefreshDone.Where(x => x).Subscribe(x =>
            {
                _dialog?.HideLoading();
                QuestionList.LoadQuestions();
            });

            // Null means no message and an empty string means a silent error, so only non-empty
            // text closes the loading dialog and raises an alert.
            QuestionList.ViewModel.OnRefreshMessage.Where(x => x != null).Subscribe(x =>
            {
                if (x != "")
                {
                    _dialog?.HideLoading();
                    _dialog?.Alert(x, GetString(Resource.String.ok));
                }
            });

            // Unauthorized responses only bump the app-wide failure counter here; no dialog is
            // shown.
            QuestionList.ViewModel.OnUnAuthorized.Where(x => x).Subscribe(x => {
                MainApplication.NumberOfAuthoritationFailures++;
            });

            // A missing connection hides the spinner and tells the user to connect.
            QuestionList.ViewModel.OnNoConnection.Where(x => x)
                .Subscribe(x => {
                    _dialog?.HideLoading();
                    _dialog?.Alert(GetString(Resource.String.prompt_for_internet), GetString(Resource.String.no_connection));
                });
        }

        /// <summary>
        /// Hiding and dropping the dialog here keeps late subscription callbacks, which use ?.,
        /// from touching it after the screen is gone.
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

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.refresh_with_default_settings, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The spinner shown here is hidden by the OnRefreshDone, non-empty OnRefreshMessage or
            // OnNoConnection handlers set up in OnCreate.
            if (item.ItemId == Resource.Id.Refresh)
            {
                _dialog?.ShowLoading(GetString(Resource.String.refreshing));
                // Subscribing is what triggers the command to run; the outcome arrives through the
                // view model's observables.
                QuestionList.ViewModel.RefreshAsync.Execute(null).Subscribe();
            }
            else if (item.ItemId == global::Android.Resource.Id.Home)
                Finish();
            return base.OnOptionsItemSelected(item);
        }
    }

    /// <summary>
    /// Shows the questions of one survey version and returns the chosen question's survey, version
    /// and question ids to the caller, then closes.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class QuestionListMapActivity : ReactiveActionBarActivity
    {
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public Fragments.QuestionListFragment QuestionList { get; set; }

        // registries
        SurveyRegistry _registry;

        // use dialog
        IUserDialogs _dialog;

        public QuestionListMapActivity()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reuses the question bank layout and its container, only with a different title and
            // data source.
            SetContentView(Resource.Layout.ActivityQuestionBank);
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.question_list_map);

            // Up is offered when opened from either the survey list or the question form.
            if (Navigation.IsFrom(Intent, "SurveyListActivity", "QuestionFormActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // Both extras are parsed with new Guid, so a missing or malformed value throws when
            // the load call below is built.
            var surveyId = Intent.GetStringExtra("SurveyId");
            var surveyVersionId = Intent.GetStringExtra("SurveyVersionId");

            QuestionList = Fragments.QuestionListFragment.NewInstance();

            await QuestionList.ViewModel.LoadAsync(new Guid(surveyId), new Guid(surveyVersionId));
            QuestionList.ViewModel.ClickQuestionItem.Subscribe(x =>
            {
                // The tuple order is survey id, survey version id, question id, and all three are
                // passed back.
                var ids = x as Tuple<Guid, Guid, Guid>;
                var sid = ids.Item1;
                var svid = ids.Item2;
                var qid = ids.Item3;
                var intent = new Intent(this, typeof(QuestionFormActivity));
                intent.PutExtra("SurveyId", sid.ToString());
                intent.PutExtra("SurveyVersionId", svid.ToString());
                intent.PutExtra("QuestionId", qid.ToString());
                SetResult(Result.Ok, intent);
                // this will return the selected question as the Questions List, let's close.
                Finish();
            });

            // Same guard as the bank picker: the awaited load may finish after the user has left.
            if (IsFinishing || IsDestroyed)
                return;
            var trans = FragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.QuestionBankContainerLayout, QuestionList);
            trans.CommitAllowingStateLoss();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
                Finish();
            return base.OnOptionsItemSelected(item);
        }
    }

    /// <summary>
    /// Lists the conducted answers of the survey in the "SurveyId" extra; tapping an entry opens an
    /// action sheet whose options depend on who conducted it and whether the user coordinates the
    /// project.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyAnswerListActivity : ReactiveActionBarActivity<SurveyAnswersViewModel>
    {
        public ListView List { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        // registries
        AnswerRegistry _registry;
        SurveyRegistry _surveyRegistry;
        ProjectRegistry _projectRegistry;
        Sensors _sensors;
        PendingActionExecutor _executor;

        // dialog
        IUserDialogs _dialog;

        // is coordinator
        bool _isCoordinator;

        public SurveyAnswerListActivity()
        {
            _registry = Locator.Current.GetService<AnswerRegistry>();
            _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
            _projectRegistry = Locator.Current.GetService<ProjectRegistry>();
            _sensors = Locator.Current.GetService<Sensors>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ActivitySurveyAnswerList);
            this.WireUpControls();
            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.conducted_surveys);

            if (Navigation.IsFrom(Intent, "SurveyListActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // The view model is built here, not in the constructor, because it needs the signed-in
            // user from MainApplication.
            ViewModel = new SurveyAnswersViewModel(_registry, _surveyRegistry, _projectRegistry, _sensors, _executor, MainApplication.CurrentUser);
            var surveyId = Intent.GetStringExtra("SurveyId");
            // check if the current user is a coordinator of the current project
            var isCoordinator = await ViewModel.IsCoordinator(new Guid(surveyId), MainApplication.CurrentUser?.User?.Id);
            // Kept in a field because the adapter's submit flag and every action sheet read it
            // after OnCreate has finished.
            _isCoordinator = isCoordinator;

            // now load the data
            await ViewModel.LoadAsync(new Guid(surveyId), isCoordinator);

            // First bind after loading; later binds come from the refresh subscription below.
            LoadSurveyAnswers();

            // messages from the view model
            ViewModel.OnRefreshDone.Where(x => x).Subscribe(x => {
                // After a refresh the list is rebuilt from the updated Answers collection.
                _dialog?.HideLoading();
                LoadSurveyAnswers();
            });

            ViewModel.OnRefreshMessage.Where(x => x != null).Subscribe(x => {
                if (x != "") { // if it's null we have no error message, if it's empty string we don't show the error message.
                    _dialog?.HideLoading();
                    _dialog?.Alert(x, GetString(Resource.String.ok));
                }
            });

            // A missing connection closes the spinner and asks the user to connect.
            ViewModel.OnNoConnection.Where(x => x)
                .Subscribe(x => {
                    _dialog?.HideLoading();
                    _dialog?.Alert(GetString(Resource.String.prompt_for_internet), GetString(Resource.String.no_connection));
                });

            // Authorization failures are counted app-wide, not shown here.
            ViewModel.OnUnAuthorized.Where(x => x).Subscribe(x => {
                MainApplication.NumberOfAuthoritationFailures++;
            });
        }

        /// <summary>
        /// Rebinds the list from a snapshot of Answers with a new adapter and re-registers the
        /// click handler exactly once.
        /// </summary>
        private void LoadSurveyAnswers()
        {
            var source = ViewModel.Answers.CreateDerivedCollection(x => x).ToList();
            // Submit is allowed for coordinators, or when any answer was conducted by another
            // user; for example, user 7 with answers by 7 and 9 gets true, while with answers only
            // by 7 and no coordinator role it gets false.
            var canSubmit = _isCoordinator || source.Any(x => x.ConductedById != MainApplication.CurrentUser.User.Id);
            List.Adapter = new Adapters.SurveyAnswerListAdapter(this, source, canSubmit);
            // Removing before adding keeps a single handler although this method runs on load and
            // after every refresh.
            List.ItemClick -= List_ItemClick;
            List.ItemClick += List_ItemClick;
        }

        void List_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Taps beyond the current Answers count are ignored, which covers a list that changed
            // since the adapter's snapshot.
            if (e.Position >= ViewModel.Answers.Count)
                return;
            var item = ViewModel.Answers[e.Position];
            // The sheet is built fresh on each tap from that answer's current flags.
            _dialog?.ActionSheet(ConfigureDialog(item.SurveyId, item.SurveyVersionId, item.SurveyAnswersId, item.IsSubmitted, item.IsApproved, item.ConductedById, _isCoordinator));
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.refresh_answers, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The refresh is started without awaiting; the spinner is closed by the OnRefreshDone,
            // OnRefreshMessage or OnNoConnection subscriptions.
            if (item.ItemId == Resource.Id.RefreshAnswers)
            {
                var surveyId = Intent.GetStringExtra("SurveyId");
                _dialog?.ShowLoading(GetString(Resource.String.refreshing));
                ViewModel.RefreshAsync(new Guid(surveyId));
            }
            else if (item.ItemId == global::Android.Resource.Id.Home)
                Finish();
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Clearing the dialog here keeps callbacks that arrive after destroy from showing or
        /// hiding it.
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
        /// Always offers See, Submit, Update ID and Media; Conduct is added only for the user who
        /// conducted the answer, and Approve only for a coordinator viewing a submitted, unapproved
        /// answer. Example: a coordinator looking at someone else's submitted, unapproved answer
        /// gets See, Submit, Approve, Update ID and Media in that order.
        /// </summary>
        ActionSheetConfig ConfigureDialog(Guid surveyId, Guid surveyVersionId, Guid surveyAnswersId, bool isSubmitted, bool isApproved, int conductedBy, bool isCoordinator)
        {
            var actionSheetConfig = new ActionSheetConfig();
            actionSheetConfig.SetCancel(GetString(Resource.String.cancel));
            var seeButton = new ActionSheetOption(GetString(Resource.String.see), () =>
            {
                var intent = new Intent(this, typeof(SurveyAnswerDetailsActivity));
                // Tagging the intent lets the opened screen's Navigation.IsFrom check enable its
                // Up arrow.
                Navigation.SetFrom(intent, "SurveyAnswerListActivity");
                intent.PutExtra("SurveyId", surveyId.ToString());
                intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());
                intent.PutExtra("SurveyAnswersId", surveyAnswersId.ToString());
                StartActivity(intent);
            });
            actionSheetConfig.Options.Add(seeButton);
            var submitButton = new ActionSheetOption(GetString(Resource.String.submit), async () =>
            {
                // The submit runs in the view model; any result is reported through its
                // observables, not here.
                await ViewModel.SubmitAsync(surveyId, surveyAnswersId);
            });
            actionSheetConfig.Options.Add(submitButton);
            // An id of 0 or less never matches, so answers without a positive conductor id never
            // offer Conduct.
            if (conductedBy > 0 && conductedBy == MainApplication.CurrentUser?.User?.Id)
            {
                var conductButton = new ActionSheetOption(GetString(Resource.String.conduct), () =>
                {
                    var intent = new Intent(this, typeof(ConductSurveyActivity));
                    Navigation.SetFrom(intent, "SurveyAnswerListActivity");
                    intent.PutExtra("SurveyId", surveyId.ToString());
                    intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());
                    intent.PutExtra("SurveyAnswersId", surveyAnswersId.ToString());
                    StartActivity(intent);
                });
                actionSheetConfig.Options.Add(conductButton);
            }
            // Approval needs all three conditions: submitted, coordinator, and not yet approved.
            if (isSubmitted && isCoordinator && !isApproved)
            {
                var approveButton = new ActionSheetOption(GetString(Resource.String.approve), async () =>
                {
                    await ViewModel.ApproveAsync(surveyId, surveyAnswersId);
                });
                actionSheetConfig.Options.Add(approveButton);
            }
            var updateIdButton = new ActionSheetOption(GetString(Resource.String.update_id), async () =>
            {
                // Runs the view model's id update for this answer without blocking the sheet.
                await ViewModel.UpdateIdAsync(surveyId, surveyAnswersId);
            });
            actionSheetConfig.Options.Add(updateIdButton);
            var mediaButton = new ActionSheetOption(GetString(Resource.String.media), () =>
            {
                // Opens the answer's media screen with the same three ids as the See option.
                var intent = new Intent(this, typeof(SurveyAnswerMediaActivity));
                Navigation.SetFrom(intent, "SurveyAnswerListActivity");
                intent.PutExtra("SurveyId", surveyId.ToString());
                intent.PutExtra("SurveyVersionId", surveyVersionId.ToString());
                intent.PutExtra("SurveyAnswersId", surveyAnswersId.ToString());
                StartActivity(intent);
            });
            actionSheetConfig.Options.Add(mediaButton);
            return actionSheetConfig;
        }
    }
}
