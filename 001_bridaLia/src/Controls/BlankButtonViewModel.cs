/*
 * A change-notifying view model that exposes one Sylenix.Dental.Blank as display strings for
 * binding. Header and ButtonLabel are stored texts set by the owning row. BlankName, BlankType,
 * Material, Scaling, ScalingRequired and BlankExists are computed from CurrentBlank on every read.
 * Only the CurrentBlank setter raises change events for those computed properties, so bindings
 * refresh through that setter alone.
 */
using System.ComponentModel;
using Sylenix.Dental;
using fmWPFBase.Utilities;

namespace bridaLia.Controls
{
	public class BlankButtonViewModel : INotifyPropertyChanged
	{
		private string mHeader;
		private string mButtonLabel;
		private Sylenix.Dental.Blank mCurrentBlank;

		public BlankButtonViewModel()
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

		public string ButtonLabel
		{
			get { return mButtonLabel; }
			set
			{
				if (mButtonLabel != value)
				{
					mButtonLabel = value;
					NotifyPropertyChanged("ButtonLabel");
				}
			}
		}

		public Sylenix.Dental.Blank CurrentBlank
		{
			get { return mCurrentBlank; }
			set
			{
				// The comparison is != on the Blank reference, so assigning the same instance
				// again raises nothing, and edits made inside an existing Blank are not pushed to
				// bindings.
				if (mCurrentBlank != value)
				{
					mCurrentBlank = value;
					// None of the computed properties has a setter of its own, so each one is
					// announced here, and any new computed property must be added to this list to
					// update in the view.
					NotifyPropertyChanged("CurrentBlank");
					NotifyPropertyChanged("BlankExists");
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
				if (CurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					return CurrentBlank.DisplayName;
				}
			}
		}

		public string BlankType
		{
			get
			{
				if (CurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					// A blank without a Type shows an empty type instead of failing on Type.Name.
					if (CurrentBlank.Type != null)
					{
						return CurrentBlank.Type.Name;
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
				if (CurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					return CurrentBlank.MaterialName;
				}
			}
		}

		public string Scaling
		{
			get
			{
				if (CurrentBlank == null)
				{
					return string.Empty;
				}
				else
				{
					// Text is built only when the blank's Mat exists and reports ScalingRequired.
					// Otherwise the result is empty, which also makes ScalingRequired below false.
					if ((CurrentBlank.Mat != null) && CurrentBlank.Mat.ScalingRequired)
					{
						System.Text.StringBuilder builder = new System.Text.StringBuilder();
						// Each axis factor becomes a scale code, formatted with the shared number
						// of decimal places.
						string scaleFactorX = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(CurrentBlank.ScalingX), ScaleCodeManager.ScaleCodeDecimalPlaces());
						string scaleFactorY = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(CurrentBlank.ScalingY), ScaleCodeManager.ScaleCodeDecimalPlaces());
						string scaleFactorZ = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(CurrentBlank.ScalingZ), ScaleCodeManager.ScaleCodeDecimalPlaces());
						// The raw factors, not the formatted strings, pick the layout. Factors
						// 1.0, 1.0, 1.0 give only the X code, while 1.0, 1.0, 1.1 give "x=A, y=B,
						// z=C" with all three codes.
						if ((CurrentBlank.ScalingX != CurrentBlank.ScalingZ) || (CurrentBlank.ScalingY != CurrentBlank.ScalingZ))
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
				// True only when a blank is set and its Scaling text is non-empty.
				return (BlankExists && (!string.IsNullOrEmpty(Scaling)));
			}
		}

		public bool BlankExists
		{
			get { return CurrentBlank != null; }
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			// The event is null when nothing is subscribed, so the check avoids invoking a null
			// delegate.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
