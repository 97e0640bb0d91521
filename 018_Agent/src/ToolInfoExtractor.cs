using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using ToolboxCommon;

namespace Agent
{
	/// <summary>
	/// Reads the tools' infos from the exes in the install folder. Each exe is loaded in another
	/// AppDomain, so its assembly can be unloaded again; its info is the ResourceDictionary
	/// "ToolInfo.xaml" at the root of its assembly (the keys are listed in the README):
	/// toolID (required), toolName, description, keywords, nontranslatedKeywords (words split on ';'),
	/// tags (ToolTag names split on ';'), group, showNewLabel, hidePrefsMenu, runAction (a
	/// CustomRunActions.RunAction name), menuItems (an array of ToolMenuItem), icon and activeIcon
	/// (resource paths in the tool's assembly; icon defaults to Images/appIcon.ico).
	/// </summary>
	internal static class ToolInfoExtractor
	{
		internal static string InstallLocation => Utils.getInstallLocation();

		/// <summary>
		/// The agent version registered before this start; null on the first start after a clean
		/// installation (App.OnStartup registers the version then).
		/// </summary>
		internal static string PreviousVersion => App.IsFirstLaunch ? null : UpdaterLogic.getRegLastVersion(ToolsIDs.ToolboxAgent)?.ToString();

		/// <summary>
		/// Full scan: every exe of the install folder that has a tool info gives one tool.
		/// </summary>
		internal static void loadToolsInfo(List<ToolInfo> tools, bool loadImages)
		{
			AppDomain ad = AppDomain.CreateDomain("toolInfoExtractDomain");
			try {
				foreach (string module in Directory.GetFiles(InstallLocation, "*.exe")) {
					ToolInfoWrap wrap = loadToolInfoWrap(module, loadImages, ad);
					if (wrap != null && tools.FirstOrDefault(x => x.toolID == wrap.toolID) == null)
						tools.Add(new ToolInfo(wrap, loadImages));
				}
			} finally {
				AppDomain.Unload(ad);
			}
		}

		/// <summary>
		/// Reads one exe's tool info in the given domain; null when the exe is no tool. The icons
		/// are always read and put in the tools cache (a tool found by a background scan shows its
		/// icon at once); loadImages tells whether the caller builds the images now.
		/// </summary>
		internal static ToolInfoWrap loadToolInfoWrap(string exePath, bool loadImages, AppDomain domain)
		{
			try {
				domain.SetData("path", exePath);
				domain.SetData("wrap", null);
				domain.DoCallBack(extractCrossDomain);
				var wrap = domain.GetData("wrap") as ToolInfoWrap;
				if (wrap != null)
					ToolsCenter.addCachedImages(wrap.images, true);
				return wrap;
			} catch (Exception ex) {
				Logging.PTLog("Can't read tool info of {0}: {1}", exePath, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Runs in the extraction domain.
		/// </summary>
		private static void extractCrossDomain()
		{
			string path = AppDomain.CurrentDomain.GetData("path") as string;
			try {
				Assembly asm = Assembly.LoadFrom(path);
				string asmName = asm.GetName().Name;
				ResourceDictionary rd = loadInfoDictionary(asmName);
				string id = rd?["toolID"] as string;
				if (string.IsNullOrEmpty(id))
					return;

				var wrap = new ToolInfoWrap {
					toolID = id,
					installPath = path,
					toolName = rd["toolName"] as string ?? id,
					description = rd["description"] as string ?? "",
					keywords = splitList(rd["keywords"]),
					nontranslatedKeywords = splitList(rd["nontranslatedKeywords"]),
					tags = new ToolsTags(rd["tags"] as string),
					group = rd["group"] as string,
					showNewLabel = rd["showNewLabel"] as bool? ?? false,
					hidePrefsMenu = rd["hidePrefsMenu"] as bool? ?? false,
					runAction = rd["runAction"] as string,
					menuItems = rd["menuItems"] as ToolMenuItem[],
					licenseApplyInfo = Utils.createLicenseApplyInfo(asm).getFlags(),
				};

				// The same dictionary read in the neutral (English) culture gives the invariant
				// name and keywords that search falls back to.
				CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
				Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
				try {
					ResourceDictionary inv = loadInfoDictionary(asmName);
					wrap.invariantToolName = inv?["toolName"] as string ?? wrap.toolName;
					wrap.invariantKeywords = splitList(inv?["keywords"]);
				} finally {
					Thread.CurrentThread.CurrentUICulture = culture;
				}

				addImage(wrap, asmName, rd["icon"] as string ?? "Images/appIcon.ico", id + ToolsCenter.toolExtension);
				addImage(wrap, asmName, rd["activeIcon"] as string, id + ".active" + ToolsCenter.toolExtension);
				AppDomain.CurrentDomain.SetData("wrap", wrap);
			} catch (BadImageFormatException) {
				// Not a .NET program.
			} catch (Exception ex) {
				Logging.PTLog("Can't extract tool info from {0}: {1}", path, ex);
			}
		}

		private static ResourceDictionary loadInfoDictionary(string asmName)
		{
			try {
				return Application.LoadComponent(new Uri($"/{asmName};component/ToolInfo.xaml", UriKind.Relative)) as ResourceDictionary;
			} catch (IOException) {
				return null; // no ToolInfo.xaml: not a tool
			}
		}

		private static void addImage(ToolInfoWrap wrap, string asmName, string resourcePath, string key)
		{
			if (string.IsNullOrEmpty(resourcePath))
				return;
			var info = Application.GetResourceStream(new Uri($"/{asmName};component/{resourcePath}", UriKind.Relative));
			if (info == null)
				return;
			using (var ms = new MemoryStream()) {
				info.Stream.CopyTo(ms);
				wrap.images[key] = ms.ToArray();
			}
		}

		private static string[] splitList(object value)
		{
			return (value as string)?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray() ?? new string[0];
		}
	}
}
