using fmWPFBase.Image;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace bridaLia.DataBinding
{
	/// <summary>
	/// Represents an application prepare mode item for UI. It contains a label, an image and logic to switch between
	/// requested image and its negative form.
	/// </summary>
	public class PrepareModeItem : INotifyPropertyChanged
	{
		#region Private fields

		private readonly string mLabel;
		private System.Windows.Media.ImageSource mIcon;
		private System.Windows.Media.ImageSource mIconNeg;

		#endregion

		#region Public read-only properties

		/// <summary>
		/// Simple identifier string. Represents it in the WPF item model.
		/// </summary>
		public string ModeKey
		{
			get;
		}

		/// <summary>
		/// The translated label
		/// </summary>
		public string Label
		{
			get
			{
				// Translated on every read, so the label follows the current language.
				return MultiLanguageUtil.TranslateStringID(mLabel);	
			}
		}

		/// <summary>
		/// The image source key
		/// </summary>
		public string ImageSrc
		{
			get;
		}

		/// <summary>
		/// The image. Used for normal display usecases: Not selected
		/// </summary>
		public System.Windows.Media.ImageSource Icon
		{
			get
			{
				if (mIcon == null)
					mIcon = ImageHandler.GetImage(ImageSrc);

				return mIcon;
			}
		}

		/// <summary>
		/// The image negative. Used for special display usecases e.g.: Selected state.
		/// </summary>
		public System.Windows.Media.ImageSource IconNeg
		{
			get
			{
				if (mIconNeg == null)
					mIconNeg = ImageHandler.GetImage(ImageSrc, true);

				return mIconNeg;
			}
		}

		/// <summary>
		/// Updates the toggle image - Selected or deselected image
		/// </summary>
		public void UpdateToggledImage(bool isChecked)
		{
			// Overwrites mIcon, so Icon shows the negative image while checked. IconNeg is
			// unaffected.
			if (isChecked)
				mIcon = ImageHandler.GetImage(ImageSrc, true);
			else
				mIcon = ImageHandler.GetImage(ImageSrc, false);

			// Update property
			NotifyPropertyChanged(nameof(Icon));
		}
		/// <summary>
		/// The group category of the mode. Cannot be modified. Determined by App user settings.
		/// </summary>
		public PrepareModeCategory Category
		{
			get;
		}

		/// <summary>
		/// true, if mode supportes multiple part selections, otherwise false.
		/// </summary>
		public bool SupportMultipleParts
		{
			get;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public PrepareModeItem(string modeKey, string label, string imageSrc, PrepareModeCategory category, bool supportMultipleParts = false)
		{
			ModeKey = modeKey;
			mLabel = label;
			ImageSrc = imageSrc;
			Category = category;
			SupportMultipleParts = supportMultipleParts;
		}
		#endregion

		#region System overrides

		/// <summary>
		/// Implementation for < ComboBox.Item(itemIndex) == selectedItem >.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			PrepareModeItem item = obj as PrepareModeItem;
			if (item == null)
				return false;

			// Equality uses ModeKey only, while the hash uses the translated Label. After a
			// language change an item's hash changes, even inside a hashed collection.
			if (ModeKey == null && item.ModeKey == null)
				return true;
			else if (ModeKey == null && item.ModeKey != null)
				return false;
			else if (ModeKey != null && item.ModeKey == null)
				return false;

			return ModeKey.Equals(item.ModeKey); 
		}

		/// <summary>
		/// Returns the hash code produced by ToString method.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		/// <summary>
		/// Returns the Label content. Used by default ComboBox ItemsTemplate binding.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Label;
		}
		#endregion

		#region Events

		/// <summary>
		/// Events fires when a application bound property value is modified
		/// used to refresh the UI model after
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Work functions

		/// <summary>
		/// Raises PropertyChanged events
		/// </summary>
		/// <param name="propertyName"></param>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (string.IsNullOrEmpty(propertyName))
				return;

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}

	/// <summary>
	/// Access to prepare mode keys and items.
	/// The category of each mode is read from the global setting "prepare_" + modeKey.
	/// </summary>
	public static class PrepareMode
	{
		/// <summary>
		/// Defines whether a PrepareMode was created which is marked as hidden.
		/// </summary>
		private static bool sHasHiddenModes = false;
		/// <summary>
		/// Items are cached per mode id with their category read once from the settings. After the
		/// settings change, ResetPrepareModes must be called for new categories to take effect.
		/// </summary>
		private static Dictionary<string, PrepareModeItem> sPrepareModes = new Dictionary<string, PrepareModeItem>(12);

		/// <summary>
		/// Resets PrepareModes e.g. after USerSettings have changed.
		/// </summary>
		public static void ResetPrepareModes()
		{
			// The flag is cleared together with the cache, since it is set only while items are
			// being created.
			sHasHiddenModes = false;
			sPrepareModes?.Clear();
		}
		/// <summary>
		/// Gets the data items for the chosen pPart. Is for single select usecases only.
		/// </summary>
		/// <param name="nPart">The part to pick it for.</param>
		/// <returns></returns>
		public static List<PrepareModeItem> GetPrepareModeItems(NestedPart nPart)
		{
			// The order in which items are added is the order of the entries shown.
			if (nPart == null)
				return new List<PrepareModeItem>(0);

			// Collect prepare mode items
			var result = new List<PrepareModeItem>(10)
				{
					GetPrepareModeItem(PrepareMode.PartType),
					GetPrepareModeItem(PrepareMode.PartProps)
				};

			// Set main direction
			if (nPart.SetMainDirAllowed)
			{
				result.Add(GetPrepareModeItem(PrepareMode.MainDir));
			}

			// Set occlusal dir, is allowed
			result.Add(GetPrepareModeItem(PrepareMode.OccDir));

			// Set prep lines, is allowed
			result.Add(GetPrepareModeItem(PrepareMode.Prepline));

			// Add pontics item, if PartType is a Bridge
			bool addPonitcs = true;
			// Pontics are added when the part or its type is unknown. They are left out only when
			// the type is known and its construction is not CrownBridge.
			if (nPart?.Part != null)
			{
				IPartType pt = nPart.Part.Type;
				if (pt != null)
				{
					addPonitcs = pt.Construction == ConstructionType.CrownBridge;
				}
			}

			if (addPonitcs)
			{
				result.Add(GetPrepareModeItem(PrepareMode.Pontic));
			}

			// Implant interface
			if (nPart?.Part != null)
			{
				// IsFromBaseType also accepts types derived from these abutment base types.
				IPartType pt = nPart.Part.Type;
				// Add interface item, if PartType is an abutment
				if (pt != null &&
					(pt.IsFromBaseType(Sylenix.Dental.PartType.Abutment()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.AbutmentBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.AbutmentCrown()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.AbutmentCrownBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.ReducedAbutmentCrown()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.ReducedAbutmentCrownBridge())))
				{
					result.Add(GetPrepareModeItem(PrepareMode.ImplantInterface));
				}
			}

			// Set holes
			result.Add(GetPrepareModeItem(PrepareMode.Hole));

			// Set feature curves
			if (nPart?.Part != null)
			{
				IPartType pt = nPart.Part.Type;
				if (pt != null &&
					(pt.IsFromBaseType(Sylenix.Dental.PartType.AbutmentBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.AbutmentCrownBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.ReducedAbutmentCrownBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.CopingBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.CrownBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.LowerDenture()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.Model()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.OnlayBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.OnlayCrownBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.UpperDenture()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.Bitesplint()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.VeneerBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.SecondaryTelescopeBridge()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.BitesplintTooth()) ||
					pt.IsFromBaseType(Sylenix.Dental.PartType.ThimbleBridge())))
				{
					result.Add(GetPrepareModeItem(PrepareMode.FeatureCurve));
				}
			}

			// The flag stays set once any hidden mode was created, even when it comes from the
			// cache. Until ResetPrepareModes, filtering then runs on every call. Only category No
			// is filtered; None stays visible.
			if (!sHasHiddenModes)
				return result;

			List<PrepareModeItem> resultVisible = new List<PrepareModeItem>(result.Count);
			foreach (var item in result)
			{
				if (item == null)
					continue;
				else if (item.Category == PrepareModeCategory.No)
					continue;

				resultVisible.Add(item);
			}
			return resultVisible;
		}

		/// <summary>
		/// Gets the data items for the chosen parts.
		/// </summary>
		/// <param name="nParts"></param>
		/// <returns></returns>
		public static List<PrepareModeItem> GetPrepareModeItemsMultipleParts(List<NestedPart> nParts)
		{
			if (nParts.IsNullOrEmpty())
				return new List<PrepareModeItem>(0);

			// Only part type and properties are offered for several parts. These are the two items
			// created with supportMultipleParts true.
			var result = new List<PrepareModeItem>()
				{
					GetPrepareModeItem(PrepareMode.PartType),
					GetPrepareModeItem(PrepareMode.PartProps)
				};

			if (!sHasHiddenModes)
				return result;

			List<PrepareModeItem> resultVisible = new List<PrepareModeItem>(result.Count);
			foreach (var item in result)
			{
				if (item == null)
					continue;
				else if (item.Category == PrepareModeCategory.No)
					continue;

				resultVisible.Add(item);
			}
			return resultVisible;
		}

		/// <summary>
		/// Placeholder for all prepare mode as string ids for ProperMode.Id versus PropeerMode.Label sollutions.
		/// </summary>
		public const string PartType = "partType";
		public const string PartProps = "partProps";
		public const string MainDir = "mainDir";
		public const string OccDir = "occDir";
		public const string Prepline = "prepLine";
		public const string Pontic = "pontic";
		public const string ImplantInterface = "implantInterface";
		public const string Hole = "hole";
		public const string FeatureCurve = "featureCurve";
		public const string NextPart = "nextPart";
		public const string CheckOK = "checkOK";

		/// <summary>
		/// Ids without a case here, such as NextPart or CheckOK, return null and are not cached.
		/// </summary>
		private static PrepareModeItem GetPrepareModeItem(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;

			PrepareModeItem item;
			if (sPrepareModes.TryGetValue(id, out item))
				return item;

			switch(id)
			{
				case PartType:
					item = new PrepareModeItem(PartType, "General_PartType|Part type", "ChangePartType_64", UserSettingToCategory(PartType), true);
				break;
				case PartProps:
					item = new PrepareModeItem(PartProps, "ComponentAdmin_Properties|Properties", "partinfo_64", UserSettingToCategory(PartProps), true);
				break;
				case MainDir:
					item = new PrepareModeItem(MainDir, "Milling_MainDir|Main direction", "millingDir_64", UserSettingToCategory(MainDir));
				break;
				case OccDir:
					item = new PrepareModeItem(OccDir, "Dental_Occlusal|Occlusal", "occlusalDir_64", UserSettingToCategory(OccDir));
				break;
				case Prepline:
					item = new PrepareModeItem(Prepline, "Dental_PreparationLines|Preparation lines", "ShowOperationFeatureDetection_64", UserSettingToCategory(Prepline));
				break;
				case Pontic:
					item = new PrepareModeItem(Pontic, "Dental_Pontics|Pontics", "pontic_64", UserSettingToCategory(Pontic));
				break;
				case ImplantInterface:
					item = new PrepareModeItem(ImplantInterface, "Dental_InterfaceGeometry|Implant interface", "screwChannel_64", UserSettingToCategory(ImplantInterface));
				break;
				case Hole:
					item = new PrepareModeItem(Hole, "Dental_Holes|Holes", "hole_64", UserSettingToCategory(Hole));
				break;
				case FeatureCurve:
					item = new PrepareModeItem(FeatureCurve, "Dental_Feature_Curves|Feature curves", "featureCurve_64", UserSettingToCategory(FeatureCurve));
				break;
			}

			if (item != null)
			{
				sPrepareModes.Add(id, item);

				// Hidden items are still cached and returned here. Callers filter them using this
				// flag.
				if(item.Category == PrepareModeCategory.No)
					sHasHiddenModes = true;
			}

			return item;
		}

		/// <summary>
		/// Defines whether prepareModeItem is visible by converting the user setting Category
		/// </summary>
		/// <param name="modeKey">The id of the modeItem.</param>
		/// <returns></returns>
		private static PrepareModeCategory UserSettingToCategory(string modeKey)
		{
			if (string.IsNullOrEmpty(modeKey))
				return PrepareModeCategory.None;

			// For example, Hole reads the setting "prepare_hole".
			string key = "prepare_" + modeKey;

			var ag = Sylenix.Dental.AppGlobals.Instance();
			if (ag == null)
				return PrepareModeCategory.None;

			var cat = ag.GetValue(key);
			if (cat == null)
				return PrepareModeCategory.None;

			// The setting must hold a boxed int; any other boxed type throws on unboxing. 0 hides
			// the mode, 1 is Base, 2 is Advanced.
			switch((int)cat)
			{
				case 0:
					return PrepareModeCategory.No;
				case 1:
					return PrepareModeCategory.Base;
				case 2:
					return PrepareModeCategory.Advanced;
			}

			// Any other value, like a missing setting, gives None, which is not hidden.
			return PrepareModeCategory.None; // No category defined
		}
	}
}
