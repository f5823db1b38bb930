/*
 * Holds the editable fields of a project form, each raising change notifications for binding; Id
 * stays null until ProjectFormViewModel copies in the id of the saved project.
 */
using System;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
    public class ProjectViewModel : ReactiveObject
    {
        Guid? _id;
        public Guid? Id
        {
            get { return _id; }
            set { this.RaiseAndSetIfChanged(ref _id, value); }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { this.RaiseAndSetIfChanged(ref _name, value); }
        }

        string _description;
        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }
    }
}
