/*
 * Adapter that renders TaskInfoViewModel rows as a line of text plus a status icon. It keeps the
 * list it was given by reference, so the owner can change that list and call NotifyDataSetChanged,
 * as TaskListFragment does, without building a new adapter. Each row shows the task title, or the
 * description when the title is blank. GetImage turns the task's status id into a drawable.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Content;
using Footprints.Core;
using Footprints.Payload;
using Footprints.Core.Projects.ViewModels;
using Footprints.Core.Tasks;
using Footprints.Core.Extensions;

namespace Footprints.Android.Tasks.Adapters
{
    public class TaskListAdapter : BaseAdapter<TaskInfoViewModel>
    {
        List<TaskInfoViewModel> _items;
        Activity _context;
        
        public TaskListAdapter (Activity context, List<TaskInfoViewModel> items) : base ()
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId (int position)
        {
            return position;
        }

        public override TaskInfoViewModel this [int position] {  
            get { return _items [position]; }
        }

        public override int Count {
            get { return _items.Count; }
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            var info = _items [position];
            var view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
                view = _context.LayoutInflater.Inflate (Resource.Layout.listitem_task, null);

            // Falls back to Description when Title is null, empty or only whitespace; for example,
            // a Title of "  " shows the Description.
            view.FindViewById<TextView>(Resource.Id.ListItemText).Text = string.IsNullOrWhiteSpace(info.Task.Title) ? info.Task.Description : info.Task.Title;
            view.FindViewById<ImageView>(Resource.Id.IconView).SetImageResource(GetImage(info.Task));
            return view;
        }

        int GetImage(TaskInfo info)
        {
            // The status id is cast to TaskStatusType. If anything throws, such as a null Status,
            // the active icon is used. Ids that match no listed case get the delegated icon.
            try {
                var status = ((TaskStatusType)info.Status.Id);

                switch(status) {
                    case TaskStatusType.Active: return Resource.Drawable.status_active;
                    case TaskStatusType.Completed: return Resource.Drawable.status_complete;
                    case TaskStatusType.Delegated: return Resource.Drawable.status_delegated;

                    default: return Resource.Drawable.status_delegated;
                }
            } catch { return Resource.Drawable.status_active; }
        }
    }
}
