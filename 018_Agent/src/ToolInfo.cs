/*
 * Keeps the runtime state of one tool entry: its icons, its Off/On/Permanent state and the
 * dependents that must hear about every change. An instance is built from a ToolInfoWrap by
 * copying the ToolInfoBase properties. updateInfo later refreshes it by walking the
 * ToolsProperties enum and comparing each member with the incoming wrap, either by reflection or
 * through a comparer named in an attribute, and collects a flag set of what changed. That set
 * reaches each registered IToolDependent through updateDependencies. Entering or leaving Permanent
 * also updates ToolsCenter.Permanents and writes or deletes a PNG snapshot in a per-user cache
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon;
using Task = System.Threading.Tasks.Task;

namespace Agent
{
	[Serializable]
	public class ToolInfo : ToolInfoBase, IInfoItem
	{

		/// <summary>
		/// Per-user folder for the PNG snapshots of working images of Permanent tools, one file per
		/// toolID.
		/// </summary>
		internal static readonly string PERMANENT_CACHE_PATH = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElratixToolbox", "Agent", "PermanentsCache");
		/// <summary>
		/// Base icon size; loadImage multiplies it by the value from Utils.getDpi before picking a
		/// frame.
		/// </summary>
		public static readonly double DefaultToolIconSize = 64;

		/// <summary>
		/// Runtime-only fields are marked NonSerialized, so serialized copies carry only the base
		/// tool data.
		/// </summary>
		[NonSerialized]
		private ToolStates _state;

		/// <summary>
		/// _image is the idle icon, _imageActive the active variant and _imageWorking a runtime
		/// image that wins while active; see Image.
		/// </summary>
		[NonSerialized]
		private ImageSource _image;
		[NonSerialized]
		private ImageSource _imageActive;
		[NonSerialized]
		private ImageSource _imageWorking;

		public CustomRunActions.RunAction runAction { get; set; }

		public ImageSource ImageOriginal { get => _image; }

		[NonSerialized]
		private List<IToolDependent> _dependent = new List<IToolDependent>();

		public ToolInfo()
		{
		}

		/// <summary>
		/// Copies every public ToolInfoBase property from the wrap by reflection. runAction arrives
		/// as a string and is parsed separately.
		/// </summary>
		internal ToolInfo(ToolInfoWrap wrap, bool loadImage)
		{
			foreach (var pi in typeof(ToolInfoBase).GetProperties()) {
				pi.SetValue(this, pi.GetValue(wrap));
			}
			if (loadImage) {
				loadImageFromData();
			}
			// Writes the field directly, bypassing the State setter, so no dependent is notified
			// and nothing is added to recents.
			_state = 0;
			runAction = CustomRunActions.parseRunAction(wrap.runAction);
		}

		internal void assignSingleImage(ImageSource image)
		{
			// All three slots share one image, so Image returns it in every state.
			_image = _imageActive = _imageWorking = image;
		}

		/// <summary>
		/// The return value reflects only the idle icon; a missing active icon is covered by the
		/// fallback in Image.
		/// </summary>
		internal bool loadImageFromData()
		{
			_image = loadImage(toolID + ToolsCenter.toolExtension);
			_imageActive = loadImage(toolID + ".active" + ToolsCenter.toolExtension);
			return (_image != null);
		}

		/// <summary>
		/// Errors are logged and reported, then null is returned, so a broken cache entry leaves
		/// the tool without an icon instead of throwing.
		/// </summary>
		private ImageSource loadImage(string key)
		{
			try {
				var img = ToolsCenter.getCachedImage(key);
				if (img != null) {
					var dpi = Utils.getDpi(App.MainWnd, true);
					return Utils.loadIconFrame(img, DefaultToolIconSize * dpi);
				}
			} catch (Exception ex) {
				Logging.PTLog("Failed to load tool image {0}", ex);
				CEP.log("AgentCacheError", null, new CEPDictionary { { "Error", ex.ToString() } });
			}
			return null;
		}

		/// <summary>
		/// A new dependent at once receives ALL so it can sync from the full state; adding it again
		/// does nothing.
		/// </summary>
		internal void addDependent(IToolDependent dep)
		{
			if (!_dependent.Contains(dep)) {
				_dependent.Add(dep);
				dep.updateToolInfo(this, ToolsProperties.ALL);
			}
		}

		internal void removeDependent(IToolDependent dep)
		{
			_dependent.Remove(dep);
		}

		internal void updateLicenseStates()
		{
			foreach (var i in _dependent) {
				i.updateLicenseState();
			}
		}

		/// <summary>
		/// Reloads icons, then checks each ToolsProperties member not marked NonSerialized. A
		/// failing member is logged and skipped so the rest still update. The union of changed
		/// flags is returned and sent to dependents.
		/// </summary>
		internal ToolsProperties updateInfo(ToolInfoWrap newInfo)
		{
			loadImageFromData();
			ToolsProperties result = ToolsProperties.None;
			var type = typeof(ToolsProperties);
			foreach (var name in Enum.GetNames(type)) {
				try {
					var fld = type.GetField(name);
					if (fld.GetCustomAttribute<NonSerializedAttribute>() != null)
						continue;
					var enumValue = (ToolsProperties)fld.GetValue(type);
					compareAndSet(name, newInfo, enumValue, ref result);
				} catch (Exception ex) {
					Logging.PTLog($"Failed to get info for {name}: {ex}");
				}
			}

			if (newInfo.showNewLabel) {
				// Goes through the property, which always notifies dependents of ShowNewLabel; the
				// wrap can only switch the label on here.
				IsNewLabelShown = true;
			}

			updateDependencies(result);
			return result;
		}

		/// <summary>
		/// A member with ComparerToolInfoAttribute gets a fresh comparer from its parameterless
		/// constructor, which both decides and applies the change. Otherwise the same-named wrap
		/// property, matched ignoring case, is compared with Equals and copied on difference.
		/// Errors are logged with the tool id and rethrown to updateInfo.
		/// </summary>
		private void compareAndSet(string name, ToolInfoWrap other, ToolsProperties enumValue, ref ToolsProperties result)
		{
			PropertyInfo pi;
			try {
				ComparerToolInfoAttribute attr = typeof(ToolsProperties).GetField(name).GetCustomAttribute(typeof(ComparerToolInfoAttribute)) as ComparerToolInfoAttribute;
				if (attr != null) {
					if ((attr.ComparerType.GetConstructor(new Type[] { }).Invoke(new object[] { }) as IComparerToolInfo).compareAndSet(this, other, name)) {
						result = result | enumValue;
					}
					return;
				}
			} catch {
				Logging.PTLog("Can't process Comparer logic for {0}.{1}", toolID, name);
				throw;
			}

			pi = typeof(ToolInfoWrap).GetProperties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase));
			try {
				var val = pi.GetValue(this);
				var otherval = pi.GetValue(other);
				bool changed = false;
				// Null against "x" counts as a change, as does "x" against null; null against null
				// does not.
				if (val == null) {
					if (otherval != null) {
						changed = true;
					}
				} else {
					changed = !val.Equals(otherval);
				}
				if (changed) {
					result = result | enumValue;
					pi.SetValue(this, otherval);
				}
			} catch {
				Logging.PTLog("Can't use value for {0}.{1}", toolID, name);
				throw;
			}
		}


		/// <summary>
		/// The wrap stores the run action as text, so it is parsed before comparing with the
		/// current runAction value.
		/// </summary>
		internal class CompareRunActions : IComparerToolInfo
		{
			public bool compareAndSet(ToolInfo info, ToolInfoWrap other, string propertyName)
			{
				PropertyInfo info1 = typeof(ToolInfo).GetProperties().FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.InvariantCultureIgnoreCase));
				PropertyInfo info2 = typeof(ToolInfoWrap).GetProperties().FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.InvariantCultureIgnoreCase));
				CustomRunActions.RunAction val1 = (CustomRunActions.RunAction)info1.GetValue(info);
				CustomRunActions.RunAction val2 = CustomRunActions.parseRunAction(info2.GetValue(other) as string);
				if (val1 != val2) {
					info1.SetValue(info, val2);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Order is ignored: {"a","b"} against {"b","a"} is unchanged, while {"a","b"} against
		/// {"a","c"} changes when "b" is not found. A length difference or one null side also
		/// counts as a change.
		/// </summary>
		internal class CompareStringsList : IComparerToolInfo
		{
			public bool compareAndSet(ToolInfo info, ToolInfoWrap other, string propertyName)
			{
				PropertyInfo info2 = typeof(ToolInfoWrap).GetProperties().FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.InvariantCultureIgnoreCase));
				string[] list1 = info2.GetValue(info) as string[];
				string[] list2 = info2.GetValue(other) as string[];
				bool changed = false;
				if (list1 == null)
					changed = (list2 != null);
				else {
					if ((list2 == null) || list1.Length != list2.Length)
						changed = true;
					else {
						for (int i = 0; !changed && i < list1.Length; ++i) {
							changed = (list2.FirstOrDefault(x => x == list1[i]) == null);
						}
					}
				}
				if (changed) {
					info2.SetValue(info, list2);
				}
				return changed;
			}
		}



		public InfoItemType ItemType {
			get { return InfoItemType.Tool; }
		}

		public string Name {
			get { return toolName; }
		}

		public string Id {
			get { return toolID; }
		}

		internal string getPermanentImageName()
		{
			return Path.Combine(PERMANENT_CACHE_PATH, string.Concat(this.toolID, ".png"));
		}

		private void updateDependencies(ToolsProperties props)
		{
			foreach (var dep in _dependent) {
				dep.updateToolInfo(this, props);
			}
		}

		/// <summary>
		/// Both On and Permanent count as active.
		/// </summary>
		internal bool IsActive {
			get { return (State == ToolStates.On) || (State == ToolStates.Permanent); }
		}

		internal ToolStates State {
			get {
				return _state;
			}

			// Leaving Permanent drops the working image, unregisters the tool and deletes its
			// snapshot before the new value is stored. Becoming active clears the new label. On
			// and Permanent add the tool to recents, and Permanent also re-registers it and
			// restores the snapshot. Dependents always receive ToolState and Image.
			set {
				if (_state == value)
					return;

				if (_state == ToolStates.Permanent) {
					_imageWorking = null;
					ToolsCenter.Permanents.remove(this);
					deletePermanentImage();
				}
				_state = value;
				ToolsProperties updated = ToolsProperties.ToolState | ToolsProperties.Image;
				if (showNewLabel && IsActive) {
					// Writes the base field directly, so the flag joins the single notification
					// below instead of causing its own.
					showNewLabel = false;
					updated |= ToolsProperties.ShowNewLabel;
				}
				switch (_state) {
					case ToolStates.On:
						ToolsUtils.addToRecent(this);
						break;
					case ToolStates.Permanent:
						ToolsCenter.Permanents.add(this);
						ToolsUtils.addToRecent(this);
						// Null when there is no snapshot or it fails to load; Image then falls
						// back to the active or idle icon.
						_imageWorking = loadPermanentImage();
						break;
					case ToolStates.Off:
					default:
						break;
				}
				updateDependencies(updated);
			}
		}

		internal ImageSource Image {
			get {
				switch (State) {
					case ToolStates.On:
					case ToolStates.Permanent:
						return _imageWorking ?? _imageActive ?? _image;
					default:
						return _image;
				}
			}
			// Only a Permanent tool persists the working image; in other states it lives in memory
			// alone.
			set {
				_imageWorking = value;
				if (_state == ToolStates.Permanent) {
					savePermanentImage(value);
				}
				updateDependencies(ToolsProperties.Image);
			}
		}

		private void deletePermanentImage()
		{
			var snaphot = getPermanentImageName();
			// Errors are ignored, so an undeletable snapshot stays and may be loaded the next time
			// the tool turns Permanent.
			try {
				if (System.IO.File.Exists(snaphot)) {
					System.IO.File.Delete(snaphot);
				}

			} catch {

			}
		}
		private void savePermanentImage(ImageSource img)
		{
			System.IO.Directory.CreateDirectory(PERMANENT_CACHE_PATH);
			// Only BitmapSource images can be encoded; others are skipped and any older snapshot
			// is kept.
			var bi = img as BitmapSource;
			if (bi != null) {
				var path = getPermanentImageName();
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bi));

				using (var fileStream = System.IO.File.Create(path)) {
					encoder.Save(fileStream);
					fileStream.Flush();
					fileStream.Close();
				}
			}
		}

		private ImageSource loadPermanentImage()
		{
			var snaphot = getPermanentImageName();
			if (System.IO.File.Exists(snaphot)) {
				try {
					var bi = new BitmapImage();
					bi.BeginInit();
					// OnLoad reads the whole file during EndInit and releases it, which lets
					// deletePermanentImage remove the file later.
					bi.CacheOption = BitmapCacheOption.OnLoad;
					bi.UriSource = new Uri(snaphot);
					bi.EndInit();
					return bi;
				} catch {
				}
			}
			return null;
		}

		internal bool hasTag(ToolTag tag)
		{
			// All matches every tool and New follows the label flag; other tags are looked up in
			// tags.
			switch (tag) {
				case ToolTag.All:
					return true;
				case ToolTag.New:
					return showNewLabel;
				default:
					return tags.hasTag(tag);
			}
		}

		internal bool IsNewLabelShown {
			get {
				return showNewLabel;
			}
			// Notifies even when the value is unchanged.
			set {
				showNewLabel = value;
				updateDependencies(ToolsProperties.ShowNewLabel);
			}
		}
	}
}
