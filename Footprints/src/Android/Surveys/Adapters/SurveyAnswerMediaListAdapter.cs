/*
 * Builds the rows of a list of answer media items. Each row shows the question number and a
 * shortened question text, the media type, and a localized submitted or not-submitted label. Rows
 * are recycled through convertView, and every field is set again on each call so nothing stale
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.App;
using Footprints.Android.Projects.Adapters;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.Projects.ViewModels;
using Acr.UserDialogs;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Adapters
{
    public class SurveyAnswerMediaListAdapter : global::Android.Widget.BaseAdapter<AnswerMedia>
    {
        List<AnswerMedia> _items;
        Activity _context;

        public SurveyAnswerMediaListAdapter(Activity context, List<AnswerMedia> items)
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override AnswerMedia this[int position]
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
                 view = _context.LayoutInflater.Inflate(Resource.Layout.SurveyMediaListItem, null);

            var qcontent = item.QuestionText;
            // A null question text becomes a single space, so the length check and concatenation
            // below never see null.
            if (qcontent == null)
                qcontent = " ";

            // Text over 100 characters keeps its first 100 followed by " ...", e.g. 130 characters
            // become 100 plus the suffix.
            if (qcontent.Length > 100)
                qcontent = qcontent.Substring(0, 100) + " ...";

            // With QuestionNumber 4 and text "Name" this reads "Q4. Name".
            view.FindViewById<TextView>(Resource.Id.surveyDrawerQuestionText).Text = "Q" + item.QuestionNumber + ". " + qcontent;
            // The media type is shown through its ToString form.
            view.FindViewById<TextView>(Resource.Id.mediaAnswerTypeText).Text = item.Type.ToString();

            var value = view.FindViewById<TextView>(Resource.Id.mediaSubmittedText);

            // The status label comes from string resources, so it follows the device language.
            if (item.IsSubmitted)
                value.Text = _context.GetString(Resource.String.survey_media_status_submitted);
            else
                value.Text = _context.GetString(Resource.String.survey_media_status_nosubmitted);

     
            return view;
        }
    }

}
