/*
 * Shows the current user's surveys and opens one when tapped. Each LoadSurveys call takes a
 * snapshot of ViewModel.Surveys, stores it in _surveyList and gives it to a new adapter. Taps
 * index into that same snapshot. The list loads once when the view is created and again each time
 * the view model's OnRefreshDone gives true. A tap passes the survey id, version id and draft flag
 * to ClickSurveyItem.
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
using Footprints.Core.Projects;
using Splat;

namespace Footprints.Android.Surveys.Fragments
{
    public class SurveyListFragment : ReactiveFragment<SurveyListViewModel>
    {
        SurveyRegistry _registry;
        Footprints.Core.Sensors _sensors;
        ProjectRegistry _projectRegistry;
        List<SurveySummaryViewModel> _surveyList;

        public static SurveyListFragment NewInstance()
        {
            return new SurveyListFragment { Arguments = new global::Android.OS.Bundle() };
        }

        public SurveyListFragment()
        {
            _registry = Splat.Locator.Current.GetService<SurveyRegistry>();
            _sensors = Splat.Locator.Current.GetService<Footprints.Core.Sensors>();
            _projectRegistry = Splat.Locator.Current.GetService<ProjectRegistry>();
            // The current user is read once here, so the view model keeps whichever user was
            // current when the fragment was built.
            ViewModel = new SurveyListViewModel(_registry, _projectRegistry, _sensors, MainApplication.CurrentUser);
        }

        public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Only a true value reloads the list; false values are dropped.
            ViewModel.OnRefreshDone.Where(x => x)
                .Subscribe(x => 
                    LoadSurveys()
                );
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SurveyListFragment, container, false);
            this.WireUpControls(view);
            // This comes after WireUpControls because LoadSurveys sets List.Adapter and needs List
            // to be filled.
            LoadSurveys();
            List.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                // Positions at or beyond the snapshot's count are ignored, so a tap never indexes
                // past _surveyList.
                if (e.Position >= _surveyList.Count)
                    return;
                
                        var item = _surveyList[e.Position];
                        var args = Tuple.Create(item.SurveyId, item.VersionId, item.IsDraft);
                        // The command only runs once the observable from Execute is subscribed to.
                        ViewModel.ClickSurveyItem.Execute(args).Subscribe();
           
            };
            return view;
        }

        void LoadSurveys()
        {
            var list = ViewModel.Surveys.CreateDerivedCollection(x => x);
            // This snapshot is the one taps are looked up in, so clicks always match what the
            // current adapter shows.
            _surveyList = list.ToList();
            List.Adapter = new SurveyListAdapter(Activity, _surveyList);
        }

        public ListView List
        {
            get;
            set;
        }
    }
}
