/*
 * Holds the main window's layout state for data binding: the side control bar's width and
 * expansion, the bottom dock's visibility, size and mode, and the splitter and thumb sizes that
 * depend on touch. Setters that change the covered screen area call UpdateFocusOffset. That method
 * passes the control bar and bottom dock extents as edge offsets to the current scene through
 * ResizeOffset. If the scene does not exist yet, the update waits on the controller's SceneReady
 * event. OnLoaded and OnClosing must be called in pairs, because they add and remove handlers on
 * static events.
 */
namespace dorviTor {
  #region imports

  using System.ComponentModel;
  using System.Windows;
  using System.Runtime.CompilerServices;

  using bridaLia;
	using bridaLia.AppLogic;
	using bridaLia.Controls;

	using fmInterfaceBase.Interaction.Graphics;

  #endregion

  public sealed partial class DorviTorViewModel : INotifyPropertyChanged {
    #region operators
    #endregion

    #region queries
    #endregion

    #region commands
    #endregion

    /// <summary>
    /// The model-view subscription is made here rather than in OnLoaded, and OnClosing is the only
    /// place that removes it.
    /// </summary>
    public DorviTorViewModel() {
      MessageExpandedCommand = new fmWPFBase.Commands.RelayCommand(this.MessageExpanded_Execute, null);

      ModelViewHandler.Instance.ModelViewChangedEvent	+= OnModelViewChanged;
		}
		
		/// <summary>
		/// After subscribing, this raises IsInteractionMessageExpanded again so the view reads its
		/// current value.
		/// </summary>
		public void OnLoaded() {
      CalculationControl.CalcMessagesExpanded			  += OnCalcMessagesExpanded;
			EnvironmentSelectionControl.EnvironmentSelectionLoaded						+= OnToolbarSelectionLoaded;
      PartSelectionControl.PartSelectionLoaded          += OnToolbarSelectionLoaded;

      NotifyPropertyChanged(nameof(IsInteractionMessageExpanded));
		}

		/// <summary>
		/// Removes the handlers added here, in OnLoaded and in the constructor, so handlers do not
		/// pile up on the static events.
		/// </summary>
		public void OnClosing() {
      CalculationControl.CalcMessagesExpanded			  -= OnCalcMessagesExpanded;
			EnvironmentSelectionControl.EnvironmentSelectionLoaded						-= OnToolbarSelectionLoaded;
      PartSelectionControl.PartSelectionLoaded          -= OnToolbarSelectionLoaded;
      ModelViewHandler.Instance.ModelViewChangedEvent	-= OnModelViewChanged;
		}

		private void OnModelViewChanged(SceneView sceneView, bool isFirstUse) {
      // The new view's scene gets the focus offsets of the control bar.
      UpdateFocusOffset();
		}
		
		/// <summary>
		/// Values outside the minimum and maximum are ignored and the old width is kept. For
		/// example, setting 300 leaves 407 in place, because the minimum equals the default of 407.
		/// </summary>
		public double ControlBarSize {
			get {
				return mControlBarSize;
			}
			set {
				if(value < ControlBarMinSize) {
					return;
				}
				if(value > ControlBarMaxSize) {
					return;
				}

				if(mControlBarSize != value) {
					mControlBarSize 	= value;

					NotifyPropertyChanged(nameof(ControlBarSize));

					UpdateFocusOffset();
				}
			}
		}
		private double mControlBarSize = ControlBarSizeDefault;
    /// <summary>
    /// The minimum equals the default, so the bar can only be widened from its starting width.
    /// </summary>
    public double ControlBarMinSize {
      get {
        return ControlBarSizeDefault;
      }
    }
    public double ControlBarMaxSize {
      get {
        return 854.7;
      }
    }
		public double ControlBarToolsSmallSize {
			get {
				return 290;
			}
		}
    public const double ControlBarSizeDefault	= 407;

		/// <summary>
		/// Computes only the control bar's horizontal offset and leaves both height offsets at
		/// zero. The bottom dock is not counted here, unlike in UpdateFocusOffset.
		/// </summary>
		private void OnGetFocusOffset(
			out int widthFocusBeginOffset,
			out int heightFocusBeginOffset,
			out int widthFocusEndOffset,
			out int heightFocusEndOffset
		) {
			widthFocusBeginOffset 	= 0;
			heightFocusBeginOffset 	= 0;
			widthFocusEndOffset 	= 0;
			heightFocusEndOffset 	= 0;

			if(ControlBarExpanded) {
				if(Globals.GetInstance().OperationAlignment == System.Windows.HorizontalAlignment.Left) {
					widthFocusBeginOffset	= (int) ControlBarSize;
				} else {
					widthFocusEndOffset		= (int) ControlBarSize;
				}
			}
		}

    /// <summary>
    /// Returns without doing anything when there is no controller; the next model-view change calls
    /// this again.
    /// </summary>
    private void UpdateFocusOffset() {
      IController controller = ModelViewHandler.Instance.CurrentSceneView?.ModelView.Controller;
      if(controller == null) {
        return;
      }

      // Unsubscribing first means repeated calls while the scene is missing do not stack several
      // SceneReady handlers.
      controller.SceneReady -= OnSceneReady;

      Sylenix.Dental.ModelScene3d scene = controller?.Scene;
      if(scene != null) {
        int widthFocusBeginOffset		= 0;
				int heightFocusBeginOffset	= 0;
				int widthFocusEndOffset		= 0;
				int heightFocusEndOffset	= 0;

				// The bar sits on the edge named by OperationAlignment. An expanded bar of 407
				// with Left alignment gives a begin width of 407 and an end width of 0; Right
				// alignment swaps them. The int cast truncates, so the 854.7 maximum becomes 854.
				if(ControlBarExpanded) {
					if(Globals.GetInstance().OperationAlignment == System.Windows.HorizontalAlignment.Left) {
						widthFocusBeginOffset	= (int) ControlBarSize;
					} else {
						widthFocusEndOffset		= (int) ControlBarSize;
					}
				}

				// In Splitter mode the dock's full size is used, and otherwise the fixed 146
				// collapsed height. For example, Splitter mode at 465 gives a bottom offset of
				// 465. The top offset always stays 0.
				if(BottomDockShown) {
					heightFocusEndOffset	= (BottomDockSizeMode == BottomDockMode.Splitter) ? (int) BottomDockSize : (int) BottomDockCollapsedSize;
				}

        scene.ResizeOffset(widthFocusBeginOffset, heightFocusBeginOffset, widthFocusEndOffset, heightFocusEndOffset);
      } else {
        // The update is deferred: OnSceneReady runs this method again once the scene exists, and
        // the unsubscribe above then detaches the handler.
        controller.SceneReady += OnSceneReady;
      }
    }

    private void OnSceneReady() {
      UpdateFocusOffset();
    }

		/// <summary>
		/// Recomputes the offsets so the bar's width is moved to the side given by the current
		/// OperationAlignment.
		/// </summary>
		public void ReactOnOperationAlignment() {
			UpdateFocusOffset();
		}
		
		public bool ControlBarExpanded {
			get {
				return mControlBarExpanded;
			}
			set {
				if(mControlBarExpanded != value) {
					mControlBarExpanded = value;
					
					NotifyPropertyChanged(nameof(ControlBarExpanded));
					
					UpdateFocusOffset();
				}
			}
		}
		private bool mControlBarExpanded = true;
		
		public void ToggleControlBarExpander() {
			ControlBarExpanded = !ControlBarExpanded;
		}
		
    /// <summary>
    /// Expanding the calculation messages switches the dock to Splitter mode, and collapsing them
    /// switches it to Collapsed. The mode setter then refreshes the offsets.
    /// </summary>
    private void OnCalcMessagesExpanded(object sender, bool isExpanded) {
			BottomDockSizeMode = (isExpanded) ? BottomDockMode.Splitter : BottomDockMode.Collapsed;
    }
    /// <summary>
    /// Subscribed in OnLoaded for both toolbar selection events, but it does nothing.
    /// </summary>
    private void OnToolbarSelectionLoaded(object sender, bool loaded) {
    }
		
		/// <summary>
		/// Reads enableTouchManipulation from the global settings on every get. A missing settings
		/// instance or a missing value gives the non-touch size of 5.
		/// </summary>
		public double ViewsSplitterSize {
			get {
				if(Sylenix.Dental.AppGlobals.Instance() != null) {
					object enableTouchManipulation = Sylenix.Dental.AppGlobals.Instance().GetValue("enableTouchManipulation");
					if((enableTouchManipulation != null) && ((bool) enableTouchManipulation)) {
						return 20;
					}
				}
				return 5;
			}
		}
		
		/// <summary>
		/// Uses the same touch check as ViewsSplitterSize: 20 with touch, 12 without. The height
		/// below follows the same pattern with 48 and 32.
		/// </summary>
		public double ExpanderThumbWidth {
			get {
				if(Sylenix.Dental.AppGlobals.Instance() != null) {
					object enableTouchManipulation = Sylenix.Dental.AppGlobals.Instance().GetValue("enableTouchManipulation");
					if((enableTouchManipulation != null) && ((bool) enableTouchManipulation)) {
						return 20;
					}
				}
				return 12;
			}
		}
		public double ExpanderThumbHeight {
			get {
				if(Sylenix.Dental.AppGlobals.Instance() != null) {
					object enableTouchManipulation = Sylenix.Dental.AppGlobals.Instance().GetValue("enableTouchManipulation");
					if((enableTouchManipulation != null) && ((bool) enableTouchManipulation)) {
						return 48;
					}
				}
				return 32;
			}
		}

    public fmWPFBase.Commands.RelayCommand MessageExpandedCommand { get; set; }
    /// <summary>
    /// Toggles the interaction message panel. The command is built with null as its second
    /// argument.
    /// </summary>
    private void MessageExpanded_Execute() {
      IsInteractionMessageExpanded = !IsInteractionMessageExpanded;
    }

    public bool IsInteractionMessageExpanded {
      get {
        return mIsInteractionMessageExpanded;
      }
      set {
        if(mIsInteractionMessageExpanded != value) {
          mIsInteractionMessageExpanded = value;

          NotifyPropertyChanged(nameof(IsInteractionMessageExpanded));
        }
      }
    }
    private bool mIsInteractionMessageExpanded	= true;

    /// <summary>
    /// Reads useheaderlogo once and caches the result, and a missing instance or value gives false.
    /// OnHeaderLogoChanged clears the cache so that the next get reads it again.
    /// </summary>
    public bool IsHeaderLogoShown {
      get {
        if(!mIsHeaderLogoShown.HasValue) {
          object isHeaderLogoShown = Sylenix.Dental.AppGlobals.Instance()?.GetValue("useheaderlogo");
          mIsHeaderLogoShown = ((isHeaderLogoShown != null) && (bool) isHeaderLogoShown);
        }
        return mIsHeaderLogoShown.Value;
      }
    }
		private bool? mIsHeaderLogoShown;
    public void OnHeaderLogoChanged() {
      mIsHeaderLogoShown	= null;

      NotifyPropertyChanged(nameof(IsHeaderLogoShown));
    }
		
		/// <summary>
		/// The argument is not read. Raising these three names makes bindings call the getters
		/// again, and the getters query the global touch setting themselves.
		/// </summary>
		public void HandleTouchManipulation(bool enableTouchManipulation) {
			NotifyPropertyChanged(nameof(ViewsSplitterSize));
			NotifyPropertyChanged(nameof(ExpanderThumbWidth));
			NotifyPropertyChanged(nameof(ExpanderThumbHeight));
		}
		
		/// <summary>
		/// Also raises BottomDockSize and BottomDockSplitterShown, because both are derived from
		/// this flag.
		/// </summary>
		public bool BottomDockShown {
			get {
				return mBottomDockShown;
			}
			set {
				if(mBottomDockShown != value) {
					mBottomDockShown = value;
					
					NotifyPropertyChanged(nameof(BottomDockShown));
          NotifyPropertyChanged(nameof(BottomDockSize));
          NotifyPropertyChanged(nameof(BottomDockSplitterShown));

          UpdateFocusOffset();
				}
			}
		}
		private bool mBottomDockShown;
		
		public bool BottomDockSplitterShown {
			get {
        return BottomDockShown && BottomDockSizeMode == BottomDockMode.Splitter;
			}
		}
		
		/// <summary>
		/// Reports 0 while the dock is hidden but keeps the stored size. The setter ignores values
		/// outside 215 to 680; for example, 700 keeps the old size. The range check runs only when
		/// the value differs from the stored one.
		/// </summary>
		public double BottomDockSize {
			get {
        if(!BottomDockShown) {
          return 0;
        }
				return mBottomDockSize;
			}
			set {
				if(mBottomDockSize != value) {
          if(value < BottomDockMinSize) {
						return;
					}
					if(value > BottomDockMaxSize) {
						return;
					}

					mBottomDockSize = value;

					NotifyPropertyChanged(nameof(BottomDockSize));

          UpdateFocusOffset();
				}
			}
		}
    public double BottomDockMinSize {
      get {
        return 215;
      }
    }
    public double BottomDockMaxSize {
      get {
        return 680;
      }
    }
		public double BottomDockCollapsedSize {
      get {
        return 146;
			}
		}
    /// <summary>
    /// The default of 465 lies inside the allowed range of 215 to 680.
    /// </summary>
    public const double BottomDockSizeDefault   = 465;

		private double mBottomDockSize		= BottomDockSizeDefault;

    /// <summary>
    /// Changing the mode alters what BottomDockSize and BottomDockSplitterShown mean, so those are
    /// raised too and the offsets are recomputed.
    /// </summary>
    public BottomDockMode BottomDockSizeMode {
      get {
        return mBottomDockSizeMode;
      }
      set {
        if(mBottomDockSizeMode != value) {
          mBottomDockSizeMode = value;

          NotifyPropertyChanged(nameof(BottomDockSizeMode));
          NotifyPropertyChanged(nameof(BottomDockSize));
          NotifyPropertyChanged(nameof(BottomDockSplitterShown));

          UpdateFocusOffset();
        }
      }
    }
    private BottomDockMode mBottomDockSizeMode;
    #region attributes
    #endregion

    /// <summary>
    /// Null or empty names are ignored. When a property calls this without an argument,
    /// CallerMemberName supplies the property's name.
    /// </summary>
    private void NotifyPropertyChanged(
        [CallerMemberName]
        string propertyName = null
    ) {
        if (string.IsNullOrEmpty(propertyName)) {
            return;
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
