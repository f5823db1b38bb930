/*
 * Bootstrap.Register fills the Splat locator with factories for the app's registries and services.
 * Each Register call adds a factory that builds a new object on every GetService, so factories
 * read their inputs when they are resolved, not at registration. The IUserDialogs entry is a lazy
 * singleton. Registries created with MainApplication.CurrentUser.User.Id need a logged-in user
 * before they are resolved. Services that depend on other services look those up through
 * Locator.Current inside their factory, so the order of registration does not matter for them.
 */
using Splat;

using Footprints.Android.Adapters;

using ChatApp = Footprints.ChatServer.Client.ChatApp;
using ServiceContainer = Footprints.ChatServer.Client.Helpers.ServiceContainer;
using IUIThreadDispacher = Footprints.ChatServer.Client.IUIThreadDispacher;
using ILiveConnection = Footprints.ChatServer.ServerClient.Interfaces.ILiveConnection;
using IMessageDialog = Footprints.ChatServer.Client.Helpers.IMessageDialog;

using UIThreadDispacher = Footprints.Android.Messaging.Infrastructure.UIThreadDispacher;
using MessageDialog = Footprints.Android.Messaging.Helpers.MessageDialog;
using ChatDatabase = Footprints.ChatServer.Client.DataLayer.ChatDatabase;

namespace Footprints.Android
{
	public static class Bootstrap
	{
		public static void Register()
		{
			// CurrentMutable is the writable side of the same resolver that Locator.Current reads
			// from.
			var resolver = Locator.CurrentMutable;			

			// The factory dereferences MainApplication.CurrentUser.User without a null check, so
			// resolving AnswerRegistry while CurrentUser is null throws NullReferenceException;
			// the same holds for NoteRegistry, ProjectRegistry, SurveyRegistry, TaskRegistry and
			// QuestionBankRegistry.
			resolver.Register (() => new Footprints.Core.Surveys.AnswerRegistry (Akavache.BlobCache.Secure, Core.Config.Store.AnswerRegistry, MainApplication.CurrentUser.User.Id), 
				typeof(Footprints.Core.Surveys.AnswerRegistry));

			resolver.Register (() => new Footprints.Core.ConditionHasSignedConsent(Akavache.BlobCache.Secure, Core.Config.Store.ConditionHasSignedConsent),
				typeof(Footprints.Core.ConditionHasSignedConsent));

			resolver.Register (() => new CurrentUserInfo (), typeof(Footprints.Core.ICurrentUserInfo));

			resolver.Register (() => new Footprints.Core.LocalPassword (Akavache.BlobCache.Secure, Core.Config.Store.LocalPassword), typeof(Footprints.Core.LocalPassword));

			// RegisterLazySingleton calls UserDialogs.Instance on the first GetService and hands
			// out that same object afterwards.
			resolver.RegisterLazySingleton (() => Acr.UserDialogs.UserDialogs.Instance, typeof(Acr.UserDialogs.IUserDialogs));

			// LookupService receives a fresh LookupRegistry and Sensors from their own factories
			// each time it is created.
			resolver.Register (() => new Footprints.Core.Services.LookupService (Locator.Current.GetService<Footprints.Core.Services.LookupRegistry>(), 
				Locator.Current.GetService<Footprints.Core.Sensors>()), typeof(Footprints.Core.Services.LookupService));
			resolver.Register (() => new Footprints.Core.Services.LocationService (), typeof(Footprints.Core.Services.LocationService));

			resolver.Register (() => new Footprints.Core.Notes.NoteRegistry (Akavache.BlobCache.Secure, Core.Config.Store.NoteRegistry, MainApplication.CurrentUser.User.Id), 
				typeof(Footprints.Core.Notes.NoteRegistry));

			resolver.Register (() => new Footprints.Core.Offline.PendingActionExecutor (Locator.Current.GetService<Footprints.Core.Offline.PendingActionRegistry> ()), 
				typeof(Footprints.Core.Offline.PendingActionExecutor));

			// PendingActionRegistry, Sensors and SurveyRegistry use BlobCache.LocalMachine, while
			// the others use BlobCache.Secure, Akavache's encrypted store.
			resolver.Register(() =>  new Footprints.Core.Offline.PendingActionRegistry(Akavache.BlobCache.LocalMachine, Core.Config.Store.PendingActionRegistry),
				typeof(Footprints.Core.Offline.PendingActionRegistry));

			resolver.Register (() => new Footprints.Core.Projects.ProjectRegistry (Akavache.BlobCache.Secure, Core.Config.Store.ProjectRegistry, MainApplication.CurrentUser.User.Id), 
				typeof(Footprints.Core.Projects.ProjectRegistry));

			resolver.Register(() => new Footprints.Core.Sensors(Akavache.BlobCache.LocalMachine, Core.Config.Store.GpsSensor), 
				typeof(Footprints.Core.Sensors));

			resolver.Register (() => new Footprints.Core.Surveys.SurveyRegistry (Akavache.BlobCache.LocalMachine, Core.Config.Store.SurveyRegistry, MainApplication.CurrentUser.User.Id), 
				typeof(Footprints.Core.Surveys.SurveyRegistry));

			resolver.Register(() => new Footprints.Core.Projects.TaskRegistry(Akavache.BlobCache.Secure, Core.Config.Store.TaskRegistry, MainApplication.CurrentUser.User.Id),
				typeof(Footprints.Core.Projects.TaskRegistry));

			resolver.Register(() => new Footprints.Core.Services.UserRegistry(Akavache.BlobCache.Secure, Core.Config.Store.UserRegistry),
				typeof(Footprints.Core.Services.UserRegistry));

			resolver.Register(() => new Footprints.Core.Services.CommunityRegistry(Akavache.BlobCache.Secure, Core.Config.Store.CommunityRegistry),
				typeof(Footprints.Core.Services.CommunityRegistry));

			resolver.Register(() => new Footprints.Core.Services.ActiveUsersRegistry(Akavache.BlobCache.Secure, Core.Config.Store.ActiveUsersRegistry),
				typeof(Footprints.Core.Services.ActiveUsersRegistry));

			resolver.Register(() => new Footprints.Core.Surveys.CountryRegistry(Akavache.BlobCache.Secure, Core.Config.Store.CountryRegistry),
				typeof(Footprints.Core.Surveys.CountryRegistry));

			resolver.Register(() => new Footprints.Core.Surveys.QuestionBankRegistry(Akavache.BlobCache.Secure, Core.Config.Store.QuestionBankRegistry, MainApplication.CurrentUser.User.Id),
				typeof(Footprints.Core.Surveys.QuestionBankRegistry));

			// Unlike the registries, this factory uses ?. on CurrentUser, so it works without a
			// logged-in user and then passes a null session id.
			resolver.Register (() => new Footprints.Core.Services.UserService (Locator.Current.GetService<Footprints.Core.Services.UserRegistry>(),
				Locator.Current.GetService<Footprints.Core.Services.CommunityRegistry> (),
				Locator.Current.GetService<Footprints.Core.Services.ActiveUsersRegistry> (),
				MainApplication.CurrentUser?.User?.SessionId), 
				typeof(Footprints.Core.Services.UserService));

			resolver.Register(() => new Footprints.Core.Services.LookupRegistry(Akavache.BlobCache.Secure, Core.Config.Store.LookupRegistry),
				typeof(Footprints.Core.Services.LookupRegistry));

			// Splat's resolver returns the most recently registered factory for a type, so these
			// entries are the ones GetService uses for PendingActionRegistry and
			// PendingActionExecutor.
			resolver.Register (() => new Footprints.Core.Offline.PendingActionRegistry (Akavache.BlobCache.LocalMachine, Core.Config.Store.PendingActionRegistry), 
				typeof(Footprints.Core.Offline.PendingActionRegistry));

			resolver.Register (() => new Footprints.Core.Offline.PendingActionExecutor (Locator.Current.GetService<Footprints.Core.Offline.PendingActionRegistry>()), 
				typeof(Footprints.Core.Offline.PendingActionExecutor));

			resolver.Register (() => new Footprints.Core.ErrorRegistry (Akavache.BlobCache.Secure, Core.Config.Store.ErrorRegistry), typeof(Footprints.Core.ErrorRegistry));
		}
	}	
}
