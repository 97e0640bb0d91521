/*
 * Keeps a stack of panels shown in the main window, with the window's normal face at the bottom,
 * and moves between them through an animator. switchPanel creates a panel by type, pushes it and
 * animates forward. switchBack pops and animates backwards, and arriving at the normal face resets
 * the stack to that face alone. init must run before any switch, since it pushes the normal face
 * and creates the animator. The other methods route license state, sign-in results and
 * social-service auth to the fitting panel, and log screen changes and buy clicks as CEP events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Agent.License;
using Agent.License.Views;
using Agent.Properties;
using ToolboxCommon;
using ToolboxCommon.License;
using ToolboxCommon.Properties;
using Strings = ToolboxCommon.Properties.Strings;

namespace Agent.Views
{
	/// <summary>
	/// Class is responsible for view layouts, initialization and all panels creation.
	/// </summary>
	static internal class ViewsManager
	{
		/// <summary>
		/// The stack stays empty until init pushes the normal face.
		/// </summary>
		static ViewsManager()
		{
			_panels = new PanelsStack<ViewPanel>();
			ReferralProgram.updateState();
		}

		// simple stack is not used due to design issues https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=289586
		internal class PanelsStack<T> : IEnumerable<T> where T : ViewPanel
		{
			/// <summary>
			/// Index 0 is the bottom and the last element is the top; enumeration runs bottom to
			/// top.
			/// </summary>
			List<T> _data = new List<T>();

			internal T top()
			{
				// Throws on an empty stack, as pop does.
				return _data[_data.Count - 1];
			}

			internal T prev()
			{
				// With one panel or none there is nothing to go back to, so callers get null.
				if (_data.Count <= 1)
				{
					return null;
				}

				return _data[_data.Count - 1 - 1];
			}

			internal T pop()
			{
				T curr = _data[_data.Count - 1];
				_data.RemoveAt(_data.Count - 1);
				return curr;
			}

			internal void push(T value)
			{
				_data.Add(value);
			}

            public IEnumerator<T> GetEnumerator()
            {
                return ((IEnumerable<T>)_data).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((List<T>)_data).GetEnumerator();
            }

            internal void clear()
			{
				_data.Clear();
			}

			internal bool remove(T newPanel)
			{
				// Removes only the first occurrence and reports whether one was found.
				return _data.Remove(newPanel);
			}
		}

		internal static void init()
		{
			// The stack is not empty after this, which CurrentPanel and CurrentPanelType rely on.
			_panels.push(App.MainWnd.normalAgentFace);
			_animator = new FadeInOutAnimator(null);
		}

		/// <summary>
		/// Handles the end of a Facebook, Google or Apple sign-in. On success the subscriptions
		/// decide the next step: exactly one is activated automatically, several open the list and
		/// none starts a trial. A pending e-mail confirmation opens the confirm panel, and any
		/// other error goes to the current panel if it handles auth errors. The main window is
		/// activated half a second later in every case.
		/// </summary>
		internal static void socialServiceAuthFinished(SignInResult result)
		{
			Logging.PTLogExt("+++ {0} auth finished: {1}", result.SocialService, result);

			if (result.State == SignInState.Completed)
			{
				List<Subscription> subscrs = LicenseManager.License.getSubscriptionsList();
				if (subscrs.Count > 0)
				{
					if (subscrs.Count == 1)
					{
						Subscription subscr = subscrs[0];
						LicenseManager.applyLicenseUuid((Result r) =>
						{
							if (r.IsFailed())
							{
								Logging.PTLog($"Failed to activate the only license: ({r.Code}) {r.Message}");
								Utils.execInDispatcher(() => switchPanel(LicensePanels.SubscriptionsList,
									false));
							}
							else
							{
								Logging.PTLogExt("Succesfully autoactivated license");
								Utils.execInDispatcher(() => switchBackToNormal());
							}
						}, subscr.Uuid);
					}
					else
						Utils.execInDispatcher(() => switchPanel(LicensePanels.SubscriptionsList, false));
				}
				else
				{
					// With no subscription a trial is taken, then the view returns to the normal
					// face and the referral state is refreshed.
					LicenseManager.takeTrial((r) =>
					{
						switchBackToNormal();
						updateReferralCheck();
					});
				}
			}
			else if (ToolboxCommon.LicenseViews.LicenseViewManager.isSocialConfirmError(result.LicenseResult))
			{
				// The account waits for its e-mail confirmation: shown as the tools' LicenseViewManager shows it.
				bool fb = result.SocialService == SocialServices.Facebook;
				var confirmPanel = switchPanel(LicensePanels.ConfirmAccountPanel) as ConfirmAccountPanel;
				// Any service other than Facebook gets the Google texts here.
				confirmPanel.setTitle(fb ? Strings.license_signIn_fb : Strings.license_signIn_google);
				confirmPanel.setErrorText(fb ? Strings.license_fbAccConfirm : Strings.license_googleAccConfirm);
			}
			else
			{
				// Errors are shown only if the current panel can display them; otherwise they are
				// dropped.
				var view = CurrentPanel as IAuthHandlerView;
				if (view != null )
				{
					string errorStr = null;
					string errorKBStr = null;
                    string msgTemplate = null;

					if (result.LicenseResult.IsFailed() || result.Exception != null)
                    {
                        switch (result.SocialService)
                        {							
                            case SocialServices.Apple:
                                // A denied Apple app gets a fixed message and a knowledge-base key
                                // instead of a formatted template.
                                if (result.LicenseResult.Code == ErrorCodes.PBX_ERR_WEB_PORTAL_SOCIAL_APP_DENIED)
                                {
                                    errorKBStr = SignInWithApple.APPLE_ACCESS_DENIED_KB;
                                    errorStr = LicenseStrings.siwaAccessDenied;
                                }
                                else
                                    msgTemplate = Strings.license_siwaError;
                                break;

                            case SocialServices.Google:
                                msgTemplate = Strings.license_googleError;
                                break;

                            case SocialServices.Facebook:
                                msgTemplate = Strings.license_facebookError;
                                break;
                        }
                    }

					// The template is filled with the license message first, else with the
					// exception message; a failed Google result, for example, yields
					// license_googleError filled with its Message.
					if (errorStr == null && msgTemplate != null)
                    {
						if (result.LicenseResult.IsFailed())
							errorStr = string.Format(msgTemplate, result.LicenseResult.Message);
						else if (result.Exception != null)
							errorStr = string.Format(msgTemplate, result.Exception.Message);
						else
							errorStr = msgTemplate;
					}

					// Nothing is shown when no message was built, as for a result that did not
					// fail and has no exception.
					if (!string.IsNullOrEmpty(errorStr))
						view.authError(errorStr, errorKBStr);
				}
			}

			Utils.performActionAfterTimeout(500, () => activateMainWindow());
        }

        /// <summary>
        /// On the UI thread, leaves a current sign-in panel first. Then it either marks an
        /// ActivatePanel to activate when switched to, or moves from the trial-over panel to the
        /// normal face.
        /// </summary>
        private static void finalizeSocialServiceSignIn(SignInResult result)
		{
			Utils.execInDispatcher(() =>
				{
					if (getCurrent<SignInPanel>() != null)
						switchBack();

					var view = CurrentPanel as ActivatePanel;
					if (view != null)
						view.activateOnSwitch = true;
					else if (CurrentPanel is TrialOverPanel)
						switchPanel(LicensePanels.General);
				}
			);
		}

		/// <summary>
		/// Scans bottom to top, so the oldest panel of that type wins; returns null if none matches
		/// or its class is not T.
		/// </summary>
		internal static T findPanel<T>(LicensePanels id) where T : ViewPanel
		{
			foreach (var el in _panels)
			{
				if (el.PanelType == id)
				{
					return el as T;
				}
			}
			return null;
		}

		internal static ViewPanel CurrentPanel => _panels.top();

        internal static LicensePanels CurrentPanelType => _panels.top().PanelType;

        internal static T getCurrent<T>() where T : ViewPanel
        {
            return CurrentPanel as T;
        }

        internal static ViewPanel PreviousPanel => _panels.prev();

        /// <summary>
        /// Null when only one panel is on the stack.
        /// </summary>
        internal static LicensePanels? PreviousPanelType => _panels.prev()?.PanelType;

        internal static T getPrevious<T>() where T : ViewPanel
        {
            return PreviousPanel as T;
        }

		internal static bool remove(ViewPanel panel)
		{
			return _panels.remove(panel);
		}

		/// <summary>
		/// After the panel is chosen, all tools are deactivated whenever the license is not valid.
		/// </summary>
		internal static ViewPanel updatePanels(bool forceNoAnimation = false)
		{
			var panel = selectAppropriatePanel(forceNoAnimation);

			if (!LicenseManager.License.IsValid())
			{
				ToolsCenter.deactivateAllTools();
			}

			return panel;
		}

		/// <summary>
		/// IsLicenseForPDVirtualMachine leads to the normal face, an invalid trial to TimeToBuy, an
		/// invalid license with a past expiration to the expired panel, and any other invalid one
		/// to sign-in. Example: a non-trial that expired yesterday gives ExpiredPanel, one expiring
		/// tomorrow or with no date gives SignInPanel. A valid license reaches the normal face only
		/// if the heartbeat succeeds; otherwise the current panel stays.
		/// </summary>
		private static ViewPanel selectAppropriatePanel(bool forceNoAnimation)
        {
            if (LicenseManager.License.IsLicenseForPDVirtualMachine())
            {
                return switchPanel(LicensePanels.General, forceNoAnimation);
            }

            if (!LicenseManager.License.IsValid())
			{
				if (LicenseManager.License.IsTrial())
				{
					return switchPanel(LicensePanels.TimeToBuy, forceNoAnimation);
				}

				var expTime = LicenseManager.License.GetExpirationDate();
				if (expTime.HasValue)
				{
					if (expTime < DateTime.Now)
					{
						return switchPanel(LicensePanels.ExpiredPanel, forceNoAnimation);
					}
				}
				return switchPanel(LicensePanels.SignInPanel, forceNoAnimation);
			}

			Heartbeat.update();

			if (Heartbeat.LastResult.IsSuccess())
			{
				switchPanel(LicensePanels.General, forceNoAnimation);
			}

			return CurrentPanel;
		}

		internal static void reloadViewPanels()
		{
		}

		internal static void showAppropriateBanner()
		{
			CurrentPanel.showAppropriateBanner();
		}

		internal static void destroyAllBanners()
		{
			CurrentPanel.destroyAllBanners();
		}

		internal static Banner CurrentBanner => CurrentPanel?.Banner;

        internal static ViewPanel switchPanel(LicensePanels panelType, bool forceNoAnimation = false)
		{
			// The check is by type, so asking for the current type again neither creates nor
			// animates anything.
			if (CurrentPanelType == panelType)
			{
				return CurrentPanel;
			}

			var newPanel = createPanel(panelType);
			_panels.push(newPanel);

			// The previous top is now just below the new panel; with forceNoAnimation the switch
			// is immediate.
			_animator.perform(_panels.prev(), newPanel, forceNoAnimation ? AnimationDirection.None : AnimationDirection.Forward, panelSwitching, panelSwitched);

			return newPanel;
		}

		/// <summary>
		/// Called by the animator as a switch starts. Both panels are notified, the banner is
		/// refreshed, a ChangeScreen event logs both panel types, and the main window is told last.
		/// </summary>
		private static void panelSwitching(System.Windows.FrameworkElement curEl, System.Windows.FrameworkElement prevElm)
		{
			var curr = curEl as ViewPanel;
			var prev = prevElm as ViewPanel;

            curr.panelSwitching();
            prev.panelSwitching();

            showAppropriateBanner();

			// Cep sending
			var eventType = "ChangeScreen";
			var eventData = new CEPDictionary();
			eventData.Add("PreviousScreen", prev.PanelType);
			eventData.Add("CurrentScreen", curr.PanelType);
			CEP.log(eventType, null, eventData);

            App.MainWnd.viewPanelsSwitching(curr, prev);
        }

		private static void panelSwitched(System.Windows.FrameworkElement curEl, System.Windows.FrameworkElement prevElm)
		{
			var curr = curEl as ViewPanel;
			var prev = prevElm as ViewPanel;

			curr.panelSwitched();
			prev.panelSwitched();

			// Reaching the normal face resets the stack to it alone, so back navigation cannot
			// pass it and older panels are dropped.
			if (curr == App.MainWnd?.normalAgentFace)
			{
				_panels.clear();
				_panels.push(curr);
			}

			App.MainWnd?.viewPanelsSwitched(curr, prev);
		}

		internal static void showRenewError(Result renewError)
		{
			// Shows the expired panel with the renewal error, brings up the main window's panel
			// and then deactivates all tools.
			var panel = switchPanel(LicensePanels.ExpiredPanel, false) as ExpiredPanel;

			showAppropriateBanner();
			panel?.showError(renewError);
			App.MainWnd?.showPanel();

			ToolsCenter.deactivateAllTools();
		}

		/// <summary>
		/// Keeps the current panel directly above the normal face and drops everything between
		/// them, then animates back. Example: [normal, SignIn, SocialAuth] becomes [normal,
		/// SocialAuth], and switchBack pops SocialAuth to show normal.
		/// </summary>
		internal static ViewPanel switchBackToNormal()
		{
			if (CurrentPanel == App.MainWnd.normalAgentFace)
			{
				return CurrentPanel;
			}

			var panel = _panels.pop();

			_panels.clear();

			_panels.push(App.MainWnd.normalAgentFace);
			_panels.push(panel);

			return switchBack();
		}

		/// <summary>
		/// General (the normal face) reuses the main window's single instance; every other type gets a fresh
		/// panel. Unknown types return null.
		/// </summary>
		private static ViewPanel createPanel(LicensePanels panelType)
		{
			switch (panelType)
			{
				// The other names the agent's callers give these panels open the same panel.
				case LicensePanels.General:
				case LicensePanels.Welcome:
					return App.MainWnd.normalAgentFace;
				case LicensePanels.AboutPanel:
				case LicensePanels.InfoPanel:
					return new AboutPanel();
				case LicensePanels.SubscriptionsList:
				case LicensePanels.MyObvitorPanel:
					return new SubscriptionsListPanel();
				case LicensePanels.SignInPanel:
				case LicensePanels.SignInNeeded:
				case LicensePanels.SignInFromExpiredTrial:
				case LicensePanels.IsWasLicense:
					return new SignInPanel();

                case LicensePanels.ActivatePanel:
                case LicensePanels.EnterLicensePanel:
                case LicensePanels.ProductKeyPanel:
                    return new ActivatePanel();

                case LicensePanels.RegisterFromReferral:
					return new RegisterFromReferral();
				case LicensePanels.ExpiredPanel:
				case LicensePanels.UpgradePanel:
				case LicensePanels.LicenseView:
					return new ExpiredPanel();
				case LicensePanels.TimeToBuy:
					return new TimeToBuyPanel();
				case LicensePanels.ConfirmAccountPanel:
					return new ConfirmAccountPanel();
				case LicensePanels.TrialOver:
				case LicensePanels.TrialExpiry:
					return new TrialOverPanel(false);
				case LicensePanels.TrialIsOverCantBuy:
					return new TrialOverPanel(true);
				case LicensePanels.SocialServiceAuth:
					return new SocialServiceAuthPanel();
				case LicensePanels.Preferences:
					return new PreferencesPanel();
				case LicensePanels.Errors:
					return new ToolboxErrorsPanel();
			}
			return null;
		}

		internal static void onAgentPanelShown()
		{
			if (CurrentPanelType == LicensePanels.ActivatePanel)
			{
				getCurrent<ActivatePanel>()?.setFocus();
			}
		}

        /// <summary>
        /// Logs where the buy was clicked and the days left, opens the buy link through
        /// Process.Start and hides the panel.
        /// </summary>
        internal static void buyAction(LicensePanels licensePanel)
		{
			// Cep sending
			var eventType = "BuyClicked";
			var eventData = new CEPDictionary();
			eventData.Add("Location", licensePanel);
			eventData.Add("DaysLeft", LicenseManager.DaysLeft());
			CEP.log(eventType, eventData, null);

			System.Diagnostics.Process.Start(Links.getBuyLink());
			App.MainWnd?.hidePanel();
		}

        internal static void buyActionTrial(ToolInfo tool)
        {
			LicenseManager.showBuyPage(LicensePanels.ToolTrialOver.ToString(), tool.toolID);
            App.MainWnd?.hidePanel();
        }

        internal static ViewPanel switchBack(bool forced = false)
		{
			// Any running animation is finalized before the stack changes.
			_animator?.finalize();

			var prevPanel = _panels.prev();

			// With a single panel there is nowhere to go back to, so the current panel is returned
			// unchanged.
			if (prevPanel == null)
				return CurrentPanel;
		
			var curPanel = _panels.pop();

			_animator.perform(curPanel, prevPanel, forced ? AnimationDirection.None : AnimationDirection.Backwards, panelSwitching, panelSwitched);

			return prevPanel;
		}

		internal static void showSignInError(Result res)
		{
			var panel = (SignInPanel)switchPanel(LicensePanels.SignInPanel);
			panel.showError(res, null);
		}

		/// <summary>
		/// A failure reopens sign-in with the error; success re-runs panel selection for the new
		/// license state.
		/// </summary>
		internal static void processSignInResult(Result res)
		{
			activateMainWindow(true);
			if (res.IsFailed())
			{
				showSignInError(res);
				return;
			}
			updatePanels();
		}

        internal static void updateReferralCheck()
        {
			// Referral state is not refreshed for this license kind; otherwise the update runs on
			// the UI thread.
			if (!LicenseManager.License.IsLicenseForPDVirtualMachine())
			{
				Utils.execInDispatcher(ReferralProgram.updateState);
			}
        }

		internal static void activateMainWindow(bool animated = true)
        {
			App.MainWnd?.forceActivate();
        }

		internal static void forceActivate(string key, string uuid)
		{
			// Only valid while an ActivatePanel is current; otherwise getCurrent returns null.
			getCurrent<ActivatePanel>().forceActivate(key, uuid);
		}

		internal static void performSignInForLicense(ActivationInfo info)
		{
			var panel = switchPanel(LicensePanels.SignInPanel) as SignInPanel;
			panel.performSignInForLicense(info);
		}

		/// <summary>
		/// Clears the caller's error, stores a non-empty e-mail as the last one used, then opens
		/// the auth panel that the authWith methods below start after logging the click.
		/// </summary>
		internal static SocialServiceAuthPanel prepareAuthPanel(IAuthHandlerView parentView)
		{
			parentView.hideError();

			var email = parentView.SpecifiedEmail;
			if (!string.IsNullOrEmpty(email))
				LicenseManager.Prefs.LicLastUsedEmail = email;

			return switchPanel(LicensePanels.SocialServiceAuth) as SocialServiceAuthPanel;
		}

		internal static void authWithFacebook(IAuthHandlerView parentView)
		{
			CEP.log("SignInWithFacebookClicked");
			
			prepareAuthPanel(parentView).authWithFacebook();
		}

		internal static void authWithGoogle(IAuthHandlerView parentView)
		{
			CEP.log("SignInWithGoogleClicked");

			prepareAuthPanel(parentView).authWithGoogle();
		}

		internal static void processAppleAuth(IAuthHandlerView parentView)
		{
			CEP.log("SignInWithAppleClicked");

			prepareAuthPanel(parentView).authWithAppleID();
		}

		/// <summary>
		/// Stack of shown panels whose top is CurrentPanel.
		/// </summary>
		static PanelsStack<ViewPanel> _panels;
		static ViewsAnimator _animator;
	}
}
