/*
 * Holds the account request form as bindable properties and, when RequestAccountAsync runs, copies
 * them into a Registration and sends it through an IdentityAPI that the constructor creates. The
 * command returns nothing useful. Instead it writes the result to the done flag and the message,
 * whose setters raise change notifications only when a value really changes. The view therefore
 * learns of success or failure by watching those two properties.
 */
using System;
using Footprints.Core.API;
using Footprints.Payload.REST;
using ReactiveUI;
using System.Reactive;

namespace Footprints.Core.ViewModels
{
	/// <summary>
	/// View model for the account request form; the outcome is reported through
	/// OnRequestAccountDone and OnRegistrationMessage.
	/// </summary>
	public class RequestAccountViewModel : ReactiveObject
	{
		private bool _onRequestDone;
		private string _registrationMessage;
		/// <summary>
		/// Assigned after the command is built, which is fine, because the lambda reads this field
		/// only when the command executes, not when it is created.
		/// </summary>
		private IdentityAPI _identityAPI;

		public ReactiveCommand<object, Unit> RequestAccountAsync { get; set; }

		public bool OnRequestAccountDone
		{
			get
			{
				return _onRequestDone;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _onRequestDone, value);
			}
		}


		public string OnRegistrationMessage
		{
			get
			{
				return _registrationMessage;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _registrationMessage, value);
			}
		}


		public RequestAccountViewModel()
		{
			// ReactiveUI keeps a command from executing again while a run is still in progress, so
			// repeated taps cannot send overlapping registration requests.
			RequestAccountAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ =>
			{

				// Built from the current property values before the call; ConfirmPassword is not
				// sent.
				var registration = GetRegistration();

				try
				{
					// Cleared first so a repeated outcome is raised again and ends the loading
					// message.
					OnRegistrationMessage = "";
					OnRequestAccountDone = false;

					Registration.Reply reply = await _identityAPI.RegisterAsync(registration);

					// A null reply throws here and is reported through the catch.
					if (reply.Status == Registration.RegistrationResult.OK)
					{
						// On success the message stays empty after being cleared above, so the
						// view must judge success by this flag alone.
						OnRequestAccountDone = true;
					}
					else
					{
						// The server's message is shown only when registration fails.
						OnRegistrationMessage = reply.Message;
						OnRequestAccountDone = false;

					}
				}
				catch (Exception ex)
				{
					// Any exception thrown while calling RegisterAsync or reading its reply is
					// caught here and gets a fixed prefix. It is never rethrown, so it never
					// surfaces as a command error.
					OnRegistrationMessage = "The following error happened : " + ex.Message;
					OnRequestAccountDone = false;
				}

				return Unit.Default;
			});

			_identityAPI = new IdentityAPI();
		}

		/// <summary>
		/// Copies each field by value at the moment the command runs. Editing the form while the
		/// request is in flight does not change what was sent.
		/// </summary>
		private Registration GetRegistration()
		{
            return new Registration
            {
                Email = Email,
                FirstName = FirstName,
                LastName = LastName,
                Password = Password,
                CountryCode = CountryCode,
                PhoneNumber = PhoneNumber,
                OrganizationId = AssociatedOrganization,
                IntendedUse = IntendedUse,
                Role = Role,
                ResearchPurpose = ResearchPurpose
      		};
		}

		private string _firstName;
		public string FirstName
		{
			get { return _firstName; }
			set { this.RaiseAndSetIfChanged(ref _firstName, value); }
		}

		private string _lastName;
		public string LastName
		{
			get { return _lastName; }
			set { this.RaiseAndSetIfChanged(ref _lastName, value); }
		}

		private string _email;
		public string Email
		{
			get { return _email; }
			set { this.RaiseAndSetIfChanged(ref _email, value); }
		}
		
		private string _password;
		public string Password
		{
			get { return _password; }
			set { this.RaiseAndSetIfChanged(ref _password, value); }
		}
		
		private string _confirmPassword;
		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set { this.RaiseAndSetIfChanged(ref _confirmPassword, value); }
		}

		private string _phoneNumber;
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { this.RaiseAndSetIfChanged(ref _phoneNumber, value); }
		}

		/// <summary>
		/// An int, so an unset organization goes to the server as 0.
		/// </summary>
		private int _organization;
		/// <summary>
		/// Sent to the server as OrganizationId rather than under its own name.
		/// </summary>
		public int AssociatedOrganization
		{
			get { return _organization; }
			set { this.RaiseAndSetIfChanged(ref _organization, value); }
		}

		private string _countryCode;
		public string CountryCode {
			get { return _countryCode; }
            set { this.RaiseAndSetIfChanged(ref _countryCode, value); }
		}

		private string _role;
		public string Role
		{
			get { return _role; }
			set { this.RaiseAndSetIfChanged(ref _role, value); }
		}

		private string _use;
		public string IntendedUse
		{
			get { return _use; }
			set { this.RaiseAndSetIfChanged(ref _use, value); }
		}

		private string _researchPurpose;
		public string ResearchPurpose
		{
			get { return _researchPurpose; }
			set { this.RaiseAndSetIfChanged(ref _researchPurpose, value); }
		}
	}
}
