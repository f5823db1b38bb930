/*
 * Loads one set of survey answers and exposes every media item attached to its answers as one flat
 * list. LoadAsync sets SurveyAnswers, and then RefreshMedia rebuilds Media from it. Save writes
 * SurveyAnswers back, and SearchByMedia finds the answer that owns a media item. RefreshMedia,
 * Save and SearchByMedia all read SurveyAnswers, so it must be set, by LoadAsync or through the
 * property, before they are called.
 */
using Footprints.Payload;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Footprints.Core.Surveys.ViewModels
{
    public class SurveyAnswerMediaViewModel : ReactiveObject
    {
        SurveyAnswers _surveyAnswers;
        /// <summary>
        /// Stays null until RefreshMedia first runs.
        /// </summary>
        public ReactiveList<AnswerMedia> Media { get; set; }
        protected AnswerRegistry _answerRegistry;

        public SurveyAnswers SurveyAnswers
        {
            get
            {
                return _surveyAnswers;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _surveyAnswers, value);
            }
        }

        public SurveyAnswerMediaViewModel(AnswerRegistry answersRegistry)
        {
            _answerRegistry = answersRegistry;
        }

        public async Task LoadAsync(Guid surveyId, Guid surveyAnswersId)
        {
            var surveyAnswers = await _answerRegistry.GetSurveyAnswerAsync(surveyId, surveyAnswersId);
            // When the answers are not found, the method returns early and leaves SurveyAnswers
            // and Media unchanged.
            if (surveyAnswers.IsFound)
            {
                SurveyAnswers = surveyAnswers.Item;
            }
            else
            {
                return;
            }

            RefreshMedia();
        }
        public void RefreshMedia()
        {
            List<AnswerMedia> result = new List<AnswerMedia>();
            // Media is gathered in answer order; answers with a null or empty MediaList contribute
            // nothing.
            foreach(var answer in SurveyAnswers.Answers)
            {
                var mediaList = answer.MediaList;
                if (mediaList?.Any() == true)
                {
                    result.AddRange(answer.MediaList);
                }
            }
            // A new list is assigned each time, and a change notification is raised for Media.
            Media = new ReactiveList<AnswerMedia>(result);
            this.RaisePropertyChanged(nameof(Media));
        }
        /// <summary>
        /// Returns the registry's IsTrue result; any message from the save is dropped.
        /// </summary>
        public async Task<bool> Save()
        {
            var save = await _answerRegistry.SaveAnswersAsync(SurveyAnswers);
            if (save.IsTrue)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first answer whose MediaList contains the id, skipping null lists. Returns
        /// null when no answer holds the id.
        /// </summary>
        public Answer SearchByMedia(Guid mediaId)
        {
            var answer = SurveyAnswers.Answers.FirstOrDefault(c =>
            {
                var media = c.MediaList;
                if (media == null) return false;

                return media.Any(x => x.Id == mediaId);
            });

            return answer;
        }
    }
}
