/*
 * Shows the list of pending offline actions held by PendingActionRegistry through an
 * ActionListViewModel, and lets the user refresh them, remove one, or remove all. OnCreate first
 * loads the view model and binds a snapshot of its actions to the ListView. It then subscribes to
 * the view model's completion and message streams, so that refresh and delete-all, which are
 * started from the menu without being awaited, hide the loading indicator and rebind the list when
 * they finish. Tapping a row opens an action sheet whose remove option asks for confirmation,
 * deletes that action from the registry, and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;

using Splat;
using Acr.UserDialogs;

using Footprints.Core.Offline;
using Footprints.Core.ViewModels;
using Footprints.Android.Adapters;

namespace Footprints.Android
{
	[Activity (ScreenOrientation=ScreenOrientation.Portrait)]	
	public class ActionListActivity : ReactiveActionBarActivity<ActionListViewModel>
	{
		/// <summary>
		/// Both fields are resolved from the Splat locator in the constructor; _dialog is set to
		/// null in OnDestroy, so every later use goes through ?. and is skipped once the activity
		/// is gone.
		/// </summary>
		PendingActionRegistry _registry;
		IUserDialogs _dialog;

		public ActionListActivity()
		{
			_registry = Locator.Current.GetService<PendingActionRegistry>();
			_dialog = Locator.Current.GetService<IUserDialogs>();
		}

		/// <summary>
		/// Because this is async void, Android regains control at the first await; the
		/// subscriptions below are only set up once the first LoadAsync has finished.
		/// </summary>
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			this.SetContentView(Resource.Layout.ActionListLayout);
			this.WireUpControls();
			this.SetSupportActionBar(Toolbar);
			this.SupportActionBar.Title = this.GetString(Resource.String.audits);
			
			// The Up arrow is only shown when the intent says the screen was opened from
			// HomeActivity; pressing it is handled as Finish in OnOptionsItemSelected.
			if (Navigation.IsFrom (this.Intent, "HomeActivity")) {
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				SupportActionBar.SetDisplayShowHomeEnabled(true);
			}				

			ViewModel = new ActionListViewModel (_registry);
			await ViewModel.LoadAsync ();

			LoadActions ();

			// Where(x => x) drops false signals, so only a completed refresh hides the spinner
			// shown by the refresh menu item and rebinds the list.
			ViewModel.OnRefreshDone.Where (x => x)
				.Subscribe (async x => {
					_dialog?.HideLoading ();
					await ViewModel.LoadAsync ();
					LoadActions ();
				});

			ViewModel.OnDeleteAllDone.Where (x => x)
				.Subscribe (async x => {
					_dialog?.HideLoading ();
					await ViewModel.LoadAsync ();
					LoadActions ();
				});

			// Null messages are filtered out here and empty strings are ignored below, so only a
			// non-empty message closes the spinner and shows an error alert.
			ViewModel.OnRefreshMessage.Where (x => x != null)
				.Subscribe (x => {
					if (x != "")
					{
						_dialog?.HideLoading ();
						_dialog?.Alert (x, base.GetString (Resource.String.error));
					}
				});
		}			

		protected override void OnDestroy ()
		{
			// Hides any spinner still showing, then clears the field so callbacks that arrive
			// later do nothing.
			if (_dialog != null) {
				_dialog?.HideLoading ();
				_dialog = null;
			}

			base.OnDestroy ();
		}
		
		void LoadActions()
		{
			// ToList takes a fixed copy, so the adapter does not follow later changes to Actions;
			// LoadActions must be called again after every reload.
			var actions = ViewModel.Actions.CreateDerivedCollection (x => x).ToList ();
			List.Adapter = new ActionListAdapter (this, actions);

			// Removing before adding keeps exactly one handler attached, however many times
			// LoadActions runs.
			List.ItemClick -= List_ItemClick;
			List.ItemClick += List_ItemClick;
		}

		void List_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// The adapter's snapshot can be older than Actions, so a tap on a position past the
			// current count is ignored.
			if (e.Position >= this.ViewModel.Actions.Count)
				return;
			
			var item = ViewModel.Actions [e.Position];
			_dialog?.ActionSheet (ConfigureDialog (item.Id));
		}				

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			this.MenuInflater.Inflate (Resource.Menu.SurveyListMenu, menu);
			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == Resource.Id.refresh) {
				_dialog?.ShowLoading (GetString (Resource.String.loading));
				// RefreshAsync is not awaited; the spinner is closed by the OnRefreshDone or
				// OnRefreshMessage subscriptions.
				ViewModel.RefreshAsync ();
			}
			else if(item.ItemId == Resource.Id.deleteAll) {
				ShowDeleteDialog ();
			}
			else if (item.ItemId == global::Android.Resource.Id.Home) {
				this.Finish ();
			}

			return base.OnOptionsItemSelected (item);
		}	

		/// <summary>
		/// Builds an action sheet with a cancel button and one remove option; actionId is captured
		/// by the closures, so confirming removes the action that was tapped.
		/// </summary>
		ActionSheetConfig ConfigureDialog(Guid actionId)
		{
			var config = new ActionSheetConfig ();
			config.SetCancel (this.GetString (Resource.String.dlgBtnCancel));

			var removeOption = new ActionSheetOption (this.GetString (Resource.String.dlgBtnRemove),
				() => {
					var confirmDialog = new ConfirmConfig {
						Title = GetString (Resource.String.dlgTitleConfirm),
						Message = GetString (Resource.String.dlgMsgRemoveAudit),
						OkText = GetString (Resource.String.dlgBtnRemove),
						CancelText = GetString (Resource.String.dlgBtnCancel),
						OnConfirm = async y => {
							// y is true only when the user picked the OK button; cancel leaves the
							// registry unchanged.
							if (y) {
								await _registry.RemoveAsync(actionId);

								await ViewModel.LoadAsync ();
								LoadActions();

								// The success toast stays for 3 * 1000 = 3000 milliseconds.
								_dialog?.ShowSuccess("Action removed", 3 * 1000);
							}
						}
					};

					_dialog?.Confirm (confirmDialog);
				});

			config.Options.Add (removeOption);
			return config;
		}

		void ShowDeleteDialog()
		{
			var confirmDialog = new ConfirmConfig {
				Title = GetString (Resource.String.dlgTitlRemoveAll),
				Message = GetString (Resource.String.dlgMsgRemoveAllAudits),
				OkText = GetString (Resource.String.dlgBtnRemoveAll),
				CancelText = GetString (Resource.String.dlgBtnCancel),
				OnConfirm = y => {
					if (y) {
						_dialog?.ShowLoading (GetString (Resource.String.loading));
						// DeleteAllAsync is not awaited; OnDeleteAllDone closes the spinner and
						// rebinds the list once it reports true.
						ViewModel.DeleteAllAsync ();
					}
				}
			};

			_dialog?.Confirm (confirmDialog);
		}

		/// <summary>
		/// Toolbar and List are filled by WireUpControls, which matches property names to view ids
		/// in ActionListLayout.
		/// </summary>
		global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }			
		ListView List { get; set; }
	}
}
