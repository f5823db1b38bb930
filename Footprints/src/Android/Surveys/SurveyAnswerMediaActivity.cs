/*
 * Lists the media files attached to one set of survey answers, and lets the user open each one in
 * an external viewer, queue it for upload, or delete it. The submit menu item queues every
 * unsubmitted file at once. OnCreate loads the answers named by the SurveyId and SurveyAnswersId
 * intent extras, then LoadMedia binds a snapshot of ViewModel.Media to the list. Nothing is
 * uploaded here: each file is read into bytes, wrapped in a QuestionAnswerMedia with the ids of
 * its survey and question answer, serialized to JSON as an UploadAnswerMedia PendingAction, and
 * appended to the executor under the media id. Uploads are refused until the survey answers
 * themselves are submitted.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Footprints.Android.Surveys.Adapters;
using Footprints.Android.Utils;
using Footprints.Android.Widgets;
using Footprints.Core.Offline;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Android;
using Footprints.Payload;
using Footprints.Payload.REST;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.App;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyAnswerMediaActivity : ReactiveActionBarActivity<SurveyAnswerMediaViewModel>
    {
        #region Private Properties

        /// <summary>
        /// Services come from the Splat locator when the activity is constructed, so they are ready
        /// before OnCreate runs.
        /// </summary>
        private AnswerRegistry  _answerRegistry;
        private PendingActionExecutor _executor;
        private IUserDialogs _dialog;
        /// <summary>
        /// Kept as the raw intent strings because every queued payload converts them to Guids
        /// again.
        /// </summary>
        string SurveyId;
        string SurveyAnswersId;

        #endregion Private Properties

        #region LifeCycle

        public SurveyAnswerMediaActivity()
        {
            _answerRegistry = Locator.Current.GetService<AnswerRegistry>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        /// <summary>
        /// Being async void, OnCreate returns to Android at the await, and the list is only filled
        /// once LoadAsync finishes; a missing or malformed id extra makes the Guid constructor
        /// throw.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Set layout from xml
            SetContentView(Resource.Layout.activity_survey_answer_media);

            // Fills the Toolbar and List properties from the inflated layout, so it must follow
            // SetContentView and come before either property is used.
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.survey_answer_list_label);

            // Back button
            if (Navigation.IsFrom(Intent, "SurveyAnswerListActivity", "SurveyAnswerDetailsActivity"))
            {
                // The Up arrow is shown only when the caller was the answer list or details
                // screen; tapping it reaches the Home branch in OnOptionsItemSelected, which calls
                // Finish.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            ViewModel = new SurveyAnswerMediaViewModel(_answerRegistry);

            // Load SurveyAnswers
            SurveyId = this.Intent.GetStringExtra("SurveyId");
            SurveyAnswersId = this.Intent.GetStringExtra("SurveyAnswersId");
            await ViewModel.LoadAsync(new Guid(SurveyId), new Guid(SurveyAnswersId));

            LoadMedia();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // This menu supplies the submit item that is handled in OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.page_time_question, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
                Finish();
            else if(item.ItemId == Resource.Id.submit)
            {
                // Media can only be queued once the answers are submitted, because each upload
                // references the saved survey answer.
                if (!ViewModel.SurveyAnswers.IsSubmitted)
                {
                    _dialog?.ShowError(GetString(Resource.String.text_save_first), 3000);
                    return true;
                }

                var c = new ConfirmConfig();
                c.Title = GetString(Resource.String.text_ul);
                c.Message = GetString(Resource.String.validation_submit);
                c.OkText = GetString(Resource.String.yes_label);
                c.CancelText = GetString(Resource.String.no_label);
                // OnConfirm receives true for the OK button, and only then does anything run.
                c.OnConfirm = async (y) =>
                {
                    if (y)
                    {
                        _dialog.ShowLoading(GetString(Resource.String.loading));
                        try
                        {
                            // SubmitRecordings queues files one at a time, so if it throws
                            // partway, the files queued before the failure stay queued.
                            await SubmitRecordings();
                            _dialog?.HideLoading();
                            _dialog?.ShowSuccess(GetString(Resource.String.text_saved), 3000);
                        }
                        catch (Java.Lang.OutOfMemoryError)
                        {
                            // Raised when a large file is read fully into a byte array.
                            _dialog?.HideLoading();
                            _dialog?.ShowError("The recording is too big and can't be submitted.", 3000);
                        }
                        catch (Exception ex)
                        {
                            _dialog?.HideLoading();
                            _dialog?.ShowError(ex.Message, 3000);
                        }
                    }
                };
                _dialog?.Confirm(c);
            }
            // Every item, including Home and submit, still reaches the base handler, which
            // supplies the return value.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            // Hides a loading indicator that an async callback may still show, then clears the
            // field so later `?.` calls in those callbacks do nothing.
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }

        #endregion LifeCycle

        #region Methods

        private void LoadMedia()
        {
            // CreateDerivedCollection followed by ToList copies the current items into a plain
            // list, so the adapter does not see later changes and LoadMedia must be called again
            // after each change.
            var media = ViewModel.Media
                .CreateDerivedCollection(x => x)
                .ToList();

            List.Adapter = new SurveyAnswerMediaListAdapter(this, media);

            // Detaching before attaching keeps a single handler when LoadMedia runs again after a
            // delete.
            List.ItemClick -= List_ItemClick;
            List.ItemClick += List_ItemClick;
        }

        private void List_ItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            // Guards against a tap on a row whose index is no longer inside Media.
            if (e.Position >= ViewModel.Media.Count)
                return;

            var media = ViewModel.Media[e.Position];

            _dialog?.ActionSheet(ConfigureDialog(media));
        }

        /// <summary>
        /// Builds the per-item action sheet: Open and Delete are always offered, Upload only for
        /// media not yet submitted, plus a Cancel button.
        /// </summary>
        private ActionSheetConfig ConfigureDialog(AnswerMedia media)
        {
            var c = new ActionSheetConfig();
            c.SetCancel(GetString(Resource.String.cancel_label), null);
            c.Options.Add(new ActionSheetOption(GetString(Resource.String.open_label), () =>
            {
                if (media.Type == MediaType.Video)
                {
                    Intent action = new Intent(Intent.ActionView);
                    action.SetDataAndType(global::Android.Net.Uri.Parse("file://" + media.Path), "video/*");
                    // StartActivity throws when no app handles the intent, so the check comes
                    // first.
                    if (!IntentUtils.IntentCanBeHandled(this, action))
                    {
                        _dialog?.ShowError("No app can play this file", 2000);
                    }
                    else
                    {

                        StartActivity(action);
                    }

                }
                else if (media.Type == MediaType.Audio)
                {
                    Intent action = new Intent(Intent.ActionView);
                    action.SetDataAndType(global::Android.Net.Uri.Parse("file://" + media.Path), "audio/*");
                    if (!IntentUtils.IntentCanBeHandled(this, action))
                    {
                        _dialog?.ShowError("No app can play this file", 2000);
                    }
                    else
                    {

                        StartActivity(action);
                    }
                        
                }
                else if (media.Type == MediaType.Image)
                {
                    Intent action = new Intent(Intent.ActionView);
                    action.SetDataAndType(global::Android.Net.Uri.Parse("file://" + media.Path), "image/*");
                    if (!IntentUtils.IntentCanBeHandled(this, action))
                    {
                        _dialog?.ShowError("No app can play this file", 2000);
                    }
                    else
                    {

                        StartActivity(action);
                    }
                      
                }
            }));

            if (!media.IsSubmitted)
                c.Options.Add(new ActionSheetOption(GetString(Resource.String.upload_label), async () =>
                {
                    // The same rule as the submit menu item: answers must be submitted before any
                    // media can be queued.
                    if (!ViewModel.SurveyAnswers.IsSubmitted)
                    {
                        _dialog?.ShowError(GetString(Resource.String.text_save_first), 3000);
                        return;
                    }
                    try
                    {
                        var file = new Java.IO.File(media.Path);
                        if (!file.Exists())
                        {
                            _dialog?.ShowError("File Not Found", 3000);
                            return;
                        }
                        // The whole file is loaded into memory, which is where the
                        // OutOfMemoryError caught below comes from.
                        byte[] audioBytes = Footprints.Android.Utils.FileUtils.GetBytes(new Java.IO.FileInputStream(file));
                        // Finds the question answer that owns this media; its Id is the
                        // QuestionAnswerId the upload is filed under.
                        var answer = ViewModel.SearchByMedia(media.Id);

                        if (answer == null)
                        {
                            _dialog?.ShowError("Question Not Found", 3000);
                            return;
                        }

                        // Null question number, question text or file name become empty strings
                        // before serialization.
                        var audio = new QuestionAnswerMedia()
                        {
                            Id = media.Id,
                            Type = media.Type,
                            Content = audioBytes,
                            SurveyId = new Guid(SurveyId),
                            SurveyAnswerId = new Guid(SurveyAnswersId),
                            QuestionAnswerId = answer.Id,
                            Name = media.QuestionNumber ?? "",
                            Description = media.QuestionText ?? "",
                            Tag = "",
                            FileName = file.Name ?? ""
                        };

                        // The executor stores the serialized payload and runs the upload later, so
                        // this only records the work.
                        var action = new PendingAction
                        {
                            Type = PendingActionType.UploadAnswerMedia,
                            DateCreated = DateTime.UtcNow,
                            Payload = JsonConvert.SerializeObject(audio)
                        };

                        // The media id is the key the action is appended under.
                        await _executor.AppendAsync(action, audio.Id.ToString());
                        _dialog?.ShowSuccess(GetString(Resource.String.text_saved), 3000);
                    }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        _dialog?.ShowError("The recording is too big and can't be submitted.", 3000);
                    }
                    catch (Exception ex)
                    {
                        System.GC.Collect();
                        _dialog?.ShowError(ex.Message, 3000);
                    }
                }));

            // Delete removes the media from its question answer, saves, removes the file from
            // disk, then rebuilds the list.
            c.Options.Add(new ActionSheetOption(GetString(Resource.String.delete_label), async () =>
            {
                _dialog?.ShowLoading(GetString(Resource.String.loading));

                var answers = ViewModel.SurveyAnswers.Answers;
                // Matches on the media's own QuestionAnswerId, not through SearchByMedia as the
                // upload path does.
                var answer = answers.FirstOrDefault(x => x.Id == media.QuestionAnswerId);
                if (answer != null)
                {
                    answer.MediaList.Remove(media);
                    ViewModel.SurveyAnswers.AddOrUpdateAnswer(answer);
                    // The file is deleted only after the save completes, so a failed save leaves
                    // the file in place.
                    await ViewModel.Save();

                    //Remove the saved media file
                    if (media.Path != null)
                    {
                        Java.IO.File audio = new Java.IO.File(media.Path);
                        if (audio.Exists())
                            audio.Delete();
                    }
                    // Media is refreshed first, because LoadMedia copies whatever Media holds at
                    // that moment.
                    ViewModel.RefreshMedia();
                    this.LoadMedia();
                }
                // The loading indicator is hidden whether or not the owning answer was found.
                _dialog?.HideLoading();
            }));

            return c;
        }

        /// <summary>
        /// Queues each unsubmitted media item in order, awaiting each append. An item is skipped
        /// without any message if its file is missing or no answer owns it.
        /// </summary>
        private async Task SubmitRecordings()
        {
            foreach (var audio in ViewModel.Media)
            {
                if (!audio.IsSubmitted)
                {
                    byte[] audioBytes;
                    var file = new Java.IO.File(audio.Path);
                    if (file.Exists())
                    {
                        audioBytes = Footprints.Android.Utils.FileUtils.GetBytes(new Java.IO.FileInputStream(file));
                        var answer = ViewModel.SearchByMedia(audio.Id);

                        if (answer != null)
                        {
                            var a = new QuestionAnswerMedia()
                            {
                                Id = audio.Id,
                                Type = audio.Type,
                                Content = audioBytes,
                                SurveyId = new Guid(SurveyId),
                                SurveyAnswerId = new Guid(SurveyAnswersId),
                                QuestionAnswerId = answer.Id,
                                Name = audio.QuestionNumber ?? "",
                                Description = audio.QuestionText ?? "",
                                Tag = "",
                                FileName = file.Name ?? "",
                            };

                            var action = new PendingAction()
                            {
                                Type = PendingActionType.UploadAnswerMedia,
                                DateCreated = DateTime.UtcNow,
                                Payload = JsonConvert.SerializeObject(a)
                            };
                            await _executor.AppendAsync(action, a.Id.ToString());
                        }
                    }
                }
            }
        }

        #endregion Methods

        #region Controls


        /// <summary>
        /// Both properties are set by WireUpControls in OnCreate and are null before that call.
        /// </summary>
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public ListView List { get; set; }

        
        #endregion Controls
    }
}
