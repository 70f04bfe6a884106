using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using fmWPFBase.Interfaces;
using fmWPFBase.Image;
using fmWPFBase.Utilities;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
	/// <summary>
	/// Represents a mill plane in UI
	/// </summary>
	public class PlaneItem : IDestroyable, INotifyPropertyChanged
	{
		#region Member variables

		private bool mIsUpdateFromModelActive;
		/// <summary>
		/// Computed once per item and then kept, so later changes to the mapping set are not seen.
		/// </summary>
		public bool? mHasCategoryMappings = null;
		private List<object> mCategoryMappings;
		private object mSelectedCategoryMapping;

		#endregion

		/// <summary>
		/// Assigned MillBoundary
		/// </summary>
		public MillBoundary Plane
		{
			get;
		}

		/// <summary>
		/// 0-base index in NetstedPath collection
		/// </summary>
		public int CollectionIndex
		{
			get;
		}

		/// <summary>
		/// Is empty selection item. Used for ComboSelection list.
		/// </summary>
		public bool IsEmptySelectionItem
		{
			get;
		} = false;

		/// <summary>
		/// Assigned NestedPart
		/// </summary>
		public NestedPart NestedPart
		{
			get;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public PlaneItem(MillBoundary plane, NestedPart part, int collectionIndex)
		{
			Plane = plane;
			NestedPart = part;
			CollectionIndex = collectionIndex;

			// Subscribing ties this item to the plane's lifetime; Destroy must be called to
			// unsubscribe.
			if (Plane != null)
				Plane.FieldChanged += OnFieldChanged;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		private PlaneItem()
		{
			// The empty item has no Plane or NestedPart, and its CollectionIndex is 0.
			IsEmptySelectionItem = true;
		}

		/// <summary>
		/// Creates an instance of empty selection item
		/// </summary>
		/// <returns></returns>
		public static PlaneItem CreateEmptySelectionItem()
		{
			return new PlaneItem();
		}

		/// <summary>
		/// Text representation for CollectionIndex property
		/// </summary>
		public string CollectionIndexText
		{
			get
			{
				if (IsEmptySelectionItem)
					return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

				return string.Format("{0}", CollectionIndex);
			}
		}

		/// <summary>
		/// Text respresentation of property ShortInfoText.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ShortInfoText;
		}

		/// <summary>
		/// Get the info text. Used as content view for combo selection list and for part list planes.
		/// </summary>
		public string ShortInfoText
		{
			get
			{
				if (IsEmptySelectionItem)
					return string.Empty;

				if (Plane == null || NestedPart == null)
					return string.Empty;

				return Plane.BoundaryType;
			}
		}

		/// <summary>
		/// Event listener for MillBoundary changes. It fires event for UI update if mill boundary type has chziaged.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="name"></param>
		private void OnFieldChanged(object sender, string name)
		{
			// Only a boundary type change affects ShortInfoText. The name comparison is
			// case-sensitive.
			if (name != "boundarytype")
				return;

			// Update the short info text
			NotifyPropertyChanged(nameof(ShortInfoText));
		}

		/// <summary>
		/// Get the CategoryMappingType
		/// </summary>
		private CategoryMappingType CatMapType
		{
			get
			{
				if (IsEmptySelectionItem)
					return CategoryMappingType.None; // Hack to prevent size of ComboBox to jitter
				else
					return CategoryMappingType.Milling_Boundary;
			}
		}
		/// <summary>
		/// Checks whether category mappings for Category exists or not.
		/// </summary>
		public bool HasCategoryMappings
		{
			get
			{
				if (!mHasCategoryMappings.HasValue)
					mHasCategoryMappings = new CategoryMappingSet().HasMapping(CatMapType);

				return mHasCategoryMappings.Value;
			}
		}

		/// <summary>
		/// Get a list of mapped categories. It tries to ensure that the current mil boundary currently assigned category is contained as well if missing.
		/// </summary>
		public List<object> CategoryMappings
		{
			get
			{
				bool updateMappings = false;
				object selectedMapping = null;
				try
				{
					// The list is built on the first read and cached, so later changes to
					// Plane.Category do not rebuild it.
					if (mCategoryMappings == null)
					{
						updateMappings = true;

						if (HasCategoryMappings)
						{
							var mappings = new CategoryMappingSet().GetAll(CatMapType);
							mCategoryMappings = mappings != null ? new List<object>(mappings) : new List<object>(0);

							if (Plane != null)
							{
								foreach (var m in mCategoryMappings)
								{
									if (m == null)
										continue;

									var catMapping = m as CategoryMapping;
									// Entries may be CategoryMapping objects, matched by Number,
									// or plain ints, matched by value.
									if (catMapping != null && catMapping.Number == Plane.Category)
									{
										selectedMapping = catMapping;
										break;
									}
									else if (m is int)
									{
										int mInt = (int)m;
										if (mInt == Plane.Category)
										{
											selectedMapping = mInt;
											break;
										}
									}
								}

								// Not found, add and select it
								if (selectedMapping == null)
								{
									// When the plane's current category is not among the mappings,
									// the raw int is appended so the combo can still show it.
									mCategoryMappings.Add(Plane.Category);
									selectedMapping = mCategoryMappings[mCategoryMappings.Count - 1];
								}
							}
						}
						else
						{
							mCategoryMappings = new List<object>(0);
						}
					}

					return mCategoryMappings;
				}
				finally
				{
					// The selection is set after the list is built. The flag stops this
					// model-driven selection from being written back to Plane.Category. With no
					// mappings or no Plane, the selection is set to null.
					if (updateMappings)
					{
						mIsUpdateFromModelActive = true;
						SelectedCategoryMapping = selectedMapping;
						mIsUpdateFromModelActive = false;
					}
				}
			}
		}

		/// <summary>
		/// Get or set currently selected category mapping
		/// </summary>
		public object SelectedCategoryMapping
		{
			get
			{
				return mSelectedCategoryMapping;
			}
			set
			{
				if (IsEmptySelectionItem)
					return; // Hack to prevent size of ComboBox to jitter

				// This is a reference comparison on object. A boxed int equal to the current value
				// but in a new box counts as a change and is written to the plane.
				if(mSelectedCategoryMapping != value)
				{
					mSelectedCategoryMapping = value;

					NotifyPropertyChanged(nameof(SelectedCategoryMapping));

					// Only a user selection writes back: a CategoryMapping writes its Number and
					// an int writes itself. Null or any other type leaves the plane unchanged.
					if (!mIsUpdateFromModelActive && Plane != null && mSelectedCategoryMapping != null)
					{
						var catMapping = mSelectedCategoryMapping as CategoryMapping;
						if (catMapping != null)
						{
							Plane.Category = catMapping.Number;
						}
						else if (mSelectedCategoryMapping is int)
						{
							int catNr = (int)mSelectedCategoryMapping;
							Plane.Category = catNr;
						}
					}
				}
			}
		}

		#region Destroy method

		/// <summary>
		/// Destroy method. Disposes all used recources and removes active event registrations.
		/// </summary>
		public void Destroy()
		{
			if (Plane != null)
				Plane.FieldChanged -= OnFieldChanged;
		}
		#endregion

		#region Events

		/// <summary>
		/// Event is raised, if a model property has changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// NotifyPropertyChanged changed implementation for UI notification.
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
}
