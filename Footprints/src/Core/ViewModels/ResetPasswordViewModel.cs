using Footprints.Core.API;
using Footprints.Payload.REST;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Footprints.Core.ViewModels
{
    /// <summary>
    /// ViewModel for resetting the password of the user
    /// </summary>
    public class ResetPasswordViewModel : ReactiveObject
    {
        /// <summary>
        /// Key used to retrieve the message when we cannot find the account 
        /// </summary>
        public const string MSG_CANNOT_FIND_ACCOUNT = "CannotFindAccount";
        /// <summary>
        /// Key used to retrieve the message when a unknown error happen.
        /// </summary>
        public const string MSG_UNKNOWN_ERROR = "UnknownError";

        private string _email;

        /// <summary>
        /// The email of the user
        /// </summary>
        public string Email
        {
            get { return _email; }
            set { this.RaiseAndSetIfChanged(ref _email, value); }
        }

        /// <summary>
        /// Command to reset the password of the user
        /// </summary>
        public ReactiveCommand<object, Unit> ResetPasswordAsync { get; set; }

        /// <summary>
        /// Create this instance of the view model
        /// </summary>
        public ResetPasswordViewModel()
        {
            ResetPasswordAsync = ReactiveCommand.CreateFromTask<object, Unit>(
                async _ =>
                {
                    // Email is sent as entered, with no format or empty check on this side.
                    var parameter = new ResetPassword() {Email = Email};
                    try
                    {
                        // Clears the previous message first so an earlier error never stays
                        // visible after a new attempt.
                        OnResetPasswordMessage = "";
                        var result = await _identityAPI.ResetPasswordAsync(parameter);

                        // A null result counts as an unknown error, not as success.
                        if (result == null)
                        {
                            // MessageTable must be assigned and hold both keys before the command
                            // runs; a missing table or key throws here and lands in the catch
                            // below.
                            OnResetPasswordMessage = MessageTable[MSG_UNKNOWN_ERROR];
                            OnResetPasswordDone = false;
                            return Unit.Default;
                        }
                        else if (result.Status == PasswordResetResult.OK)
                            OnResetPasswordDone = true;
                        else if (result.Status == PasswordResetResult.AccountNotFound)
                        {
                            OnResetPasswordMessage = MessageTable[MSG_CANNOT_FIND_ACCOUNT];
                            OnResetPasswordDone = false;
                        }
                        else
                        {
                            OnResetPasswordMessage = MessageTable[MSG_UNKNOWN_ERROR];
                            OnResetPasswordDone = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure, including network errors and a missing MessageTable entry,
                        // ends here with the raw exception message and a failed result, so the
                        // command itself never faults.
                        OnResetPasswordMessage = "The following error happened : " + e.Message;
                        OnResetPasswordDone = false;
                    }

                    return Unit.Default;
                }
            );
            // Created after the command but before it can run, since the command body reads the
            // field only when executed.
            _identityAPI = new IdentityAPI();
        }

        /// <summary>
        /// Message table to use to display information about the result
        /// </summary>
        public Dictionary<string, string> MessageTable { get; set; }

        private Footprints.Core.API.IdentityAPI _identityAPI;
        private bool _onResetPasswordDone;
        private string _resetPasswordMessage;

        /// <summary>
        /// Whether the last password reset succeeded
        /// </summary>
        public bool OnResetPasswordDone
        {
            get { return _onResetPasswordDone; }
            set { this.RaiseAndSetIfChanged(ref _onResetPasswordDone, value); }
        }

        /// <summary>
        /// The message describing the result of the last password reset
        /// </summary>
        public string OnResetPasswordMessage
        {
            get { return _resetPasswordMessage; }
            set { this.RaiseAndSetIfChanged(ref _resetPasswordMessage, value); }
        }
    }
}
