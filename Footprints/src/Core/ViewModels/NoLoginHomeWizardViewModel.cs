/*
 * Exposes two pass-through commands for the no-login wizard screen; each returns its parameter
 * unchanged, leaving any response to whoever observes the command.
 */
using System.Reactive.Linq;
using ReactiveUI;

namespace Footprints.Core.ViewModels
{
    public class NoLoginHomeWizardViewModel : ReactiveObject
    {    
        public ReactiveCommand<object, object> ExplorePublicData { get; set; }
        public ReactiveCommand<object, object> RequestAnAccount { get; set; }

        public NoLoginHomeWizardViewModel()
        {
            ExplorePublicData = ReactiveCommand.Create<object, object>(p => p);
            RequestAnAccount = ReactiveCommand.Create<object, object>(p => p);
        }
    }
}
