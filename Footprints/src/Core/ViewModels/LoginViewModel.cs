/*
 * Drives the email-and-password login screen: NormalLoginAsync sends the credentials to the
 * identity API and maps the reply status to a message from MessageTable. On success it stores the
 * user as current and stores the Pin as the local password. It then runs
 * OnUserRemoteAuthenticated, and only after that sets OnLoginDone to true. Results are reported
 * through the bindable OnLoginDone and OnLoginMessage properties rather than through the command
 * output. MessageTable must be set and hold the four MSG_ keys, or the lookup throws and the catch
 * shows the exception message instead.
 */
using System;
using Footprints.Core.API;
using Footprints.Payload.REST;
using ReactiveUI;
using System.Reactive;
using Footprints.Payload;
using System.Collections.Generic;
using Footprints.Core.Services;
using System.Reactive.Linq;

namespace Footprints.Core.ViewModels
{
    public class LoginViewModel :ReactiveObject
    {
        /// <summary>
        /// Keys into MessageTable rather than display text; the table supplies what the user sees.
        /// </summary>
        public const string MSG_ACCOUNT_DISABLED = "AccountDisabled";
        public const string MSG_CANNOT_FIND_ACCOUNT = "CannotFindAccount";
        public const string MSG_TOO_MANY_FAILED_LOGIN = "TooManyFailedLogin";
        public const string MSG_UNKNOWN_ERROR = "UnknownError";

        private string _email;
        private string _password;
        private string _pin;
        private string _confirmedPin;
        private IdentityAPI _identityAPI;
        private LocalPassword _localPassword;
        public string Email
        {
            get { return _email; }
            set { this.RaiseAndSetIfChanged(ref _email, value); }
        }

        public string Password
        {
            get { return _password; }
            set { this.RaiseAndSetIfChanged(ref _password, value); }
        }
        public string Pin
        {
            get { return _pin; }
            set { this.RaiseAndSetIfChanged(ref _pin, value); }
        }
        public string ConfirmedPin
        {
            get { return _confirmedPin; }
            set { this.RaiseAndSetIfChanged(ref _confirmedPin, value); }
        }

        public ReactiveCommand<object, Unit> NormalLoginAsync { get; set; }
        public ReactiveCommand<object, object> RequestAnAccount { get; set; }
        public ReactiveCommand<object, object> ContinueWithoutLogin { get; set; }
        /// <summary>
        /// Receives the authenticated user and the session id from the reply.
        /// </summary>
        public Action<User,string> OnUserRemoteAuthenticated { get; set; }

        public Dictionary<string, string> MessageTable { get; set; }

        public LoginViewModel(Core.Services.UserService userService, 
			LocalPassword localPassword) 
		{

			// userService is not kept in a field; this closure captures it. The command's own
			// result is always Unit.Default.
			NormalLoginAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ => {

				bool result = false;
				var login = new Login
				{
					Email = Email,
					UnencryptedPassword = Password
				};

				try
				{
					// Cleared first so a message from a previous attempt does not stay visible
					// during this one.
					OnLoginMessage = "";

					Login.Reply reply = await _identityAPI.AuthenticateAsync(login);

					// A null reply counts as an unknown error and skips the status switch.
					if (reply == null)
					{
						OnLoginMessage = MessageTable[MSG_UNKNOWN_ERROR];
						OnLoginDone = false;
                        return Unit.Default;
					}

					switch (reply.Status)
					{
						case AuthenticationResult.OK:
							var user = reply.User;
							if (user != null)
							{
								await userService.SetCurrentUser(user);
								// The Pin bound to this view model becomes the stored local
								// password.
								await _localPassword.StoreAsync(Pin);
                                //has be called before setting OnLoginDone to true for Android webview component to work
								OnUserRemoteAuthenticated?.Invoke(user, reply.UserSessionId);
                                result = true;
							}
							else
							{
								OnLoginMessage = MessageTable[MSG_UNKNOWN_ERROR];
								result = false;
							}
							break;
						case AuthenticationResult.AccountNotFound:
							OnLoginMessage = MessageTable[MSG_CANNOT_FIND_ACCOUNT];
							result = false;
							break;
						case AuthenticationResult.AccountDisabled:
							OnLoginMessage = MessageTable[MSG_ACCOUNT_DISABLED];
							result = false;
							break;
						case AuthenticationResult.TooManyFailedLogin:
							OnLoginMessage = MessageTable[MSG_TOO_MANY_FAILED_LOGIN];
							result = false;
							break;
						default:
							OnLoginMessage = MessageTable[MSG_UNKNOWN_ERROR];
							result = false;
							break;
					}

					// Set once per attempt after the switch; because RaiseAndSetIfChanged skips
					// equal values, a second failed attempt raises no change when the value is
					// already false.
					OnLoginDone = result;


				}
				catch (Exception ex)
				{
					// Network errors and lookup failures, such as a missing MessageTable key, show
					// the raw exception message.
					OnLoginMessage = "The following error happened : " + ex.Message;
					OnLoginDone = false;
				}

				return Unit.Default;
			});

			// These commands hold no logic of their own and return whatever parameter they were
			// executed with.
			RequestAnAccount = ReactiveCommand.Create<object, object>(p => p);
            ContinueWithoutLogin = ReactiveCommand.Create<object, object>(p => p);

            // The login command reads _identityAPI only when it executes, so assigning it after
            // creating the command is enough.
            _identityAPI = new IdentityAPI();
            _localPassword = localPassword;
        }

        /// <summary>
        /// Blocks on the asynchronous existence check and returns its result.
        /// </summary>
        public bool IsLocalPasswordExist
        {
            get
            {
                return _localPassword.ExistsAsync().Result;
            }
        }


        private bool _onLoginDone;
        public bool OnLoginDone
        {
            get { return _onLoginDone; }
            set { this.RaiseAndSetIfChanged(ref _onLoginDone, value); }
        }
        private string _loginMessage;
        public string OnLoginMessage
        {
            get { return _loginMessage; }
            set { this.RaiseAndSetIfChanged(ref _loginMessage, value); }
        }
    }
}
