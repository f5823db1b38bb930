/*
 * Shows a survey's questions in a ListView and forwards taps to the view model. The view model is
 * built in the constructor from services resolved through Splat. Each time the list is built, a
 * snapshot of ViewModel.Questions is wrapped in a new QuestionListAdapter. A tap takes a fresh
 * snapshot and sends the tapped question's survey, version and question ids to ClickQuestionItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using Footprints.Core;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.Surveys;
using Acr.UserDialogs;
using Footprints.Core.Services;
using Footprints.Android.Surveys.Adapters;
using Android.App;
using Android.Widget;
using Splat;

namespace Footprints.Android.Surveys.Fragments
{
    public class QuestionListFragment : ReactiveFragment<QuestionListViewModel>
    {
        SurveyRegistry _registry;
        QuestionBankRegistry _questionBankRegistry;
        Footprints.Core.Sensors _sensors;
        UserService _userService;

        /// <summary>
        /// Read only when an adapter is built, so a change takes effect at the next OnCreateView or
        /// LoadQuestions.
        /// </summary>
        public bool ShowNumber { get; set; } = true;

        public static QuestionListFragment NewInstance()
        {
            return new QuestionListFragment { Arguments = new global::Android.OS.Bundle() };
        }

        public QuestionListFragment()
        {
            _registry = Splat.Locator.Current.GetService<SurveyRegistry>();
            _questionBankRegistry = Splat.Locator.Current.GetService<QuestionBankRegistry>();
            _sensors = Splat.Locator.Current.GetService<Footprints.Core.Sensors>();
            _userService = Splat.Locator.Current.GetService<UserService>();

            // The view model exists before any view is created, so callers can fill it before the
            // fragment is shown.
            ViewModel = new QuestionListViewModel(_registry, _questionBankRegistry, _sensors, _userService);
        }

        public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.QuestionListFragment, container, false);
            // ReactiveUI's WireUpControls fills the List property from the layout control with the
            // matching id, so List is null until this runs.
            this.WireUpControls(view);

            // The adapter gets a copied list, so later changes to Questions are not shown until
            // LoadQuestions builds a new adapter.
            var list = ViewModel.Questions.CreateDerivedCollection(x => x).ToList();
            List.Adapter = new QuestionListAdapter(Activity, list, ShowNumber);
            List.ItemClick += List_ItemClick;
            return view;
        }

        void List_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The position indexes a new snapshot, which matches the rows only while Questions is
            // unchanged since the adapter was built.
            var list = ViewModel.Questions.CreateDerivedCollection(x => x).ToList();
            var item = list[e.Position];
            var args = Tuple.Create(item.SurveyId, item.VersionId, item.QuestionId);
            // Execute returns an observable, and the command only runs once it is subscribed to.
            ViewModel.ClickQuestionItem.Execute(args).Subscribe();
        }

        public void LoadQuestions()
        {
            var list = ViewModel.Questions.CreateDerivedCollection(x => x).ToList();
            List.Adapter = new QuestionListAdapter(Activity, list, ShowNumber);
        }

        public ListView List
        {
            get;
            set;
        }
    }
}
