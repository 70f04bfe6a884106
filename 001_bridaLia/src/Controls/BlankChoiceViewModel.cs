/*
 * A change-notifying view model that turns a chosen Sylenix.Dental.Blank into display strings:
 * name, type name, material, scaling text, plus a ScalingRequired flag. The getters read the
 * backing field directly and are recomputed on each access. The CurrentBlank setter raises change
 * events for all of them together. Header is a separate stored text set by the owning row.
 */
using System.ComponentModel;
using Sylenix.Dental;
using fmWPFBase.Utilities;
using System;
using bridaLia;

namespace bridaLia.Controls
{
	public class BlankChoiceViewModel : INotifyPropertyChanged
	{
		private string mHeader;
		private Sylenix.Dental.Blank mCurrentBlank;

		public BlankChoiceViewModel()
		{
			CurrentBlank = null;
		}

		public string Header
		{
			get { return mHeader; }
			set
			{
				if (mHeader != value)
				{
					mHeader = value;
					NotifyPropertyChanged("Header");
				}
			}
		}

		public Sylenix.Dental.Blank CurrentBlank
		{
			get { return mCurrentBlank; }
			set
			{
				// Assigning the same instance raises nothing, while a different instance,
				// including null, refreshes every derived binding.
				if (mCurrentBlank != value)
				{
					mCurrentBlank = value;
					NotifyPropertyChanged("CurrentBlank");
					// Only the properties named here are re-read by bindings when the blank
					// changes.
					NotifyPropertyChanged("BlankName");
					NotifyPropertyChanged("BlankType");
					NotifyPropertyChanged("Material");
					NotifyPropertyChanged("Scaling");
					NotifyPropertyChanged("ScalingRequired");
				}
			}
		}

		public string BlankName
		{
			get
			{
				if (mCurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					return mCurrentBlank.DisplayName;
				}
			}
		}

		public string BlankType
		{
			get
			{
				if (mCurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					// A missing Type yields an empty string.
					if (mCurrentBlank.Type != null)
					{
						return mCurrentBlank.Type.Name;
					}
					else
					{
						return string.Empty;
					}
				}
			}
		}

		public string Material
		{
			get
			{
				if (mCurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					return mCurrentBlank.MaterialName;
				}
			}
		}

		public string Scaling
		{
			get
			{
				if (mCurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					// The result stays empty unless the material exists and asks for scaling.
					if ((mCurrentBlank.Mat != null) && mCurrentBlank.Mat.ScalingRequired)
					{
						System.Text.StringBuilder builder = new System.Text.StringBuilder();
						string scaleFactorX = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(mCurrentBlank.ScalingX), ScaleCodeManager.ScaleCodeDecimalPlaces());
						string scaleFactorY = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(mCurrentBlank.ScalingY), ScaleCodeManager.ScaleCodeDecimalPlaces());
						string scaleFactorZ = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(mCurrentBlank.ScalingZ), ScaleCodeManager.ScaleCodeDecimalPlaces());
						// All three axes are shown only when the raw X or Y factor differs from Z.
						// Equal factors collapse to the single X code, so 1.05 on every axis gives
						// one code.
						if ((mCurrentBlank.ScalingX != mCurrentBlank.ScalingZ) || (mCurrentBlank.ScalingY != mCurrentBlank.ScalingZ))
						{
							builder.Append("x="); builder.Append(scaleFactorX);
							builder.Append(", y="); builder.Append(scaleFactorY);
							builder.Append(", z="); builder.Append(scaleFactorZ);
						}
						else
						{
							builder.Append(scaleFactorX);
						}
						return builder.ToString();
					}
					else
					{
						return string.Empty;
					}
				}
			}
		}

		public bool ScalingRequired
		{ 
			get 
			{
				// Depends on Scaling alone, which is already empty when no blank is set, so having
				// no blank gives false.
				return (!string.IsNullOrEmpty(Scaling));
			}
		}
		
		private void NotifyPropertyChanged(string propertyName)
		{
			// Raising is skipped when no handler is attached, since the event is then null.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
