using System;
using System.Threading;
using ToolboxCommon.License;

namespace Agent.License.Views
{
	internal enum SocialServices { Facebook, Google, Apple }

	/// <summary>
	/// The steps of a social-service sign-in, in the order the performers take them.
	/// </summary>
	internal enum SignInState { None, GettingUrl, TokenRequest, InfoRequest, SigningIn, GDPR, Completed, Cancelled }

	internal delegate void SignInFinishedHandler(SignInPerformer performer);

	/// <summary>
	/// What a sign-in step hands to the next (FinishStep), and the user's data from the service.
	/// </summary>
	internal class UserInfo
	{
		internal string code;
		internal string token;
		internal string email;
		internal string fullname;
		internal string consentUrl;
		internal string consentId;
	}

	/// <summary>
	/// The state of one sign-in, shared between a performer's loop and the threads that do its
	/// steps: makeStep starts a step, finishStep ends it with its result, wait blocks until then.
	/// The sign-in goes on while no step failed and it was neither completed nor cancelled.
	/// </summary>
	internal class SignInResult
	{
		private readonly AutoResetEvent _stepFinished = new AutoResetEvent(false);
		private object _stepResult;

		internal SignInResult(SocialServices service)
		{
			SocialService = service;
		}

		internal SocialServices SocialService { get; }
		internal SignInState State { get; private set; } = SignInState.None;
		internal Result LicenseResult { get; set; } = Result.SUCCESS;
		internal Exception Exception { get; set; }

		internal bool CanContinue => State != SignInState.Completed && State != SignInState.Cancelled
			&& Exception == null && !LicenseResult.IsFailed();

		internal void makeStep(SignInState state)
		{
			State = state;
		}

		internal void finishStep(object stepResult)
		{
			_stepResult = stepResult;
			_stepFinished.Set();
		}

		internal T getStepResult<T>()
		{
			return _stepResult is T value ? value : default(T);
		}

		/// <summary>
		/// Waits for the current step to finish; false when the sign-in was cancelled meanwhile.
		/// </summary>
		internal bool wait()
		{
			_stepFinished.WaitOne();
			return State != SignInState.Cancelled;
		}

		internal void cancel()
		{
			State = SignInState.Cancelled;
			_stepFinished.Set();
		}

		public override string ToString()
		{
			return $"{State}, {LicenseResult.Code} {LicenseResult.Message} {Exception?.Message}";
		}
	}

	/// <summary>
	/// A panel that starts social-service sign-ins and shows their errors.
	/// </summary>
	internal interface IAuthHandlerView
	{
		string SpecifiedEmail { get; }
		void hideError();
		void authError(string errDescription, string link);
	}
}
