/*
 * Holds the text, feature list and consent flag for the splash screen, plus two navigation
 * commands that simply return their parameter. The static Init fills these on a given instance and
 * awaits the consent condition last, so HasSignedConsent holds the condition's result only after
 * Init's task completes.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;

namespace Footprints.Core.ViewModels
{
    public class SplashViewModel : ReactiveObject
    {
        private string _moreAboutMigrantFootprints;
        public string MoreAboutMigrantFootprints
        {
            get { return _moreAboutMigrantFootprints; }
            set { this.RaiseAndSetIfChanged(ref _moreAboutMigrantFootprints, value); }
        }



        private string _disclaimer;

        public string Disclaimer
        {
            get { return _disclaimer; }
            set { this.RaiseAndSetIfChanged(ref _disclaimer, value); }
        }

        private bool _isNeedingToSignConsent;
        public bool HasSignedConsent
        {
            get { return _isNeedingToSignConsent; }
            set { this.RaiseAndSetIfChanged(ref _isNeedingToSignConsent, value); }
        }

        public ReactiveList<string> FeaturesHighlights { get; set; }
        public ReactiveCommand<object, object> NavigateToMainScreen { get; set; }
        public ReactiveCommand<object, object> NavigateToMigrantFootprintsAboutPage { get; set; }

        public SplashViewModel()
        {
            FeaturesHighlights = new ReactiveList<string>();
            NavigateToMainScreen = ReactiveCommand.Create<object, object>(p => p);
            NavigateToMigrantFootprintsAboutPage = ReactiveCommand.Create<object, object>(p => p);
        }

        /// <summary>
        /// The list is never cleared here, so calling Init twice on one instance adds the four
        /// highlights again.
        /// </summary>
        public static async Task Init(SplashViewModel vm, ICondition hasSignedConsent)
        {
        	vm.MoreAboutMigrantFootprints = "More about Footprints";

            // Suppression keeps the four additions from raising one change notification per item.
            using (vm.FeaturesHighlights.SuppressChangeNotifications())
            {
                vm.FeaturesHighlights.Add("Create Survey");
                vm.FeaturesHighlights.Add("Analyze Data");
                vm.FeaturesHighlights.Add("Take Survey");
                vm.FeaturesHighlights.Add("Collaborate");
            }

            // Awaited last, so the text and highlights are already set while the consent check
            // runs.
            vm.HasSignedConsent = await hasSignedConsent.Determine();
        }
    }
}
