using Footprints.Core.API;
using Footprints.Core.Services;
using Footprints.Payload.REST;
using ReactiveUI;
using System.Threading.Tasks;

namespace Footprints.Core.ViewModels
{
    /// <summary>
    /// Data representation of the first time login confirmation view
    /// </summary>
    public class FirstTimeLoginConfirmationViewData : ReactiveObject
    {
        /// <summary>
        /// Answer of the user
        /// </summary>
        public class AskPreference
        {
            /// <summary>
            /// Question asking if the user want to join the participation community
            /// </summary>
            public bool IsJoinPartOfResearchCommunity { get; set; }
        }
        private string _loginConfirmation;
        /// <summary>
        /// The login confirmation message
        /// </summary>
        public string LoginConfirmation
        {
            get { return _loginConfirmation; }
            set { this.RaiseAndSetIfChanged(ref _loginConfirmation, value); }
        }

        private string _pinInformation;
        /// <summary>
        /// Holds the PIN information text despite its generic name; callers bind to it as Property.
        /// </summary>
        public string Property
        {
            get { return _pinInformation; }
            set { this.RaiseAndSetIfChanged(ref _pinInformation, value); }
        }

        private string _askIfJoinResearchCommunity;
        /// <summary>
        /// The question asking the user to join the research community
        /// </summary>
        public string AskIfJoinResearchCommunity
        {
            get { return _askIfJoinResearchCommunity; }
            set { this.RaiseAndSetIfChanged(ref _askIfJoinResearchCommunity, value); }
        }

        private string _askIfJoinResearchCommunityFootnote;
        /// <summary>
        /// The question asking the user to join the research community footnote
        /// </summary>
        public string AskIfJoinResearchCommunityFootnote
        {
            get { return _askIfJoinResearchCommunityFootnote; }
            set { this.RaiseAndSetIfChanged(ref _askIfJoinResearchCommunityFootnote, value); }
        }

        /// <summary>
        /// Command to accomplish "continue"
        /// </summary>
        public ReactiveCommand<object, object> Continue { get; set; }

        /// <summary>
        /// May be null; UpdateUserAccountAsync then does nothing.
        /// </summary>
        private UserInfo _currentUser;

        /// <summary>
        /// Create this instance of the viewdata
        /// </summary>
        /// <param name="currentUser"></param>
        public FirstTimeLoginConfirmationViewData(UserInfo currentUser)
        {
            // Stored as given and read only when the account is updated.
            _currentUser = currentUser;
            // No handler; subscribers decide what continuing does, including whether to call
            // UpdateUserAccountAsync.
            Continue = ReactiveCommand.Create<object, object>(p => p);
        }

        /// <summary>
        /// Update the user account
        /// </summary>
        /// <param name="isPartOfCommunity"></param>
        /// <returns></returns>
        public async Task UpdateUserAccountAsync(bool isPartOfCommunity)
        {
            // A new API client is built on every call, before the null check.
            var api = new IdentityAPI();
            // Without a user there is no id or session, so the call silently skips the server
            // update and completes normally.
            if (_currentUser == null) return;
            // Sends the user's choice of joining the research community, keyed by the current
            // user's id.
            var param = new UpdateUserCommunityFlag()
            {
                Id = _currentUser.User.Id, BePartOfCommuity = isPartOfCommunity
            };
            // The session id authorizes the change; exceptions from the call propagate to the
            // caller.
            await api.SetCommunityFlagAsync(param, _currentUser.User.SessionId);
        }
    }
}
