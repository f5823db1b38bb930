/*
 * Binds project summary cards, each showing the name, survey count, member count and a task count.
 * The task count is worked out while the row is bound, from the task list handed to the
 * constructor. Summaries and tasks are separate lists, and no reference links them: a task belongs
 * to a card when its Project id matches the summary's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.App;
using Footprints.Android.Projects.Adapters;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.Projects.ViewModels;
using Acr.UserDialogs;
using Footprints.Core.Projects;

namespace Footprints.Android.Surveys.Adapters
{
    public class ProjectListAdapter: global::Android.Widget.BaseAdapter<ProjectSummaryViewModel>
    {
        List<ProjectSummaryViewModel> _items;
        /// <summary>
        /// Every row scans the whole task list, so binding a row costs time in proportion to the
        /// number of tasks.
        /// </summary>
        List<Footprints.Payload.TaskInfo> _tasks;
        Activity _context;

        public ProjectListAdapter(Activity context, List<ProjectSummaryViewModel> items, List<Footprints.Payload.TaskInfo> tasks)
        {
            _context = context;
            _items = items;
            _tasks = tasks;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override ProjectSummaryViewModel this[int position]
        {
            get
            {
                return _items[position];
            }
        }

        public override int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            var item = _items[position];

            var view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = _context.LayoutInflater.Inflate(Resource.Layout.ProjectCardItem, null);

            view.FindViewById<TextView>(Resource.Id.projectNameTextView).Text = item.Name;
            // Counts are shown as plain numbers through string interpolation.
            view.FindViewById<TextView>(Resource.Id.projectSurveysTextView).Text = $"{item.SurveyCount}";
            view.FindViewById<TextView>(Resource.Id.projectMembersTextView).Text = $"{item.MemberCount}";

            // Tasks without a Project are skipped, so they count toward no card; a project with no
            // matching tasks shows 0.
            var tcount = _tasks.Where(c => (c.Project != null && c.Project.Id == item.Id));
            view.FindViewById<TextView>(Resource.Id.projectTasksTextView).Text = $"{tcount.Count()}";


            return view;
        }
    }
}
