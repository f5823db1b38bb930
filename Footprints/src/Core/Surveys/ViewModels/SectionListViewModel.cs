/*
 * Keeps an editable list of survey sections in step with command invocations. The four commands
 * only echo their parameter. The constructor subscribes to three of them to add, remove or rename
 * entries, while OpenSection is left for the view to handle. Load rebuilds the list from a plain
 * list of sections.
 */
using Footprints.Payload;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Footprints.Core.Surveys.ViewModels
{
    public class SectionListViewModel:ReactiveObject
    {
        Survey _survey;
        public Survey Survey
        {
            get
            {
                return _survey;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _survey, value);
            }
        }
        public Guid SurveyVersionId { get; set; }

        public ReactiveList<SectionViewModel> Sections { get; set; }
        public ReactiveCommand<object, object> OpenSection { get; set; }
        public ReactiveCommand<object, object> AddSection { get; set; }
        public ReactiveCommand<object, object> EditSection { get; set; }
        public ReactiveCommand<object, object> DeleteSection { get; set; }
        public SectionListViewModel()
        {
            // Item change tracking lets subscribers see property changes on rows, such as IsDirty,
            // and not just additions and removals.
            Sections = new ReactiveList<SectionViewModel>()
            {
                ChangeTrackingEnabled = true
            };
            OpenSection = ReactiveCommand.Create<object, object>(p => p);
            AddSection = ReactiveCommand.Create<object, object>(p => p);
            EditSection = ReactiveCommand.Create<object, object>(p => p);
            DeleteSection = ReactiveCommand.Create<object, object>(p => p);


            AddSection.Subscribe(x =>
            {
                var obj = x as Section;
                if (obj != null)
                {
                    Sections.Add(new SectionViewModel(obj));
                }
            });
            // The parameter must be a boxed Guid. The first row whose Section.Id matches is
            // removed, and an unknown id is ignored.
            DeleteSection.Subscribe(x =>
            {
                Guid sectionId = (Guid)x;
                var found = Sections.FirstOrDefault(m => m.Section.Id == sectionId);
                if (found != null)
                {
                    Sections.Remove(found);
                }
            });
            // Only Name is copied onto the existing Section object. The row is then replaced at
            // the same index with a new wrapper, so the list reports a replacement and the new
            // wrapper starts with IsDirty false.
            EditSection.Subscribe(x =>
            {
                var obj = x as Section;
                if (obj != null)
                {
                    var found = Sections.FirstOrDefault(m => m.Section.Id == obj.Id);
                    if (found != null)
                    {
                        int index = Sections.IndexOf(found);
                        var sec = found.Section;
                        sec.Name = obj.Name;
                        Sections[index] = new SectionViewModel(sec);
                    }
                }
            });
        }

        /// <summary>
        /// Clear runs outside the suppression block and so notifies on its own. The added rows are
        /// announced by the single Reset.
        /// </summary>
        public void Load(List<Section> sections)
        {
            Sections.Clear();
            using (Sections.SuppressChangeNotifications())
            {
                Sections.AddRange(sections.Select(x => new SectionViewModel(x)));
            }
            Sections.Reset();
        }
    }
    public class SectionViewModel:ReactiveObject
    {
        bool _isDirty;
        public Section Section { get; set; }
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isDirty, value);
            }
        }
        public SectionViewModel()
        {

        }
        public SectionViewModel(Section section)
        {
            Section = section;
        }
    }
}
