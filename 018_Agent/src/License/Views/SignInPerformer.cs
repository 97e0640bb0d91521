/*
 * Runs social sign-in flows for Facebook, Apple and Google as step machines. Each performer starts
 * a worker that loops on a shared SignInResult: it advances the state with makeStep, launches
 * async work (an HTTP request, a loopback TCP listener, the browser via Process.Start, or a
 * license-account call), and then blocks in Result.wait. That work ends by calling finishStep with
 * the next step's data or by setting Exception. The base class holds the result, the loopback
 * listener and a consent page shown on the UI dispatcher, and its cancel tears down all three.
 * When the loop exits, FinishedHandler receives the performer. The static process* helpers
 * construct a performer and call performAuth to start it.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using ToolboxCommon;
using ToolboxCommon.License;
using Agent.Properties;

namespace Agent.License.Views
{
	/// <summary>
	/// Base of the three performers. Subclasses implement performAuth and drive Result, while the
	/// listener and consent page fields are shared by cancel, closeGDPR and the listener helpers.
	/// </summary>
	internal abstract class SignInPerformer
	{
		/// <summary>
		/// Invoked by each subclass once its main loop exits, whether the loop ended by completion,
		/// cancellation or exception.
		/// </summary>
		internal SignInFinishedHandler FinishedHandler { get; private set; }
		internal SignInResult Result { get; private set; }
		private TcpListener _listener;
		private GDPRPage _gdprPage;

		internal abstract void performAuth();

		protected SignInPerformer(SignInFinishedHandler handler)
		{
			FinishedHandler = handler;
		}

		protected void initResult(SignInResult result)
		{
			Result = result; 
		}

		/// <summary>
		/// Returns null rather than throwing when Result is not a T.
		/// </summary>
		protected T getResult<T>() where T : SignInResult
		{
			return Result as T; 
		}

		/// <summary>
		/// Order is consent page, listener, then result. Result is null before the first
		/// initResult, hence the null-conditional. The subclass overrides call this first and then
		/// abort their own requests.
		/// </summary>
		internal virtual void cancel()
		{
			closeGDPR(); 
			stopListener();
			Result?.cancel(); 
		}

		/// <summary>
		/// Copies the field into a local before queuing Close, so the lambda still holds the page
		/// after the field is cleared on the calling thread.
		/// </summary>
		protected void closeGDPR()
		{
			if(_gdprPage != null)
			{
				var page = _gdprPage;
				Utils.execInDispatcher(() => page.Close());
				_gdprPage = null;
			}
		}

		/// <summary>
		/// Marks Completed and finishes the step with no payload, which lets the worker's wait
		/// return so the loop sees the final state.
		/// </summary>
		protected virtual void complete()
		{
			Result.makeStep(SignInState.Completed);
			Result.finishStep(null);
		}

		/// <summary>
		/// Exceptions from Stop are swallowed so that cancel and restarts can proceed regardless of
		/// the listener's condition.
		/// </summary>
		protected void stopListener()
		{
			try
			{
				_listener?.Stop();
				_listener = null;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Port 0 lets the OS pick a free loopback port, and the real port is read back from
		/// LocalEndpoint so callers can put it in the redirect address. The listener instance is
		/// passed as async state so the callback ends the accept on the instance that started it,
		/// even if _listener has since been replaced.
		/// </summary>
		protected int startListener(AsyncCallback callback)
		{
			// Stops any earlier listener so each performer keeps at most one.
			stopListener();

			_listener = new TcpListener(IPAddress.Loopback, 0);
			_listener.Start();

			_listener.BeginAcceptTcpClient(callback, _listener);
			return ((IPEndPoint)_listener.LocalEndpoint).Port;
		}

		/// <summary>
		/// Enters the GDPR step, then builds the page on the dispatcher thread. The page's
		/// UserAction later decides whether the flow finishes or is cancelled.
		/// </summary>
		protected void showGDPR(UserInfo user)
		{
			Result.makeStep(SignInState.GDPR);

			Utils.execInDispatcher(() => 
			{
				_gdprPage = GDPRPage.show(user.consentUrl);
				_gdprPage.UserAction += accepted => gdprPageAction(accepted, user);
			});
		}

		/// <summary>
		/// Accepted finishes the GDPR step so the loop reaches complete(). Any other state signs
		/// the account out and cancels the whole flow.
		/// </summary>
		private void gdprPageAction(GDPRPage.States state, UserInfo user)
		{
			_gdprPage = null;

			if(state != GDPRPage.States.Accepted)
			{
				LicenseManager.Account.Signout(LicenseManager.License);
				cancel();
			}
			else
				Result.finishStep(null);
		}
	}

	/// <summary>
	/// Facebook flow: fetch an authorization url and key, open the url in the browser, poll a check
	/// endpoint with the key until it reports success, then sign in with the returned token.
	/// </summary>
	internal class SignInWithFacebook : SignInPerformer
	{
		/// <summary>
		/// Passed between steps as the step result. Because it is a struct, each handler works on
		/// its own copy and must pass the updated copy to finishStep.
		/// </summary>
		internal struct AuthData
		{
			internal string requestUrl;
			internal string key;
			internal string token;
			internal string email;
			internal string name;
		}

		private static readonly string FACEBOOK_GET_URL_ADDRESS = "https://account.{0}/api/v1/social_services/fb";
		private static readonly string FACEBOOK_CHECK_LOGIN_ADDRESS = "https://account.{0}/api/v1/social_service_check_key?key={1}";
		/// <summary>
		/// Pause between polls while the check endpoint answers in_progress.
		/// </summary>
		private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromMilliseconds(3000);

		private HttpWebRequest _activeRequest;
		/// <summary>
		/// Guards _activeRequest, which is replaced by the worker and by the polling callback and
		/// is aborted by cancel.
		/// </summary>
		private object _requestGuard = new object();
		/// <summary>
		/// Set by cancel to wake a polling callback early from its CHECK_INTERVAL wait.
		/// </summary>
		private AutoResetEvent _checkWaitEvent = new AutoResetEvent(false);

		internal SignInWithFacebook(SignInFinishedHandler handler) : base(handler)
		{}

		/// <summary>
		/// After the base teardown, aborts any in-flight request, so its callback sees
		/// RequestCanceled. It then wakes the poll wait, so a waiting callback can find that
		/// CanContinue is false.
		/// </summary>
		internal override void cancel()
		{
			base.cancel();

			try
			{
				lock(_requestGuard)
				{
					_activeRequest?.Abort();
					_activeRequest = null;
				}

				_checkWaitEvent.Set();
		}
			catch
			{
		}
		}

		internal static SignInPerformer processFacebookAuth(SignInFinishedHandler handleAuthFinished)
		{
			var performer = new SignInWithFacebook(handleAuthFinished);
			performer.performAuth();
			return performer;
		}

		internal override void performAuth()
		{
			ThreadPool.QueueUserWorkItem(performAuthAsync);
		}

		/// <summary>
		/// cancel first clears anything left from a previous run, then a fresh result starts in
		/// None. Each pass handles the current state and starts work, and Result.wait blocks until
		/// that work calls finishStep; a false return ends the loop. The path is None (request
		/// url), then GettingUrl (open browser, start polling), then InfoRequest (token sign-in),
		/// then SigningIn (complete).
		/// </summary>
		private void performAuthAsync(object state)
		{
			cancel();
			initResult(new SignInResult(SocialServices.Facebook));

			try
			{
				while(Result.CanContinue)
				{
					switch(Result.State)
					{
						case SignInState.None:
							Result.makeStep(SignInState.GettingUrl);

							string url = string.Format(FACEBOOK_GET_URL_ADDRESS, LicenseManager.License.GetWebDomain());
							lock(_requestGuard)
							{
								_activeRequest = WebRequest.CreateHttp(url);
								_activeRequest.BeginGetResponse(getUrlWait, _activeRequest);
							}
							break;

						case SignInState.GettingUrl:
						{
							var stepInfo = Result.getStepResult<AuthData>();

							Result.makeStep(SignInState.InfoRequest);
							// Starting a process with a url as FileName opens it in the default
							// browser, where the user authorizes.
							var proc = new Process{StartInfo = new ProcessStartInfo{FileName = stepInfo.requestUrl}};
							proc.Start();

							// Reuses requestUrl to hold the check address, built from the key that
							// came with the authorization url.
							stepInfo.requestUrl = string.Format(FACEBOOK_CHECK_LOGIN_ADDRESS, LicenseManager.License.GetWebDomain(), stepInfo.key);
							sendChekRequest(stepInfo);
						}
							break;

						case SignInState.InfoRequest:
							Result.makeStep(SignInState.SigningIn);
							ThreadPool.QueueUserWorkItem(signIn, Result.getStepResult<AuthData>());
							break;

						case SignInState.SigningIn:
							complete();
							break;
					}

					if(!Result.wait())
						break;
				}
			}
			catch(Exception ex)
			{
				// An exception here leaves the loop and is stored on the result. FinishedHandler
				// still runs afterwards.
				Logging.LOG("!!! Facebook auth error in main loop: " + ex.Message);
				Result.Exception = ex;
			}

			FinishedHandler?.Invoke(this);
		}

		/// <summary>
		/// Runs on the thread pool so the blocking account call does not tie up the loop thread,
		/// which resumes once finishStep is called. needGDPR is not consulted in this flow.
		/// </summary>
		private void signIn(object state)
		{
			AuthData info = (AuthData)state;
			Result.LicenseResult = LicenseManager.Account.AuthWithToken(info.token, out bool needGDPR);
			Result.finishStep(info);
		}

		/// <summary>
		/// Returns null on failure after recording it. A request aborted by cancel marks the result
		/// cancelled; other errors are stored as Result.Exception.
		/// </summary>
		private IDictionary<string, object> readResponse(WebRequest request, IAsyncResult ar)
		{
			try
			{
				Logging.LOGEXT($"Request: {request.RequestUri}");

		using(var resp = request.EndGetResponse(ar) as HttpWebResponse)
		using(Stream stream = resp.GetResponseStream())
		using(var streamReader = new StreamReader(stream))
		{
					string result = streamReader.ReadToEnd();
			var javaSerializer = new JavaScriptSerializer();
			return javaSerializer.Deserialize<IDictionary<string, object>>(result);
		}
	}
			catch(WebException wex)
			{
				Logging.LOG($"Web exception: {wex.Message} ({wex.Status})");

				if(wex.Status == WebExceptionStatus.RequestCanceled)
					Result.cancel();
				else
					Result.Exception = wex;
			}
			catch(Exception ex)
			{
				Logging.LOG($"Exception: {ex.Message}");
				Result.Exception = ex;
			}

			return null;
		}

		/// <summary>
		/// Holding the guard across creation and BeginGetResponse means cancel either sees no
		/// request or sees the started one. The AuthData goes in as async state so the callback
		/// gets the key and the address back.
		/// </summary>
		private void sendChekRequest(AuthData info)
		{
			lock(_requestGuard)
			{
				_activeRequest = WebRequest.CreateHttp(info.requestUrl);
				_activeRequest.BeginGetResponse(checkAuthWait, info);
			}
		}

		/// <summary>
		/// Polling is a chain of callbacks, not a loop. On success it fills token, email and name
		/// and finishes the step. On in_progress it waits up to CHECK_INTERVAL, or until cancel
		/// sets the event, and sends the next check only if the flow can still continue. Any other
		/// status, or a null response, is stored as an exception.
		/// </summary>
		private void checkAuthWait(IAsyncResult ar)
		{
			AuthData info = (AuthData)ar.AsyncState;

			try
			{
		var resp = readResponse(_activeRequest, ar);
		if(resp == null)
			throw new Exception(Strings.license_commonError);

				switch(resp["status"] as string)
				{
					case "success":
						info.token = resp["token"] as string;
						info.email = resp["email"] as string;
						info.name = resp["name"] as string;
					Result.finishStep(info);
						break;
					case "in_progress":
						// Reset clears a Set left from an earlier cancel or poll so that this wait
						// actually pauses.
						_checkWaitEvent.Reset();
						_checkWaitEvent.WaitOne(CHECK_INTERVAL);

						if(Result.CanContinue)
						{
							sendChekRequest(info);
						}
						break;
			default:
						throw new Exception(Strings.license_commonError);
		}
	}
	catch(Exception ex)
    {
						Result.Exception = ex;
	}
    }

		/// <summary>
		/// Accepts only absolute http or https addresses, because the url is handed to
		/// Process.Start.
		/// </summary>
		private static bool isWebUrl(string url)
		{
			return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
				&& (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
		}

		/// <summary>
		/// Callback for the first request. A null response means readResponse has already recorded
		/// the failure, so it just returns.
		/// </summary>
		private void getUrlWait(IAsyncResult ar)
		{
			try
			{
				HttpWebRequest req = (HttpWebRequest)ar.AsyncState;
				var resp = readResponse(req, ar);
				if(resp == null)
					return;

				AuthData info = new AuthData();
				info.requestUrl = resp["url"] as string;
				if(string.IsNullOrEmpty(info.requestUrl) || !isWebUrl(info.requestUrl))
					throw new Exception(Strings.license_facebookGetUrlFailed);

				info.key = resp["key"] as string;
				Result.finishStep(info);
	}
			catch(Exception ex)
	{
				Result.Exception = ex;
			}
		}
	}

	/// <summary>
	/// Apple flow: start a loopback listener, then fetch an authorization url whose request carries
	/// the listener port, and open it in the browser. The redirect arrives on the listener with
	/// code, email and name, after which the flow signs in and shows the consent page if needed.
	/// </summary>
	internal class SignInWithApple : SignInPerformer
	{
		internal static readonly string APPLE_ACCESS_DENIED_KB = "https://kb.elratix.com/124747";
		private static readonly string APPLE_GET_URL_ADDRESS = "https://my.{0}/account/webapp/social_services/ap?obvitor_app_id=com.elratix.toolbox&custom_redirect_uri_id=YOUR_REDIRECT_URI_ID&custom_port={1}";
		private static readonly string APPLE_REDIRECT_URL = "https://elratix.com";

		/// <summary>
		/// The url request, aborted by this class's cancel override.
		/// </summary>
		private HttpWebRequest _getUrlRequest;

		internal SignInWithApple(SignInFinishedHandler handler) : base(handler)
		{}

		internal override void cancel()
		{
			base.cancel();

			try
			{
				_getUrlRequest?.Abort();
				_getUrlRequest = null;
			}
			catch
			{
			}
		}

		internal static SignInPerformer processAppleAuth(SignInFinishedHandler handleAuthFinished)
		{
			var performer = new SignInWithApple(handleAuthFinished);
			performer.performAuth();
			return performer;
		}

		internal override void performAuth()
		{
			// Uses a dedicated thread because the loop blocks in Result.wait for the whole flow.
			new Thread(performAuthAsync).Start();
		}

		private void performAuthAsync()
		{
			cancel();

			initResult(new SignInResult(SocialServices.Apple));

			try
			{
				while(Result.CanContinue)
				{
					switch(Result.State)
					{
						case SignInState.None:
							Result.makeStep(SignInState.GettingUrl);

							// The listener must start before the url request, since its port is
							// part of that request.
							int port = startListener(appleWaitTokenTcp);
							Logging.PTLogExt("Listen for port: {0}", port);

							string url = string.Format(APPLE_GET_URL_ADDRESS, LicenseManager.License.GetWebDomain(), port);
							_getUrlRequest = WebRequest.CreateHttp(url);
							_getUrlRequest.BeginGetResponse(appleGetUrlWait, _getUrlRequest);
							break;

						case SignInState.GettingUrl:
							Result.makeStep(SignInState.TokenRequest);

							string address = Result.getStepResult<string>();
							var proc = new Process{StartInfo = new ProcessStartInfo{FileName = address}};
							proc.Start();
							break;

						// appleWaitTokenTcp finishes this step with a UserInfo parsed from the
						// browser redirect.
						case SignInState.TokenRequest:
							Result.makeStep(SignInState.SigningIn);
							ThreadPool.QueueUserWorkItem(appleSignIn, Result.getStepResult<UserInfo>());
							break;

						// appleSignIn fills consentUrl only when consent is needed and fetched. An
						// empty value skips the consent page.
						case SignInState.SigningIn:
						{
							var userInfo = Result.getStepResult<UserInfo>();
							if(string.IsNullOrEmpty(userInfo.consentUrl))
								complete();
							else
								showGDPR(userInfo);
						}
							break;

						case SignInState.GDPR:
							complete();
							break;

						// No work is started for Completed or Cancelled.
						case SignInState.Completed:
							break;

						case SignInState.Cancelled:
							break;
					}

					if(!Result.wait())
						break;
				}
			}
			catch(Exception ex)
			{
				Logging.PTLog("!!! SIWA error in main loop: {0}", ex);
				Result.Exception = ex;
			}

			FinishedHandler?.Invoke(this);
		}

		/// <summary>
		/// Handles one connection with a single Read of up to 8192 bytes. It keeps the query
		/// between "/?" and " HTTP" on the request line, answers with a 302 redirect, then parses
		/// the query. For example, "GET /?code=abc&amp;email=x HTTP/1.1" becomes
		/// "code=abc&amp;email=x". The finally stops the listener, so only this one connection is
		/// handled.
		/// </summary>
		private void appleWaitTokenTcp(IAsyncResult ar)
		{
			TcpListener tcpListener = ar.AsyncState as TcpListener;

			try
			{
				using(TcpClient client = tcpListener.EndAcceptTcpClient(ar))
				{
					using(var stream = client.GetStream())
					{
						byte[] bytes = new byte[8192];
						int read = stream.Read(bytes, 0, bytes.Length);
					string request = System.Text.Encoding.UTF8.GetString(bytes, 0, read);
						Logging.PTLogExt("Received from cloud: {0} bytes", read);

						//~ Cut off request
						//-------------------
						int startToken = request.IndexOf("/?");
						if(startToken >= 0)
						{
							request = request.Substring(startToken + 2);	//	+2 == skip "/?"
							int finishToken = request.IndexOf(" HTTP");
							if(finishToken >= 0)
								request = request.Substring(0, finishToken);
						}
						//-------------------

						string localUrl = string.Format(APPLE_REDIRECT_URL, LicenseManager.License.GetWebDomain());
						string redirectResponse = string.Format("HTTP/1.1 302 Found\nLocation: {0}\n", localUrl);

						bytes = Encoding.UTF8.GetBytes(redirectResponse);
						stream.Write(bytes, 0, bytes.Length);
						stream.Flush();

						var parsedQuery = HttpUtility.ParseQueryString(request);

						// A cancelled authorization in the browser cancels the whole flow.
						// Otherwise code, email and name go to the next step, as null where
						// absent.
						if(parsedQuery["error"] == "user_cancelled_authorize")
							cancel();
						else
							Result.finishStep(new UserInfo{code = parsedQuery["code"], email = parsedQuery["email"], fullname = parsedQuery["name"]});
					}

					client.Close();
				}
			}
			catch(ObjectDisposedException ex)
			{
				Logging.PTLogExt("Tcp listener is closed: {0}", ex);
				Result.cancel();
			}
			catch(Exception ex)
			{
				Result.Exception = ex;
			}
			finally
			{
				tcpListener?.Stop();
			}
		}

		/// <summary>
		/// Runs on the pool. On success with needGDPR, it fetches the consent url and id into info
		/// so the SigningIn step can decide on the page. info is passed on in every case; a failed
		/// sign-in is left in LicenseResult.
		/// </summary>
		private void appleSignIn(object state)
		{
			UserInfo info = (UserInfo)state;
			Result.LicenseResult = LicenseManager.Account.AuthWithAppleToken(info.code, info.email, info.fullname, null, out bool needGDPR);
			if(Result.LicenseResult.IsSuccess())
			{
				if(needGDPR)
				{
					Result.LicenseResult = LicenseManager.Account.GetConsentUrl(true, out info.consentUrl, out info.consentId);
					if(Result.LicenseResult.IsFailed())
						Logging.PTLog("SIWA get consent URL result: {0}", Result);
				}
			}

			Result.finishStep(info);
		}

		private static bool isWebUrl(string url)
		{
			return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
				&& (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
		}

		/// <summary>
		/// Reads the reply directly and requires an absolute http(s) url before the GettingUrl step
		/// opens it in the browser.
		/// </summary>
		private void appleGetUrlWait(IAsyncResult ar)
		{
			try
			{
				var webRequest = ar.AsyncState as HttpWebRequest;
				using(var resp = webRequest.EndGetResponse(ar) as HttpWebResponse)
				using(Stream stream = resp.GetResponseStream())
				using(var streamReader = new StreamReader(stream))
				{
					string result = streamReader.ReadToEnd();
					var javaSerializer = new JavaScriptSerializer();
					var obj = javaSerializer.Deserialize<IDictionary<string, object>>(result);
					string resultedUrl = obj["url"] as string;
					Logging.PTLogExt("Received url for Apple authorization: {0}", resultedUrl);
					if(!isWebUrl(resultedUrl))
						throw new Exception(Strings.license_commonError);
					Result.finishStep(resultedUrl);
				}
			}
			catch(WebException wex)
			{
				if(wex.Status == WebExceptionStatus.RequestCanceled)
					Result.cancel();
				else
					Result.Exception = wex;
			}
			catch(Exception ex)
			{
				Result.Exception = ex;
			}
		}
	}

	/// <summary>
	/// Google flow: listen on a loopback port, then open the browser on the OAuth authorization url
	/// with that port as the redirect. The authorization code arrives on the listener and is
	/// exchanged for tokens at the token endpoint. Email and name are read from the id_token,
	/// followed by account sign-in and an optional consent page.
	/// </summary>
	internal class SignInWithGoogle : SignInPerformer
	{
		private static readonly string appId = "YOUR_GOOGLE_CLIENT_ID";
		private static readonly string authURL = "https://accounts.google.com/o/oauth2/v2/auth";
		private static readonly string appSecret = "YOUR_GOOGLE_CLIENT_SECRET";
		private static readonly string tokenURL = "https://www.googleapis.com/oauth2/v4/token";
		private static readonly string redirectURLBase = "http://localhost:{0}";
		private static readonly string GOOGLE_REDIRECT_URL = "https://my.{0}/action/account/openProduct";

		/// <summary>
		/// Must match in the authorization url and the token exchange, since OAuth compares
		/// redirect_uri. It is set from the listener port before either is built.
		/// </summary>
		private string _redirectURL = redirectURLBase;

		internal SignInWithGoogle(SignInFinishedHandler handler) : base(handler)
		{}

		internal static SignInPerformer processGoogleAuth(SignInFinishedHandler handleAuthFinished)
		{
			var performer = new SignInWithGoogle(handleAuthFinished);
			performer.performAuth();
			return performer;
		}

		internal override void performAuth()
		{
			new Thread(performAuthAsync).Start();
		}

		private void performAuthAsync()
		{
			cancel();
			initResult(new SignInResult(SocialServices.Google));

			try
			{
				while(Result.CanContinue)
				{
					switch(Result.State)
					{
						case SignInState.None:
							// There is no url step here; None goes straight to TokenRequest.
							Result.makeStep(SignInState.TokenRequest);

							int port = startListener(googleWaitTokenTcp);
							Logging.PTLogExt("SignInWithGoogle -> listen for port: {0}", port);

							_redirectURL = string.Format(redirectURLBase, port);
							string url = prepareGoogleAuthUrl();
							var proc = new Process{StartInfo = new ProcessStartInfo{FileName = url}};
							proc.Start();
							break;

						case SignInState.TokenRequest:
							Result.makeStep(SignInState.InfoRequest);
							ThreadPool.QueueUserWorkItem(requestUserData, Result.getStepResult<UserInfo>());
							break;

						case SignInState.InfoRequest:
							Result.makeStep(SignInState.SigningIn);
					ThreadPool.QueueUserWorkItem(processSignIn, Result.getStepResult<UserInfo>());
					break;

						case SignInState.SigningIn:
						{
					var userInfo = Result.getStepResult<UserInfo>();
							if(string.IsNullOrEmpty(userInfo.consentUrl))
								complete();
							else
								showGDPR(userInfo);
						}
							break;

						case SignInState.GDPR:
							complete();
							break;
					}

					if(!Result.wait())
						break;
				}
			}
			catch(Exception ex)
			{
				Logging.PTLog("!!! Google error in main loop: {0}", ex);
				Result.Exception = ex;
			}

			// Stops the listener on exit too, because googleWaitTokenTcp re-arms accept for
			// requests it does not take.
			stopListener();
			FinishedHandler?.Invoke(this);
		}

		/// <summary>
		/// Same pattern as appleSignIn, but a consent-url failure does not overwrite LicenseResult,
		/// and exceptions are stored on the result.
		/// </summary>
		private void processSignIn(object state)
		{
			try
			{
				UserInfo info = (UserInfo)state;

				Result.LicenseResult = LicenseManager.Account.AuthWithGoogleToken(info.token, info.consentId, out bool needGDPR);
				if(Result.LicenseResult.IsSuccess())
				{
					if(needGDPR)
					{
						if(LicenseManager.Account.GetConsentUrl(true, out info.consentUrl, out info.consentId).IsFailed())
							Logging.PTLog("Google get consent URL result: {0}", Result);
					}
				}

				Result.finishStep(info);
			}
			catch(Exception ex)
			{
				Result.Exception = ex;
			}
		}

		/// <summary>
		/// Exchanges the authorization code for tokens with a form-encoded POST with a 10 s
		/// timeout, then reads email and name from the id_token payload.
		/// </summary>
		private void requestUserData(object state)
		{
			try
			{
				var info = (UserInfo)state;
	
				// ParseQueryString("") yields a collection whose ToString url-encodes its pairs
				// into a form body, e.g.
				// "client_id=...&redirect_uri=http%3a%2f%2flocalhost%3a5000...".
				NameValueCollection form = HttpUtility.ParseQueryString("");
				form.Add("client_id", appId);
				form.Add("redirect_uri", _redirectURL);
				form.Add("client_secret", appSecret);
				form.Add("grant_type", "authorization_code");
				form.Add("code", info.code);
				string postString = form.ToString();

				var req = WebRequest.CreateHttp(tokenURL);
				req.Timeout = 10000;
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				using(var reqStream = req.GetRequestStream())
				{
					byte[] postData = Encoding.UTF8.GetBytes(postString);
					reqStream.Write(postData, 0, postData.Length);
					reqStream.Flush();
					reqStream.Close();
				}

				IDictionary<string, object> result = null;
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				if(resp.StatusCode != HttpStatusCode.OK)
					throw new Exception(resp.StatusDescription);

				string responseStr = "";
				using(Stream stream = resp.GetResponseStream())
				using(var streamReader = new StreamReader(stream))
				{
					responseStr = streamReader.ReadToEnd();
					var javaSerializer = new JavaScriptSerializer();
					result = javaSerializer.DeserializeObject(responseStr) as IDictionary<string, object>;
				}
	
				// An empty access_token means the endpoint returned an error, and its text becomes
				// the exception message.
				info.token = result["access_token"] as string;
				if(string.IsNullOrEmpty(info.token))
					throw new Exception(result["error"] as string);
	
				string token = result["id_token"] as string;
				if(token == null)
				{
					Logging.PTLog("Failed to parse google response, fields: {0}", string.Join(", ", result.Keys));
					throw new Exception(Strings.license_commonError);
				}
	
				// The id_token is a JWT (header.payload.signature). The payload is base64url, so
				// '-' and '_' are mapped back and '=' is padded to a multiple of 4; for example, a
				// 22-character segment gains two '=' to reach 24.
				string[] parts = token.Split('.');
				if(parts.Length >= 2)
				{
					token = parts[1];
					token = token.Replace('-', '+').Replace('_', '/');
					while(token.Length % 4 != 0)
						token += "=";
	
					try
					{
						var byteArray = Convert.FromBase64String(token);
						var tokenStr = Encoding.UTF8.GetString(byteArray);
	
						var serializer = new JavaScriptSerializer();
						result = serializer.DeserializeObject(tokenStr) as IDictionary<string, object>;
						info.email = result["email"] as string;
						info.fullname = result["name"] as string;
						Result.finishStep(info);
					}
					catch(Exception ex)
					{
						Logging.PTLog("Can't parse Google id_token to receive email: {0}", ex);
						throw;
					}
				}
			}
			catch(Exception ex)
			{
				Result.Exception = ex;
			}
		}

		/// <summary>
		/// Requests a code response with openid, profile and email scopes. The query is url-encoded
		/// by the collection's ToString before UriBuilder joins it to authURL.
		/// </summary>
		private string prepareGoogleAuthUrl()
		{
			NameValueCollection form = HttpUtility.ParseQueryString("");
			form["client_id"] = appId;
			form["redirect_uri"] = _redirectURL;
			form["response_type"] = "code";
			form["scope"] = "openid profile email";

			UriBuilder ub = new UriBuilder(authURL);
			ub.Query = form.ToString();
			return ub.ToString();
		}

		/// <summary>
		/// Sleeps 300 ms to let the request arrive, then reads the available bytes, or up to 8192
		/// if none are reported. Every connection gets a 302 redirect. Only a request starting with
		/// "GET /?" is taken as the callback; any other re-arms accept for the next connection.
		/// </summary>
		private void googleWaitTokenTcp(IAsyncResult ar)
		{
			TcpListener tcpListener = ar.AsyncState as TcpListener;

			try
			{
				using(TcpClient client = tcpListener.EndAcceptTcpClient(ar))
				{
					using(var stream = client.GetStream())
					{
						Thread.Sleep(300);
						var len = client.Available;
						if(len == 0)
							len = 8192;

						byte[] buffer = new byte[len];
						len = stream.Read(buffer, 0, buffer.Length);
						string request = System.Text.Encoding.UTF8.GetString(buffer, 0, len);

						string localUrl = string.Format(GOOGLE_REDIRECT_URL, LicenseManager.License.GetWebDomain());
						string redirectResponse = string.Format("HTTP/1.1 302 Found\nLocation: {0}\n", localUrl);
						buffer = Encoding.UTF8.GetBytes(redirectResponse);
						stream.Write(buffer, 0, buffer.Length);
						stream.Flush();

						client.Close();

						//	start of message URL must be "GET /?"
						if(request.StartsWith("GET /?"))
						{
							stopListener();
							// 6 is the length of "GET /?", so the query and the rest of the
							// request remain for ParseQueryString to read code from.
							request = request.Substring(6);
							var parsedQuery = HttpUtility.ParseQueryString(request);
							if(string.IsNullOrEmpty(parsedQuery["code"]))
							{
								Logging.PTLog("Failed to recognize respone: " + request);
								throw new Exception(Strings.license_commonError);
							}

							Result.finishStep(new UserInfo{code = parsedQuery["code"]});
							return;
						}
					}
				}

				tcpListener.BeginAcceptTcpClient(googleWaitTokenTcp, tcpListener);
			}
			catch(ObjectDisposedException) // some operation on closed tcp may be initiated after stop in delegate - ignore this exceptions
			{
			}
			catch(IOException)
			{
			}
			catch(InvalidOperationException)
			{
			}
			catch(Exception ex)
			{
				// Any other error stops listening and fails the flow.
				stopListener();
				Result.Exception = ex;
			}
		}
	}
}
