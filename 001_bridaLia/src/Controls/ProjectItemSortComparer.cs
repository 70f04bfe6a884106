/*
 * Non-generic IComparer that orders ProjectItem objects by a single property. The property is
 * chosen by matching Column against the ProjectManagerViewModel column keys, and Direction sets
 * the order. Column and Direction must be set before sorting starts, because an unset or unknown
 * Column makes every pair compare equal. Null entries are placed before non-null ones whatever the
 * direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using bridaLia.DataBinding;


namespace bridaLia.Controls
{
    public class ProjectItemSortComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Should hold one of the ProjectManagerViewModel.Column_* keys. Matching is exact and
        /// case-sensitive, so a differently cased key selects no property.
        /// </summary>
        public string Column
        {
            get { return this.mColumn; }
            set { this.mColumn = value; }
        }
        /// <summary>
        /// Descending is handled by swapping the operands rather than negating the result, so each
        /// comparison is exactly mirrored.
        /// </summary>
        public ListSortDirection Direction
        {
            get { return this.mDirection; }
            set { this.mDirection = value; }
        }

        public ProjectItemSortComparer()
        {
        }

        /// <summary>
        /// Example: with Column = Column_Name, names "A" and "B" give a negative value when
        /// ascending. Descending compares "B" with "A" instead and gives a positive value.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == null
                && y == null)
            {
                return 0;
            }

            // Nulls rank lowest. Because these checks come before the Direction test, nulls stay
            // first in descending order too.
            if (x == null
                && y != null)
            {
                return -1;
            }

            if (x != null
                && y == null)
            {
                return 1;
            }

            // These are direct casts, so any argument that is not a ProjectItem throws
            // InvalidCastException here rather than comparing as equal.
            ProjectItem pItemX = (ProjectItem)x;
            ProjectItem pItemY = (ProjectItem)y;

            if (pItemX == null
                && pItemY == null)
            {
                return 0;
            }

            if (pItemX == null
                && pItemY != null)
            {
                return -1;
            }

            if (pItemX != null
                && pItemY == null)
            {
                return 1;
            }

            // Each case delegates to the property's own CompareTo. For string properties this is a
            // culture-sensitive comparison under the current culture.
            switch (this.Column)
            {
                case ProjectManagerViewModel.Column_Name:
                    
                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.BlankName.CompareTo(pItemY.BlankName);
                    }
                    else
                    {
                        return pItemY.BlankName.CompareTo(pItemX.BlankName);
                    }

                case ProjectManagerViewModel.Column_Charge:

                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.BlankCharge.CompareTo(pItemY.BlankCharge);
                    }
                    else
                    {
                        return pItemY.BlankCharge.CompareTo(pItemX.BlankCharge);
                    }

                case ProjectManagerViewModel.Column_BlankType:

                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.BlankTypeName.CompareTo(pItemY.BlankTypeName);
                    }
                    else
                    {
                        return pItemY.BlankTypeName.CompareTo(pItemX.BlankTypeName);
                    }

                case ProjectManagerViewModel.Column_Material:
                    
                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.MaterialScalingName.CompareTo(pItemY.MaterialScalingName);
                    }
                    else
                    {
                        return pItemY.MaterialScalingName.CompareTo(pItemX.MaterialScalingName);
                    }

                case ProjectManagerViewModel.Column_Scaling:
                    
                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.ScalingValue.CompareTo(pItemY.ScalingValue);
                    }
                    else
                    {
                        return pItemY.ScalingValue.CompareTo(pItemX.ScalingValue);
                    }
                case ProjectManagerViewModel.Column_Color:

                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.ColorID.CompareTo(pItemY.ColorID);
                    }
                    else
                    {
                        return pItemY.ColorID.CompareTo(pItemX.ColorID);
                    }

                case ProjectManagerViewModel.Column_Height:

                    if (this.Direction == ListSortDirection.Ascending)
                    {
                        return pItemX.BlankHeightValue.CompareTo(pItemY.BlankHeightValue);
                    }
                    else
                    {
                        return pItemY.BlankHeightValue.CompareTo(pItemX.BlankHeightValue);
                    }

				case ProjectManagerViewModel.Column_LastWriteTime:

					if (this.Direction == ListSortDirection.Ascending)
					{
						return pItemX.LastWriteTime.CompareTo(pItemY.LastWriteTime);
					}
					else
					{
						return pItemY.LastWriteTime.CompareTo(pItemX.LastWriteTime);
					}

				case ProjectManagerViewModel.Column_File:

					if (this.Direction == ListSortDirection.Ascending)
					{
						return pItemX.DatabaseFile.CompareTo(pItemY.DatabaseFile);
					}
					else
					{
						return pItemY.DatabaseFile.CompareTo(pItemX.DatabaseFile);
					}
			}

			// Reached when Column is null or matches no case. Returning 0 makes all items equal,
			// so sorting imposes no order.
			return 0;
        }

        
        private string mColumn;
        private ListSortDirection mDirection;
    }
}
