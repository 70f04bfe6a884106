/*
 * A single shared holder for the blank filter criteria: type, geometry, material, colours, height,
 * name text, an EmptyBlanks count and an Environment flag. Each criterion is read-only from
 * outside and changes only through its Cache method, which also sets SomethingChanged. Callers
 * clear that flag with ResetSomethingChanged once they have acted on it, and Reset restores all
 * defaults in one step.
 */
using System.Collections.Generic;
using Sylenix.Dental;
using fmInterfaceBase.PropertyGridPanelFiltering;

namespace bridaLia.Controls
{
	public class BlankFilterModel
	{
		private static BlankFilterModel mInstance;
		/// <summary>
		/// Created on first access and kept in the static field, so every caller reads and writes
		/// the same criteria.
		/// </summary>
		public static BlankFilterModel Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new BlankFilterModel();
				}
				return mInstance;
			}
		}

		private BlankFilterModel()
		{
			// Passing false starts the instance with no pending change.
			Reset(false);
		}

		/// <summary>
		/// Object criteria become null, the name becomes empty, EmptyBlanks becomes zero and
		/// Environment becomes false. The argument lets a caller count the clear itself as a
		/// change, so Reset(true) leaves SomethingChanged set for the next check.
		/// </summary>
		public void Reset(bool somethingChanged)
		{
			BlankType = null;
			Geometry = null;
			Material = null;
			ColorDefs = null;
			Height = null;
			BlankName = string.Empty;
			EmptyBlanks = 0;
			Environment = false;
			SomethingChanged = somethingChanged;
		}

		public void ResetSomethingChanged()
		{
			SomethingChanged = false;
		}
		
		public bool SomethingChanged
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Not part of the criteria: Reset leaves it alone and setting it does not touch
		/// SomethingChanged.
		/// </summary>
		public bool FilterExpanded { get; set;}

		public BlankType BlankType
		{
			get;
			private set;
		}

		/// <summary>
		/// The flag is set even when the same type is cached again, so every Cache call counts as a
		/// change.
		/// </summary>
		public void CacheBlankType(BlankType blankType)
		{
			BlankType = blankType;
			SomethingChanged = true;
		}
		
		public BlankGeometry Geometry
		{
			get; private set;
		}
		
		public void CacheBlankGeometry(BlankGeometry geometry)
		{
			Geometry = geometry;
			SomethingChanged = true;			
		}
		
		public Material Material
		{
			get; private set;
		}
		
		public void CacheMaterial(Material material)
		{
			Material = material;
			SomethingChanged = true;
		}
		
		public List<ColorDefinition> ColorDefs
		{
			get; private set;
		}

		/// <summary>
		/// Keeps the caller's list reference as given.
		/// </summary>
		public void CacheColors(List<ColorDefinition> colorDefs)
		{
			ColorDefs = colorDefs;
			SomethingChanged = true;
		}

		public enumItem Height
		{
			get; private set;
		}

		public void CacheHeight(enumItem height)
		{
			Height = height;
			SomethingChanged = true;
		}

		public string BlankName
		{
			get;
			private set;
		}

		public void CacheBlankName(string blankName)
		{
			BlankName = blankName;
			SomethingChanged = true;
		}

		public int EmptyBlanks
		{
			get;
			private set;
		}

		public void CacheEmptyBlanks(int emptyBlanks)
		{
			EmptyBlanks = emptyBlanks;
			SomethingChanged = true;
		}

		public bool Environment
		{
			get;
			private set;
		}

		public void CacheEnvironment(bool environment)
		{
			Environment = environment;
			SomethingChanged = true;
		}
	}
}
