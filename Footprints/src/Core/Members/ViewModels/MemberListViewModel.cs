/*
 * Declares two view models: an empty member list and a profile exposing one observable User.
 */
using ReactiveUI;
using Footprints.Payload.REST;
using Splat;

namespace Footprints.Core.Members.ViewModels
{
    public class MemberListViewModel : ReactiveObject
    {
        public MemberListViewModel ()
        {
        }
    }

    public class ProfileViewModel : ReactiveObject
    {
        User _user;
        public User User 
        {
            get { return _user; }
            // Notifies observers only when the new reference differs from the current one.
            set { this.RaiseAndSetIfChanged (ref _user, value); }
        }
    }
}
