using System;
using System.ComponentModel;
using System.Collections.Generic;
using fmWPFApp.DataBinding;
using Sylenix.Dental;
using fmHyperDent;
using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
	/// <summary>
	/// A PropertyDictionary definition for a NestedPart and its user properties. The NestedPart instance will be set as
	/// data source in a WPF PropertyGrid control.
	/// </summary>
	public class PartPropertyDictionary : DentalPropertyDictionary
	{		
		#region Key constants

		public const string PartHeight = "partheight";
		public const string PartFolder = "partfolder";
		public const string PartType = "parttype";
		public const string PartTemplate = "parttemplate";

		#endregion

		#region Protected fields

		/// <summary>
		/// The parts which refer to the dictionary. This collection is normal 0 or 1 entries, only supported for multi select property editing.
		/// </summary>
		protected List<NestedPart> mParts;
		protected List<string> mHiddenProps;
		protected List<string> mBasicProps;

		/// <summary>
		/// The real registered property keys, e.g. my.userdef.key1
		/// </summary>
		protected Dictionary<string, string> mPlaceholderKeys;

		#endregion

		/// <summary>
		/// The part instance handled by the helper class.
		/// </summary> 
		protected NestedPart Part
		{
			get
			{
				// Null for an empty selection and for multi-selection. Multi-part paths use mParts
				// directly.
				if (mParts == null || mParts.Count != 1)
					return null;

				return mParts[0];
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public PartPropertyDictionary(NestedPart part, List<string> hiddenProps)
			: base(part != null && part.Part != null ? part.Part.UserProperties : null, false)
		{
			// A null part yields an empty list rather than null, so the Count checks see zero
			// parts.
			mParts = part == null ? new List<NestedPart>(0) : new List<NestedPart>() { part };
			mHiddenProps = hiddenProps;
			mPropInfos = new Dictionary<string, PropertyInfo>();

			mPlaceholderKeys = new Dictionary<string, string>();

			mBasicProps = new List<string>() { PartHeight, PartFolder, PartType, PartTemplate };
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public PartPropertyDictionary(List<NestedPart> parts, List<string> hiddenProps)
			: base(parts != null && parts.Count > 0 && parts[0].Part != null ? parts[0].Part.UserProperties : null, false)
		{
			// The caller's list is kept by reference, so later changes to it affect this
			// dictionary.
			mParts = parts;
			mHiddenProps = hiddenProps;
			mPropInfos = new Dictionary<string, PropertyInfo>();
			mPlaceholderKeys = new Dictionary<string, string>();
			mBasicProps = new List<string>() { PartHeight, PartFolder, PartType, PartTemplate };
		}

		/// <summary>
		/// Single select: For each property, convert the rwa value into a real typed (decimal, int, bool, string) WPF property instance and add it to the dictionary
		/// Multi select: If property for all(!) selected parts has the same value(s), add them to the dictionary.
		/// </summary>
		/// <returns></returns>
		protected override PropertyDescriptorCollection BuildProperties()
		{
			// The flag is set before the null check, so a call that bails out is not retried;
			// every later call returns whatever mPropCollection holds until mWasBuild is cleared.
			if (mWasBuild)
				return mPropCollection;
			mWasBuild = true;

			if (mParts == null || mProperties == null)
				return null;

			Clear();
			mPropInfos.Clear();
			mPlaceholderKeys.Clear();

			int orderIndexAct = 0;
			string[] props = mProperties.GetProperties();
			if (props != null && props.Length > 0)
			{
				foreach (string prop in props)
				{
					if (string.IsNullOrEmpty(prop))
						continue;

					PropertyInfo info = GetInfo(prop);
					if (info == null || info.IsDisabled)
						continue;

					// UPPERCASED properties are native properties of PropertyDictionary
					// https://docs.microsoft.com/en-us/dotnet/api/system.collections.hashtable.item
					string placeholderKey = prop;

					if (!mBasicProps.Contains(prop))
					{
						// Keys not in mBasicProps get positional placeholders, counted only over
						// those keys. Reading a, partheight, b gives prop0 for a and prop1 for b.
						// mPlaceholderKeys maps them back to the real key.
						placeholderKey = string.Format("prop{0}", orderIndexAct);
						mPlaceholderKeys.Add(placeholderKey, prop);
						orderIndexAct++;
					}

					if (mParts.Count == 1)
					{
						object val = mProperties.GetValue(prop);
						Add(placeholderKey, val);
					}
					else
					{
						// Merges the value over all non-null parts. It is the first part's value
						// if all agree by object.Equals, otherwise string.Empty. If every part is
						// null it also stays string.Empty.
						bool isFirst = true;
						object val = string.Empty;
						foreach (NestedPart npart in mParts)
						{
							if (npart == null)
								continue;

							if (isFirst)
							{
								val = npart.Part?.UserProperties?.GetValue(prop);
								isFirst = false;
							}
							else if (!object.Equals(npart.Part?.UserProperties?.GetValue(prop), val))
							{
								val = string.Empty;
								break;
							}
						}

						Add(placeholderKey, val);
					}
				}

			}

			// The basic entries are filled only for a single selection, because Part is null
			// otherwise. An entry already added under the same key from the user properties is
			// removed first, so the computed value replaces it.
			if (Part != null)
			{
				if (!IsHidden(PartHeight))
				{
					// The text is the height formatted with Globals.NrDecimalDigits() digits, a
					// space, then the translated millimetre unit.
					string val = string.Concat(MultiLanguageUtil.FormatDecimalNumber(Part.RequiredHeight, Globals.GetInstance().NrDecimalDigits)
						, " "
						, MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
					if (ContainsKey(PartHeight))
						Remove(PartHeight);
					Add(PartHeight, val);
				}
				if (!IsHidden(PartFolder))
				{
					string val = Part.Part.ModelPath;
					if (ContainsKey(PartFolder))
						Remove(PartFolder);
					Add(PartFolder, val);
				}
				if (!IsHidden(PartType))
				{
					string val = Part.Part.Type != null ? Part.Part.Type.DisplayString : string.Empty;
					if (ContainsKey(PartType))
						Remove(PartType);
					Add(PartType, val);
				}
				if (!IsHidden(PartTemplate))
				{
					string val = "";
					// The template text is the base profile name, with the translated modified
					// marker when the strategy differs from it. It is "No name" when there is no
					// base profile, and empty without a strategy.
					if (Part != null && Part.MillStrategy != null)
					{
						if (Part.MillStrategy.BaseProfile != null)
						{
							if (Part.MillStrategy.IsEqualToBaseProfile())
							{
								val = Part.MillStrategy.BaseProfile.Name;
							}
							else
							{
								val = Part.MillStrategy.BaseProfile.Name + " " +
									MultiLanguageUtil.TranslateStringID("Milling_Template_Modified", "( modified )");
							}
						}
						else
						{
							val = MultiLanguageUtil.TranslateStringID("General_NoName", "No name");
						}
					}
					else
					{
						val = "";
					}
					if (ContainsKey(PartTemplate))
						Remove(PartTemplate);
					Add(PartTemplate, val);
				}
			}

			//------
			//Hidden Properties
			//------

			orderIndexAct = 0;
			// Descriptors follow the dictionary's key order. OrderIndex counts only entries that
			// are shown, so hidden or info-less keys leave no gaps.
			List<PropertyDictionaryDescriptor> propCollection = new List<PropertyDictionaryDescriptor>();
			foreach (string key in Keys)
			{
				if (string.IsNullOrEmpty(key))
					continue;

				string realKey;
				if (!mPlaceholderKeys.TryGetValue(key, out realKey))
					realKey = key;

				// IsHidden has to be called for key and realKey
				if (IsHidden(key) || IsHidden(realKey))
					continue;

				// A key whose real key has no registered PropertyInfo gets no descriptor. This
				// also applies to the basic keys.
				PropertyInfo propInfo = GetInfo(realKey);
				if (propInfo != null)
				{
					PropertyDictionaryDescriptor propDescr = new PropertyDictionaryDescriptor(key, propInfo, this);
					propDescr.OrderIndex = orderIndexAct;
					propCollection.Add(propDescr);
					orderIndexAct++;
				}
			}
			mPropCollection = new PropertyDescriptorCollection(propCollection.ToArray());
			return mPropCollection;
		}

		/// <summary>
		/// Found infos are cached per name. A null result is not cached, so an unknown name is
		/// looked up again on each call.
		/// </summary>
		private PropertyInfo GetInfo(string propName)
		{
			PropertyInfo result;
			if (mPropInfos.TryGetValue(propName, out result))
				return result;

			result = mProperties?.GetInfo(propName);
			if (result != null)
				mPropInfos.Add(propName, result);
			return result;
		}

		/// <summary>
		/// Returns the property value. For multi select the value itself or string.Empty (as specialty) will be returned
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected override object GetValue(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			string realKey;
			if (!mPlaceholderKeys.TryGetValue(name, out realKey))
				realKey = name;

			// A single part reads through the base Properties source, which was built from that
			// part's user properties.
			if (mParts.Count == 1)
			{
				return Properties?.GetValue(realKey);
			}

			// This must merge exactly like BuildProperties so the grid shows string.Empty for
			// differing values.
			bool isFirst = true;
			object val = string.Empty;
			foreach (NestedPart npart in mParts)
			{
				if (npart == null)
					continue;

				if (isFirst)
				{
					val = npart.Part?.UserProperties?.GetValue(realKey);
					isFirst = false;
				}
				else if (!object.Equals(npart.Part?.UserProperties?.GetValue(realKey), val))
				{
					val = string.Empty;
					break;
				}
			}

			return val;
		}

		/// <summary>
		/// Sets the property value, for multi select its the same value of all selected nested parts
		/// </summary>
		/// <param name="name"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		protected override bool SetValue(string name, object val)
		{
			if (string.IsNullOrEmpty(name))
				return false;

			string realKey;
			if (!mPlaceholderKeys.TryGetValue(name, out realKey))
				realKey = name;


			if (mParts.Count == 1)
			{
				return Properties.SetValue(realKey, val);
			}

			// Every non-null part receives the value even after one fails. The result is false if
			// any part had no Part or rejected the value.
			bool hasOk = true;
			foreach (NestedPart npart in mParts)
			{
				if (npart == null)
					continue;

				if (!(npart.Part?.UserProperties.SetValue(realKey, val) ?? false))
					hasOk = false;
			}

			return hasOk;
		}

		/// <summary>
		/// Return true, if the provided property key should not be shown in the UI
		/// </summary>
		/// <param name="propName">Key</param>
		/// <returns>Is hidden</returns>
		private bool IsHidden(string propName)
		{
			if (string.IsNullOrEmpty(propName))
				return false;

			// Always hide some properties, if (multi) part selection is null
			if (Part == null)
			{
				// Without exactly one selected part, the four basic keys are always hidden,
				// whatever the settings say.
				if (propName == PartHeight || propName == PartFolder || propName == PartType || propName == PartTemplate)
					return true;
			}

			// In settings hidden properties given
			if (mHiddenProps == null)
				return false;

			return mHiddenProps.Contains(propName);
		}

		/// <summary>
		/// Destroy method. Disposes all used recources and removes active event registrations.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
		}

	}
}
