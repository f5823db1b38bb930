/*
 * Lists a survey's sections and keeps the list in step with the view model and the stored survey.
 * Add, edit and delete events change ViewModel.Survey, then save it through
 * SurveyRegistry.UpdateAsync under the current version id. On the first resume the sections are
 * loaded into the view model. A derived collection of them is copied into _list, which backs the
 * adapter, and its add, remove and change notifications patch _list and refresh the list.
 * ViewModel.Survey must be set before the first OnResume.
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
    public class SectionListFragment : ReactiveFragment<SectionListViewModel>
    {
        IUserDialogs _dialog = Splat.Locator.Current.GetService<IUserDialogs>();
        SurveyRegistry _registry = Splat.Locator.Current.GetService<SurveyRegistry>();
        /// <summary>
        /// Shared between the adapter, the change subscriptions and the click handler, so a tap's
        /// position maps straight to an entry here.
        /// </summary>
        List<SectionViewModel> _list = new List<SectionViewModel>();
        /// <summary>
        /// Kept so a recreated view can get the same adapter and list back without loading again.
        /// </summary>
        SectionListAdapter _adapter;

        public static SectionListFragment NewInstance()
        {
            return new SectionListFragment { Arguments = new global::Android.OS.Bundle() };
        }

        public SectionListFragment()
        {
            ViewModel = new SectionListViewModel();
        }

        public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewModel.AddSection.Subscribe(async x =>
            {
                // Values that are not a Section are ignored, so nothing changes and nothing is
                // saved.
                var s = x as Footprints.Payload.Section;
                if (s != null)
                {
                    ViewModel.Survey.AddSection(s);
                    await _registry.UpdateAsync(ViewModel.SurveyVersionId, ViewModel.Survey);
                }
            });

            ViewModel.EditSection.Subscribe(async x =>
            {
                var s = x as Footprints.Payload.Section;
                if (s != null)
                {
                    ViewModel.Survey.UpdateSection(s);
                    await _registry.UpdateAsync(ViewModel.SurveyVersionId, ViewModel.Survey);
                }
            });

            ViewModel.DeleteSection.Subscribe (async x => {
                // The value is unboxed as a Guid, so a value of any other type throws here.
                var delete = (Guid)x;
                ViewModel.Survey.DeleteSection(delete);
                await _registry.UpdateAsync(ViewModel.SurveyVersionId, ViewModel.Survey);
            });
        }

        /// <summary>
        /// Set after the first load so the subscriptions below are created only once per fragment
        /// instance.
        /// </summary>
        public bool IsLoaded = false;

        public override void OnResume()
        {
            base.OnResume();

            if (!IsLoaded)
            {
                var sections = (ViewModel.Survey.Sections);
                ViewModel.Load(sections.ToList());
                // The derived collection stays live and feeds the three notification subscriptions
                // below.
                var list = ViewModel.Sections.CreateDerivedCollection(x => x);

                _list.Clear();
                _list.AddRange(list);

                var adapter = new SectionListAdapter(Activity, _list);
                _adapter = adapter;
                List.Adapter = adapter;

                list.ItemsAdded.Subscribe((SectionViewModel x) =>
                {
                    _list.Add(x);
                    adapter.NotifyDataSetChanged();
                    // Moves the list to the last row, so after an add the newest section is in
                    // view.
                    List.SetSelection(adapter.Count - 1);
                });

                list.ItemsRemoved.Subscribe((SectionViewModel x) =>
                {
                    _list.Remove(x);
                    adapter.NotifyDataSetChanged();
                    List.SetSelection(adapter.Count - 1);
                });

                list.ItemChanged.Subscribe(x =>
                {
                    var section = x.Sender;
                    // Entries are matched by Section.Id, and only the name is copied onto the
                    // entry in _list.
                    var item = _list.FirstOrDefault(m => m.Section.Id == section.Section.Id);
                    if (item != null)
                    {
                        item.Section.Name = section.Section.Name;
                        adapter.NotifyDataSetChanged();
                    }

                });
                IsLoaded = true;
            }
            else if (List.Adapter == null)
            {
                // The view was recreated after loading, so the stored adapter is attached again
                // instead of loading twice.
                List.Adapter = _adapter;
            }

        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SectionListFragment, container, false);
            this.WireUpControls(view);
            List.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                // The position indexes _list, the same list the adapter shows.
                var item = _list[e.Position];
                ViewModel.OpenSection.Execute(item).Subscribe();
            };
            return view;
        }

        public ListView List
        {
            get;
            set;
        }
    }

}
