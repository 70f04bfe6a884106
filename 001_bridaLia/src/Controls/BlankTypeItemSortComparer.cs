/*
 * Orders two BlankTypeItem objects by the field that Column names, and reverses the order when
 * Direction is descending. A null argument sorts before a non-null one in either direction. An
 * unknown Column makes every pair compare equal, so the order is left to the caller's sort.
 */
using System;
using System.Collections;
using System.ComponentModel;
namespace bridaLia.Controls
{
	public class BlankTypeItemSortComparer : IComparer
	{
		public string Column { get; set; }
		public ListSortDirection Direction { get; set; }

		public BlankTypeItemSortComparer()
		{
		}

		public int Compare( object x, object y )
		{
			// Check for null values
			if(x==null && y==null) return 0;
			if(x==null && y!=null) return -1;
			if(x!=null && y==null) return 1;

			// Both arguments must be BlankTypeItem instances, because any other type makes the
			// cast throw.
			DataBinding.BlankTypeItem bti_x = (DataBinding.BlankTypeItem)x;
			DataBinding.BlankTypeItem bti_y = (DataBinding.BlankTypeItem)y;

			if(bti_x==null && bti_y==null) return 0;
			if(bti_x==null && bti_y!=null) return -1;
			if(bti_x!=null && bti_y==null) return 1;

			// Switch to respective compare function based on property name
			switch(Column) {
				case "col_name":
					if(Direction==ListSortDirection.Ascending) {
						return bti_x.Name.CompareTo(bti_y.Name);
					} else {
						// Descending swaps the operands rather than negating the result, so each
						// descending branch mirrors its ascending one.
						return bti_y.Name.CompareTo(bti_x.Name);
					}
				case "col_material":
					if(Direction==ListSortDirection.Ascending) {
						return bti_x.Material.Name.CompareTo(bti_y.Material.Name);
					} else {
						return bti_y.Material.Name.CompareTo(bti_x.Material.Name);
					}
				case "col_geometry":
					if(Direction==ListSortDirection.Ascending) {
						return bti_x.BlankGeometryName.CompareTo(bti_y.BlankGeometryName);
					} else {
						return bti_y.BlankGeometryName.CompareTo(bti_x.BlankGeometryName);
					}
				case "col_height":
					if(Direction==ListSortDirection.Ascending) {
						return bti_x.BlankHeightValue.CompareTo(bti_y.BlankHeightValue);
					} else {
						return bti_y.BlankHeightValue.CompareTo(bti_x.BlankHeightValue);
					}
				case "col_scaling":
					#region Nullable scaling
					// Items with no ScalingX sort first when ascending and last when descending,
					// because the whole test is mirrored. For example, ascending null against 2
					// gives -1, while descending it gives 1.
					if(Direction==ListSortDirection.Ascending) {
						if(!bti_x.ScalingX.HasValue && !bti_y.ScalingX.HasValue) return 0;
						if(!bti_x.ScalingX.HasValue && bti_y.ScalingX.HasValue) return -1;
						if(bti_x.ScalingX.HasValue && !bti_y.ScalingX.HasValue) return 1;
						return bti_x.ScalingX.Value.CompareTo(bti_y.ScalingX.Value);
					} else {
						if(!bti_y.ScalingX.HasValue && !bti_x.ScalingX.HasValue) return 0;
						if(!bti_y.ScalingX.HasValue && bti_x.ScalingX.HasValue) return -1;
						if(bti_y.ScalingX.HasValue && !bti_x.ScalingX.HasValue) return 1;
						return bti_y.ScalingX.Value.CompareTo(bti_x.ScalingX.Value);
					}
					#endregion
				case "col_color":
					if(Direction==ListSortDirection.Ascending) {
						return bti_x.ColorString.CompareTo(bti_y.ColorString);
					} else {
						return bti_y.ColorString.CompareTo(bti_x.ColorString);
					}
				// A Column of null, or any unlisted name, returns 0 for every pair.
				default:
					return 0;
			}
		}
	}
}
