/*
 * Fills a list of note summaries from the user's NoteRegistry collection for display. LoadAsync
 * replaces the whole list with one summary per note, holding the title and media counts computed
 * at load time. NewNote returns its parameter unchanged, so subscribers receive the value the view
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Footprints.Payload;
using System.Reactive;

namespace Footprints.Core.Notes.ViewModels
{
    public class NoteListViewModel : ReactiveObject
    {
        public ReactiveList<NoteSummaryViewModel> Notes { get; set;}
        public ReactiveCommand<object, object> NewNote { get; set; }

        NoteRegistry _registry;

        public NoteListViewModel (NoteRegistry registry)
        {
            // An identity command: its output is the parameter passed to Execute.
            this.NewNote = ReactiveCommand.Create<object, object>(p => p);

            Notes = new ReactiveList<NoteSummaryViewModel>();
            _registry = registry;
        }
        
        public async Task LoadAsync() {
            // Loading also creates and stores an empty collection when the user has none yet.
            var projects = await _registry.GetCollectionAsync ();
            
            // Clear runs outside suppression and raises its own notification before the rebuild.
            this.Notes.Clear ();
            using (this.Notes.SuppressChangeNotifications ()) 
            {
                // Adding under suppression avoids one change event per note.
                this.Notes.AddRange (projects.Notes.Select(x => new NoteSummaryViewModel
                    {
                        Id = x.Id,
                        Title = x.Title,
                        ImageCount = x.Images.Count(),
                        AudioCount = x.Audios.Count(),
                        VideoCount = x.Videos.Count(),
                        FileCount = x.Files.Count(),
                    }));
            }
            // Reset then raises a single notification so bound views reload the whole list once.
            this.Notes.Reset ();
        }
    }

    /// <summary>
    /// Holds one note's id, title and counts of images, audio, video and files; these values do not
    /// track later changes to the note.
    /// </summary>
    public class NoteSummaryViewModel : ReactiveObject
    {
        /// <summary>
        /// new Guid() is Guid.Empty until Id is set.
        /// </summary>
        Guid _id = new Guid();
        public Guid Id
        {
            get { return _id; }
            set { this.RaiseAndSetIfChanged(ref _id, value); }
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { this.RaiseAndSetIfChanged(ref _title, value); }
        }

        int _imageCount;
        public int ImageCount
        {
            get { return _imageCount; }
            set { this.RaiseAndSetIfChanged(ref _imageCount, value); }
        }

        int _audioCount;
        public int AudioCount
        {
            get { return _audioCount; }
            set { this.RaiseAndSetIfChanged(ref _audioCount, value); }
        }

        int _videoCount;
        public int VideoCount
        {
            get { return _videoCount; }
            set { this.RaiseAndSetIfChanged(ref _videoCount, value); }
        }

        int _fielCount;
        public int FileCount
        {
            get { return _fielCount; }
            set { this.RaiseAndSetIfChanged(ref _fielCount, value); }
        }

    }
}
