/*
 * Backs a single-note edit form over a NoteRegistry. LoadAsync sets Note, either fetched by id or
 * new, and the Save and Delete commands pass it to the registry. Their outcomes go out as true or
 * false through OnNoteSaved and OnNoteDeleted, so the view learns of failures without exceptions.
 * SaveNote saves directly and raises no signal.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using Footprints.Payload;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Footprints.Core.Notes.ViewModels
{
    public class NoteFormViewModel : ReactiveObject
    {
        public ReactiveCommand<object, Unit> SaveAsync { get; set;}
        public ReactiveCommand<object, Unit> DeleteAsync { get; set; }

        private Note _note;
        public Note Note 
        {
            get { return _note; }
            set { this.RaiseAndSetIfChanged(ref _note, value); }
        }

        NoteRegistry _registry { get; set; }

        Subject<bool> _onNoteSaved;
        public IObservable<bool> OnNoteSaved
        {   
            get { return _onNoteSaved; }
        }
        Subject<bool> _onNoteDeleted;
        public IObservable<bool> OnNoteDeleted
        {   
            get { return _onNoteDeleted; }
        }

        public NoteFormViewModel (NoteRegistry registry)
        {
            _registry = registry;
            // The lambda reads _onNoteSaved only when the command runs, after the constructor has
            // created the subjects below.
            SaveAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ => 
            {
                var res = await _registry.SaveNewOrUpdateAsync (this.Note);
                if (res.IsTrue) {
                    // Subscribers are notified before the returned Id is copied onto Note.
                    this._onNoteSaved.OnNext (true);
                    this.Note.Id = res.Value.Id;
                }
                else {
                    this._onNoteSaved.OnNext (false);
                }                
                return Unit.Default;
            });
            DeleteAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ => 
            {
                // Deletes by the current Note's Id, so LoadAsync must have set Note first.
                var res = await _registry.DeleteAsync (this.Note.Id);
                if (res.IsTrue) {
                    this._onNoteDeleted.OnNext (true);
                }
                else {
                    this._onNoteDeleted.OnNext (false);
                }                
                return Unit.Default;
            });

            _onNoteSaved = new Subject<bool>();
            _onNoteDeleted = new Subject<bool>();
        }

        public async Task LoadAsync (Guid? noteId = null)
        {
            if (noteId != null) 
            {
                var res = await _registry.GetNoteAsync (noteId.Value);
                // When the id is not found, Note keeps whatever value it had before.
                if (res.IsFound) {
                    this.Note = res.Item;
                }                
            }
            else {
                // A null id means creating a note; its Id comes from the registry after the first
                // save.
                this.Note = new Note ();
            }
        }

        public async Task<Result<Note>> SaveNote() {
            return await _registry.SaveNewOrUpdateAsync (this.Note);
        }

    }
}
