using ReactiveUI;
using Splat;
using System;
using System.Reactive;

namespace Footprints.Core.ViewModels
{
    /// <summary>
    /// ViewModel for the home wizard.
    /// It will contain all of the general informations about the user.
    /// </summary>
    public class HomeWizardViewModel : ReactiveObject
    {
        private bool _isFirstTimeUser;
        private bool _showWizard;
        private bool _isConductSurvey;
        private bool _connectToExistingProjects;
        private bool _manageNotes;
        private bool _downloadLocations;
        private bool _viewResearchCommunity;
        private bool _outdatedSurveys;
        private bool _currentCountry;
        private bool _feedback;

        /// <summary>
        /// Is the user is a first time user?
        /// </summary>
        public bool IsFirstTimeUser
        {
            get { return _isFirstTimeUser; }
            set { this.RaiseAndSetIfChanged(ref _isFirstTimeUser, value); }
        }

        /// <summary>
        /// Should the wizard be shown?
        /// </summary>
        public bool ShowWizard
        {
            get { return _showWizard; }
            set { this.RaiseAndSetIfChanged(ref _showWizard, value); }
        }

        /// <summary>
        /// Should we show the conduct survey icon?
        /// </summary>
        public bool IsConductSurvey
        {
            get { return _isConductSurvey; }
            set { this.RaiseAndSetIfChanged(ref _isConductSurvey, value); }
        }

        /// <summary>
        /// Should we show the manage tasks icon?
        /// </summary>
        public bool IsManageTasks
        {
            get { return _connectToExistingProjects; }
            set { this.RaiseAndSetIfChanged(ref _connectToExistingProjects, value); }
        }

        /// <summary>
        /// Should we show the manage notes icon?
        /// </summary>
        public bool IsManageNotes
        {
            get { return _manageNotes; }
            set { this.RaiseAndSetIfChanged(ref _manageNotes, value); }
        }

        /// <summary>
        /// Should we show the download location icon?
        /// </summary>
        public bool IsDownloadLocations
        {
            get { return _downloadLocations; }
            set { this.RaiseAndSetIfChanged(ref _downloadLocations, value); }
        }

        /// <summary>
        /// Should we show the view the public footprints icon? (The research community)
        /// </summary>
        public bool IsViewResearchCommunity
        {
            get { return _viewResearchCommunity; }
            set { this.RaiseAndSetIfChanged(ref _viewResearchCommunity, value); }
        }

        /// <summary>
        /// Should we show the outdated survey icon?
        /// </summary>
        public bool IsOutdatedSurveys
        {
            get { return _outdatedSurveys; }
            set { this.RaiseAndSetIfChanged(ref _outdatedSurveys, value); }
        }

        /// <summary>
        /// Should we show the change country icon?
        /// </summary>
        public bool IsCurrentCountry
        {
            get { return _currentCountry; }
            set { this.RaiseAndSetIfChanged(ref _currentCountry, value); }
        }

        /// <summary>
        /// Should we show the feedback icon?
        /// </summary>
        public bool IsFeedback
        {
            get { return _feedback; }
            set { this.RaiseAndSetIfChanged(ref _feedback, value); }
        }

        /// <summary>
        /// The command initiated to create a project
        /// </summary>
        public ReactiveCommand<object, object> CreateAProject { get; set; }

        /// <summary>
        /// The command initiated to view public data
        /// </summary>
        public ReactiveCommand<object, object> ViewPublicData { get; set; }

        /// <summary>
        /// The command initiated to open tasks
        /// </summary>
        public ReactiveCommand<object, object> OpenTasks { get; set; }

        /// <summary>
        /// The command initiated to download the locations
        /// </summary>
        public ReactiveCommand<object, object> DownloadLocations { get; set; }

        /// <summary>
        /// The command initialized to going to the view research community page
        /// </summary>
        public ReactiveCommand<object, object> ViewResearchCommunity { get; set; }

        /// <summary>
        /// The command initialized to go to the input data section
        /// </summary>
        public ReactiveCommand<object, object> InputData { get; set; }

        /// <summary>
        /// The command initialized to go to the create a note section
        /// </summary>
        public ReactiveCommand<object, object> CreateNote { get; set; }

        /// <summary>
        /// The command initialized to going to the display survey result page
        /// </summary>
        public ReactiveCommand<object, object> DisplaySurveys { get; set; }

        /// <summary>
        /// The command initialized to change the country
        /// </summary>
        public ReactiveCommand<object, object> ChangeCountry { get; set; }

        /// <summary>
        /// Create this instance of the view model
        /// Initialize also all of the reactive commands
        /// </summary>
        public HomeWizardViewModel()
        {
            // Keeps ShowWizard following IsFirstTimeUser: every change to IsFirstTimeUser, and its
            // initial value on subscribe, overwrites ShowWizard. Setting ShowWizard directly lasts
            // only until IsFirstTimeUser next changes.
            this.WhenAnyValue(x => x.IsFirstTimeUser).Subscribe(x => { ShowWizard = x; });
            // All navigation commands are plain commands with no handler or can-execute condition;
            // the view subscribes to them to move to each section.
            CreateAProject = ReactiveCommand.Create<object, object>(p => p);
            ViewPublicData = ReactiveCommand.Create<object, object>(p => p);
            OpenTasks = ReactiveCommand.Create<object, object>(p => p);
            DownloadLocations = ReactiveCommand.Create<object, object>(p => p);
            ViewResearchCommunity = ReactiveCommand.Create<object, object>(p => p);
            InputData = ReactiveCommand.Create<object, object>(p => p);
            CreateNote = ReactiveCommand.Create<object, object>(p => p);
            DisplaySurveys = ReactiveCommand.Create<object, object>(p => p);
            ChangeCountry = ReactiveCommand.Create<object, object>(p => p);
        }

        /// <summary>
        /// Initialize this viewmodel
        /// </summary>
        /// <param name="vm"></param>
        public static void Init(HomeWizardViewModel vm)
        {
            // Turns on every shortcut icon; none is enabled until Init runs, since all flags
            // default to false. IsFirstTimeUser and ShowWizard are left unchanged here.
            vm.IsConductSurvey = true;
            // Backed by a field named for connecting to existing projects, but exposed as the
            // manage tasks flag.
            vm.IsManageTasks = true;
            vm.IsDownloadLocations = true;
            vm.IsViewResearchCommunity = true;
            vm.IsOutdatedSurveys = true;
            vm.IsManageNotes = true;
            vm.IsCurrentCountry = true;
            vm.IsFeedback = true;
        }
    }
}
