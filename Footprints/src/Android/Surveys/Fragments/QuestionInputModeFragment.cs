/*
 * Shows one survey question at a time inside a fragment and reads the entered answer back out.
 * Subscriptions on the view model's current question, headline, segment and answer either rebuild
 * or update the single question view held in _questionView. That view sits in OuterLayout, under
 * an optional section header. OuterLayout only exists after OnCreateView, so the first
 * subscription callbacks have nothing to draw into, and OnResume builds the view on first display.
 * Lookups load asynchronously in OnCreate and go to location and segment views when those are
 * built; callers collect the result through GetAnswer.
 */
using System;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Footprints.Android.Surveys.Views;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;
using ReactiveUI;
using Splat;
using Environment = System.Environment;
using Footprints.Core.Services;
using Footprints.Payload.REST;

namespace Footprints.Android.Surveys.Fragments
{
    public class QuestionInputModeFragment : ReactiveFragment<QuestionInputModeViewModel>
    {
        public QuestionInputModeFragment()
        {
            ViewModel = new QuestionInputModeViewModel();
            _lookupService = Locator.Current.GetService<LookupService>();
        }

        public static QuestionInputModeFragment NewInstance()
        {
            var fragment = new QuestionInputModeFragment {Arguments = new Bundle()};

            return fragment;
        }

        private QuestionView _questionView = null;

        LookupService _lookupService;
        Lookup _lookups;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // WhenAnyValue also emits the current value as soon as it is subscribed. A newly built
            // question view has no headline or segment, so both are reapplied after it is created.
            ViewModel.WhenAnyValue(x => x.CurrentQuestion).Subscribe(x =>
            {
                SetQuestion();
                if (ViewModel.CurrentHeadline != null)
                    SetHeadline();
                if (ViewModel.CurrentSegment != null)
                    SetSegment();
            });
            ViewModel.WhenAnyValue(x => x.CurrentHeadline).Subscribe(x =>
            {
                SetHeadline();
            });
            ViewModel.WhenAnyValue(x => x.CurrentSegment).Subscribe(x =>
            {
                SetSegment();
            });

            ViewModel.WhenAnyValue(x => x.CurrentAnswer).Subscribe(x =>
            {
                SetAnswer();
            });

            // This load finishes after the subscriptions are in place, so a question built before
            // it completes passes null lookups to its view.
            _lookups = await _lookupService.GetLookupsAsync();
        }

        private void SetQuestion()
        {
            // Nothing changes unless both the layout from OnCreateView and a current question
            // exist.
            if (!(OuterLayout is null) && !(ViewModel.CurrentQuestion is null))
            {
                // Clears the previous section header and question view before the new ones are
                // added.
                OuterLayout?.RemoveAllViews();
                if (!(ViewModel.CurrentSection is null))
                {
                    var sectionView = new TextView(Activity);
                    sectionView.Text = ViewModel.CurrentSection.Name;
                    sectionView.SetTypeface(null, global::Android.Graphics.TypefaceStyle.Bold);
                    sectionView.SetAllCaps(true);
                    sectionView.SetPadding(0, 15, 0, 5);
                    OuterLayout?.AddView(sectionView);
                }
                // The view is obtained from the question's type id, so the concrete class decides
                // which extra setup applies below.
                _questionView = QuestionView.GetQuestionView(ViewModel.CurrentQuestion.QuestionTypeId, this.View.Context, false);
                _questionView.SetQuestion(ViewModel.CurrentQuestion, false);
                if (_questionView is LocationQuestionView)
                {
                    (_questionView as LocationQuestionView).SetLookup(_lookups);
                }
                if (_questionView is SegmentQuestionView)
                {
                    (_questionView as SegmentQuestionView).SetLookup(_lookups);
                }

                OuterLayout?.AddView(_questionView);
            }
        }

        private void SetAnswer()
        {
            if (!(_questionView is null) && !(ViewModel.CurrentAnswer is null))
            {
                _questionView.SetAnswer(ViewModel.CurrentAnswer);
            }
        }
        private void SetHeadline()
        {
            if (!(_questionView is null) && !(ViewModel.CurrentHeadline is null))
            {
                _questionView.SetHeadline(ViewModel.CurrentHeadline);
            }
        }
        private void SetSegment()
        {
            if (!(_questionView is null) && !(ViewModel.CurrentSegment is null))
            {
                _questionView.SetSegment(ViewModel.CurrentSegment);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.QuestionInputModeFragment, container, false);

            // WireUpControls assigns OuterLayout from the inflated layout by matching the property
            // name to a view id.
            this.WireUpControls(view);

            return view;
        }

        public LinearLayout OuterLayout { get; set; }

        public override void OnResume()
        {
            base.OnResume();
            // The view is built only on the first resume; later resumes keep the existing view and
            // the input already entered in it.
            if (_questionView is null)
            {
                SetQuestion();
                SetHeadline();
                SetSegment();
                SetAnswer();
            }
        }

        /// <summary>
        /// Returns the answer read from the current view, labelled with the current segment's name
        /// when there is one. With no view built yet it returns an empty Answer.
        /// </summary>
        public Payload.Answer GetAnswer()
        {
            if (!(_questionView is null))
            {
                var answer = _questionView.GetAnswer();
                if (!(ViewModel.CurrentSegment is null))
                {
                    answer.SegmentName = ViewModel.CurrentSegment.Name;
                }
                return answer;
            }
            else
                return new Payload.Answer();
        }
    }
}
