using System;
using ToolboxCommon;
using ToolboxCommon.License;

namespace Agent
{
	/// <summary>
	/// What the agent knows of a tool, as its ToolInfo.xaml declares it (see ToolInfoExtractor).
	/// Serializable both for the AppDomain hop and for the tools cache (XmlSerializer).
	/// </summary>
	[Serializable]
	public class ToolInfoBase
	{
		public string toolID { get; set; }
		public string toolName { get; set; }
		public string description { get; set; }
		public string installPath { get; set; }
		public bool showNewLabel { get; set; }
		public bool hidePrefsMenu { get; set; }
		public LicenseApplyInfoFlags licenseApplyInfo { get; set; }
		public ToolMenuItem[] menuItems { get; set; }
		public string group { get; set; }
		public ToolsTags tags { get; set; } = new ToolsTags();
		public string[] keywords { get; set; }
		public string invariantToolName { get; set; }
		public string[] invariantKeywords { get; set; }
		public string[] nontranslatedKeywords { get; set; }
	}

	/// <summary>
	/// A tool's info as read from its exe (in another AppDomain): the base info, the run action as
	/// text and the icons' bytes, keyed as the tools cache names them.
	/// </summary>
	[Serializable]
	public class ToolInfoWrap : ToolInfoBase
	{
		public string runAction { get; set; }
		public System.Collections.Generic.Dictionary<string, byte[]> images { get; set; } = new System.Collections.Generic.Dictionary<string, byte[]>();
	}

	public enum InfoItemType { Tool, Group }

	public interface IInfoItem
	{
		InfoItemType ItemType { get; }
		string Name { get; }
		string Id { get; }
	}

	/// <summary>
	/// A view of a tool that follows its info: ToolInfo calls it on each change.
	/// </summary>
	public interface IToolDependent
	{
		void updateToolInfo(ToolInfo tool, ToolsProperties props);
		void updateLicenseState();
	}

	/// <summary>
	/// The parts of a ToolInfo that can change. Each member's name is the ToolInfoWrap property it
	/// stands for (ToolInfo.updateInfo compares them by name); NonSerialized members have no such
	/// property and are not compared.
	/// </summary>
	[Flags]
	public enum ToolsProperties
	{
		[NonSerialized] None = 0,
		ToolName = 1 << 0,
		Description = 1 << 1,
		InstallPath = 1 << 2,
		ShowNewLabel = 1 << 3,
		HidePrefsMenu = 1 << 4,
		LicenseApplyInfo = 1 << 5,
		MenuItems = 1 << 6,
		Group = 1 << 7,
		Tags = 1 << 8,
		[ComparerToolInfo(typeof(ToolInfo.CompareStringsList))] Keywords = 1 << 9,
		InvariantToolName = 1 << 10,
		[ComparerToolInfo(typeof(ToolInfo.CompareStringsList))] InvariantKeywords = 1 << 11,
		[ComparerToolInfo(typeof(ToolInfo.CompareStringsList))] NontranslatedKeywords = 1 << 12,
		[ComparerToolInfo(typeof(ToolInfo.CompareRunActions))] RunAction = 1 << 13,
		[NonSerialized] Image = 1 << 14,
		[NonSerialized] ToolState = 1 << 15,
		[NonSerialized] ALL = ~0,
	}

	/// <summary>
	/// Names the IComparerToolInfo that compares a ToolsProperties member instead of Equals.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ComparerToolInfoAttribute : Attribute
	{
		public ComparerToolInfoAttribute(Type comparerType)
		{
			ComparerType = comparerType;
		}

		public Type ComparerType { get; }
	}

	public interface IComparerToolInfo
	{
		/// <summary>
		/// Copies the property from other when it differs; returns whether it did.
		/// </summary>
		bool compareAndSet(ToolInfo info, ToolInfoWrap other, string propertyName);
	}

	/// <summary>
	/// How a tool was launched from the agent; ToolsUtils.launchTool turns it into the tool's
	/// launch-source argument.
	/// </summary>
	public enum LaunchType { ByButtonClick, ByContextMenu, ByShortcut, ByUpdateRestart }

	public enum DragState { Starting, Dragging, Finish, Cancel }

	/// <summary>
	/// What a drop over the agent would do; None lets the caller look further, StopAction refuses.
	/// </summary>
	public enum DragAction { Normal, None, StopAction, WillAdd, WillRemove, AddToFavs, Remove }

	public enum AnimationDirection { None, ForcedNoAnimation, ToLeft, ToRight, Forward, Backwards }
}

namespace Agent.Views
{
	public enum ToolViews { Dashboard, Library, Recent }
}

namespace Agent.UI
{
	public enum LibraryViewTypes { List, Grid }
}
