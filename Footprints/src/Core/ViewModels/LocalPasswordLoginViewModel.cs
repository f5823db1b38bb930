using Footprints.Core.API;
using Footprints.Core.Services;
using Footprints.Payload.REST;
using ReactiveUI;
using System;
using System.Reactive;

namespace Footprints.Core.ViewModels
{
    /// <summary>
    /// ViewModel for the login view using the local password
    /// </summary>
    public class LocalPasswordLoginViewModel : ReactiveObject
    {
        private string _pin;

        /// <summary>
        /// The attempted pin
        /// </summary>
        public String Pin
        {
            get { return _pin; }
            set { this.RaiseAndSetIfChanged(ref _pin, value); }
        }

        /// <summary>
        /// Command to log in using the pin
        /// </summary>
        public ReactiveCommand<object, Unit> LoginAsync { get; set; }

        /// <summary>
        /// Action on login attempt
        /// </summary>
        public Action<bool> OnLoginAttempt { get; set; }

        /// <summary>
        /// Command for forgotten pin
        /// </summary>
        public ReactiveCommand<object, object> ForgotPin { get; set; }

        /// <summary>
        /// Action when the user is authenticated using this wizard
        /// </summary>
        public Action<User> OnUserLocalAuthenticated { get; set; }

        /// <summary>
        /// Create this instance of the view model
        /// With the required services
        /// </summary>
        /// <param name="localPassword"></param>
        /// <param name="registry"></param>
        public LocalPasswordLoginViewModel(LocalPassword localPassword, UserRegistry registry)
        {
            ForgotPin = ReactiveCommand.Create<object, object>(p => p);
            LoginAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ =>
            {
                // Pin may still be null or empty if nothing was entered; the check is passed
                // through as is.
                var isMatch = await localPassword.IsMatchAsync(Pin);
                if (isMatch)
                {
                    // Looked up only after a match, so a wrong PIN never touches the user
                    // registry.
                    var currentUser = await registry.GetCurrentUserAsync();
                    // Reported before the user is handed over, so OnLoginAttempt observers see
                    // success first. A match with no stored user reports success but never raises
                    // OnUserLocalAuthenticated.
                    OnLoginAttempt?.Invoke(isMatch);
                    if (currentUser.IsFound)
                        OnUserLocalAuthenticated?.Invoke(currentUser.Item);
                }
                else
                {
                    // Failure is reported through the same callback with false; no attempt count
                    // or lockout is kept here.
                    OnLoginAttempt?.Invoke(isMatch);
                }
                return Unit.Default;
            });
        }
    }
}
