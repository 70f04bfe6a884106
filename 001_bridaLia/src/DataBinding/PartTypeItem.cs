/*
 * Wraps one part type, or none, as a bindable list entry for the UI. A null PartType marks the
 * empty entry: its text is the caller's emptyValueText or, when that is null or empty, a
 * translated default. Name gives the display text, and NameCascading adds an indent for types
 * whose base identifier differs from their own. The normal and negative icons are looked up on
 * first read and cached, with a generic image used when no type image is found. Equality follows
 * the wrapped PartType, while the hash code comes from the display name.
 */
using System.ComponentModel;
using System.Windows.Media;
using Sylenix.Dental;
using bridaLia.AppLogic;
using fmWPFBase.Image;
using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
	public class PartTypeItem : INotifyPropertyChanged
	{
		#region Member variables

		private ImageSource mIcon;
		private ImageSource mIconNeg;
		private string mEmptyValue = string.Empty;
		#endregion

		/// <summary>
		/// Constructor calling
		/// </summary>
		public PartTypeItem(IPartType partType)
		{
			PartType = partType;
		}

		/// <summary>
		/// Constructor calling
		/// </summary>
		public PartTypeItem(IPartType partType, string emptyValueText)
		{
			PartType = partType;
			mEmptyValue = emptyValueText;
		}

		#region Public members

		/// <summary>
		/// Part type representation by item
		/// </summary>
		public IPartType PartType
		{
			get;
		}

		/// <summary>
		/// True, if PartType is null
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return PartType == null;
			}
		}

		/// <summary>
		/// Text used for null PartType
		/// </summary>
		private string EmptyValue
		{
			get
			{
				// Text passed to the second constructor wins; null or empty text falls back to the
				// translated default.
				if (!string.IsNullOrEmpty(mEmptyValue))
					return mEmptyValue;

				return MultiLanguageUtil.TranslateStringID("Form_Settings_Blank_AllPartTypes", "All part types");
			}
		}

		/// <summary>
		/// The display name
		/// </summary>
		public string Name
		{
			get
			{
				if (PartType == null)
					return EmptyValue;

				return PartType.DisplayString;
			}
		}

		/// <summary>
		/// Same as name, but with indend depending on PartType family
		/// </summary>
		public string NameCascading
		{
			get
			{
				if (PartType != null)
				{
					// Top-level RefPartType: No indend
					if (PartType.BaseIdentifierString == PartType.IdentifierString)
						return PartType.DisplayString;

					// Lower-level RefPartType: Indend
					return "     " + PartType.DisplayString;
				}

				return EmptyValue;
			}
		}

		public ImageSource Icon
		{
			get
			{
				// A type image found once stays cached; when it is null or the item is empty, the
				// generic image is chosen by whether EmptyValue is empty.
				if (mIcon == null)
				{
					if (!IsEmpty)
						mIcon = ObjectImages.GetTypeImage(PartType, 32, false);

					if (mIcon == null)
					{
						if (string.IsNullOrEmpty(EmptyValue))
							mIcon = ImageHandler.GetImage("exit_32");
						else
							mIcon = ImageHandler.GetImage("various_32");
					}
				}

				return mIcon;
			}
		}

		/// <summary>
		/// Same lookup as Icon, but it passes true for the negative variant and caches it
		/// separately in mIconNeg.
		/// </summary>
		public ImageSource IconNeg
		{
			get
			{
				if (mIconNeg == null)
				{
					if (!IsEmpty)
						mIconNeg = ObjectImages.GetTypeImage(PartType, 32, true);

					if (mIconNeg == null)
					{
						if (string.IsNullOrEmpty(EmptyValue))
							mIconNeg = ImageHandler.GetImage("exit_32", true);
						else
							mIconNeg = ImageHandler.GetImage("various_32", true);
					}
				}

				return mIconNeg;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			PartTypeItem item = obj as PartTypeItem;
			if (item == null)
				return false;

			// Two empty items are equal whatever their empty text; an empty and a non-empty item
			// are never equal.
			if (PartType == null && item.PartType == null)
				return true;
			else if (PartType == null && item.PartType != null)
				return false;
			else if (PartType != null && item.PartType == null)
				return false;

			return PartType.Equals(item.PartType);
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
		#endregion

		#region Work functions
		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
