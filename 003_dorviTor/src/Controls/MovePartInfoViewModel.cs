/*
 * Presents read-only figures for the move part command that is currently active: the blank height,
 * the largest required height among its parts, and the largest insertion angles per axis. Every
 * property is worked out again on each read, from the command handler's current command and the
 * global command context, so nothing is cached. Attach subscribes to the command's modification
 * event and to the first part's field changes. Those handlers only raise PropertyChanged, so that
 * bindings read the values again. Attach and Detach are meant to be called in pairs while the same
 * command is current.
 */
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using fmHyperDent.AppLogic;
using bridaLia.Controls;
using fmUtilities;
using fmWPFBase.Utilities;
using fmWPFApp;
using Sylenix.Geo;
using NestedPart = Sylenix.Dental.NestedPart;

namespace dorviTor.Controls
{
    /// <summary>
    /// View model for this dialog window.
    /// 
    /// This is also set as the DataContext for the dialog window.
    /// </summary>
    public sealed class MovePartInfoViewModel : INotifyPropertyChanged
    {
        public const string ID = "MovePartInfo";

        #region Constructor

        /// <summary>
        /// Initializes a new MovePartInfoViewModel instance
        /// </summary>
        public MovePartInfoViewModel()
        {
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// OnLoaded event handler of the attached window (to be called manually by the window)
        /// </summary>
        public void OnLoaded()
        {
        }

        /// <summary>
        /// OnClosing event handler of the attached window (to be called manually by the window)
        /// </summary>
        public void OnClosing()
        {
        }

        #endregion Public methods

        #region Attach / detach

        /// <summary>
        /// Attach event handlers to move part command
        /// </summary>
        public void Attach()
        {
            MovePart cmd = Command;

            if (cmd != null)
            {
                cmd.MovePartModificationApplied += OnMovePartModificationApplied;
                
                // These are raised at once so that a view bound before the command existed reads
                // all three values for the new command.
                this.NotifyPropertyChanged("BlankHeight");
                this.NotifyPropertyChanged("PartHeight");
                this.NotifyPropertyChanged("MaxInsertionDirection");

                // Only the first part's field changes are watched, so a required height change on
                // any other part does not refresh the view through OnFieldChanged.
                if (cmd.Parts != null && cmd.Parts.Count > 0)
                    cmd.Parts[0].FieldChanged += OnFieldChanged;
            }
        }

        /// <summary>
        /// Detach event handlers from move part command
        /// </summary>
        public void Detach()
        {
            // Command is looked up again here, so the handlers are only removed if the same
            // MovePart is still the current command.
            MovePart cmd = Command;

            if (cmd != null)
            {
                cmd.MovePartModificationApplied -= OnMovePartModificationApplied;

                if (cmd.Parts != null && cmd.Parts.Count > 0)
                    cmd.Parts[0].FieldChanged -= OnFieldChanged;
            }
        }

        /// <summary>
        /// After each applied modification only the two values that depend on the parts are raised
        /// again. BlankHeight comes from the command context, not from the command's parts.
        /// </summary>
        private void OnMovePartModificationApplied(Command moveCmd)
        {
            NotifyPropertyChanged("PartHeight");
            NotifyPropertyChanged("MaxInsertionDirection");
        }

        private void OnFieldChanged(object sender, string name)
        {
            // Field names are compared without regard to case by lowering them with the invariant
            // culture, so "RequiredHeight" and "requiredHeight" both match.
            if (name.ToLower(CultureInfo.InvariantCulture) == "requiredheight")
            {
                NotifyPropertyChanged("PartHeight");
                NotifyPropertyChanged("MaxInsertionDirection");
            }
        }

        #endregion Attach / detach

        #region Command

        /// <summary>
        /// Returns the current move part command
        /// </summary>
        public MovePart Command
        {
            // This is null when no command is current or the current command is not a MovePart,
            // and Parts passes that null on.
            get { return CommandHandler.GetInstance().CurrentCommand as MovePart; }
        }

        #endregion Command

        #region Parts

        /// <summary>
        /// Returns the list of selected parts
        /// </summary>
        public List<NestedPart> Parts
        {
            get { return Command?.Parts; }
        }

        #endregion Parts

        #region Blank height

        /// <summary>
        /// Returns the blank height
        /// </summary>
        public string BlankHeight
        {
            get
            {
                // Any missing link in the chain from the globals to the blank type's geometry
                // gives null. That case is shown as the translated "none" text, with "-" as
                // fallback.
                var blankGeom = Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext()?.GetBlank()?.Type?.Geom;

                // A height is formatted with the application's configured number of decimal digits
                // and a translated millimetre suffix.
                return (blankGeom == null) ?
                    MultiLanguageUtil.TranslateStringID("General_Filter_None", "-") :
                    $"{MultiLanguageUtil.FormatDecimalNumber(blankGeom.Height, Globals.GetInstance().NrDecimalDigits)} {MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm")}";
            }
        }

        #endregion Blank height

        #region Part height

        /// <summary>
        /// Returns the maximum required height of all parts
        /// </summary>
        public string PartHeight
        {
            get
            {
                // Because the maximum starts at zero, an empty or missing parts list, or one
                // holding only null entries, shows 0. For example, required heights 8.5 and 12.0
                // give 12.0.
                double height = 0;
                var parts = Parts;

                if (parts != null)
                {
                    foreach (NestedPart part in parts)   //NoCyclomaticTest
                    {
                        if (part != null)
                            height = Math.Max(height, part.RequiredHeight);
                    }
                }

                return $"{MultiLanguageUtil.FormatDecimalNumber(height, Globals.GetInstance().NrDecimalDigits)} {MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm")}";
            }
        }

        #endregion Part height

        #region Maximum insertion direction

        /// <summary>
        /// Returns the maximum insertion direction over all parts
        /// </summary>
        public string MaxInsertionDirection
        {
            get
            {
                // Each axis keeps its own maximum, so the result can combine components from
                // different directions: angles (5, 2, 0) and (3, 7, 1) give (5, 7, 1). Since it
                // starts from the zero vector, no component ever falls below zero.
                Vector3d maxAngles = new Vector3d();

                foreach (NestedPart nestedPart in Parts.WhereNotNull())  //NoCyclomaticTest
                {
                    if (nestedPart.Part != null)
                    {
                        Matrix3d baseToWorld = nestedPart.Part.BaseTransformation;
                        Matrix3d partToWorldTransformation = nestedPart.PartToWorldTransformation;

                        Vector3d insertionDirection = nestedPart.Part.OcclusalInsertionDirection;

                        // A zero-length direction means none is set. The fallback is world up (0,
                        // 0, 1) taken into the part's base frame through the inverse base
                        // transformation, before the part-to-world transformation below is
                        // applied.
                        if (insertionDirection.Length == 0)
                            insertionDirection = baseToWorld.Inverse() * new Vector3d(0, 0, 1);

                        // Directions are brought into world space so that angles from different
                        // parts are compared in one frame.
                        Vector3d worldPathInsertionDirection = partToWorldTransformation * insertionDirection;
                        Vector3d angles = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(worldPathInsertionDirection);

                        maxAngles.X = Math.Max(maxAngles.X, angles.X);
                        maxAngles.Y = Math.Max(maxAngles.Y, angles.Y);
                        maxAngles.Z = Math.Max(maxAngles.Z, angles.Z);

                        // Each preparation line's own insertion direction is checked in the same
                        // way, with the same zero-length fallback.
                        foreach (PrepLine prepLine in nestedPart.Part.GetPrepLines().WhereNotNull()) //NoCyclomaticTest
                        {
                            worldPathInsertionDirection = prepLine.InsertionDirection;

                            if (worldPathInsertionDirection.Length == 0)
                                worldPathInsertionDirection = baseToWorld.Inverse() * new Vector3d(0, 0, 1);

                            worldPathInsertionDirection = partToWorldTransformation * worldPathInsertionDirection;

                            angles = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(worldPathInsertionDirection);

                            maxAngles.X = Math.Max(maxAngles.X, angles.X);
                            maxAngles.Y = Math.Max(maxAngles.Y, angles.Y);
                            maxAngles.Z = Math.Max(maxAngles.Z, angles.Z);
                        }

                        // Screw channel main axes count as insertion directions as well, so an
                        // angled channel can raise the reported maximum.
                        foreach (ScrewChannel screwChannel in nestedPart.Part.GetAllScrewChannels().WhereNotNull()) //NoCyclomaticTest
                        {
                            worldPathInsertionDirection = screwChannel.MainAxis;

                            if (worldPathInsertionDirection.Length == 0)
                                worldPathInsertionDirection = baseToWorld.Inverse() * new Vector3d(0, 0, 1);

                            worldPathInsertionDirection = partToWorldTransformation * worldPathInsertionDirection;
                            angles = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(worldPathInsertionDirection);

                            maxAngles.X = Math.Max(maxAngles.X, angles.X);
                            maxAngles.Y = Math.Max(maxAngles.Y, angles.Y);
                            maxAngles.Z = Math.Max(maxAngles.Z, angles.Z);
                        }
                    }
                }

                // GeometricUtilities turns the combined per-axis maxima into the display text.
                return GeometricUtilities.GetFormattedInsertDirAngleInfo(maxAngles);
            }
        }

        #endregion Maximum insertion direction

        #region INotifyPropertyChanged

        /// <summary>
        /// Event raised when a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With CallerMemberName, a call made without an argument names the calling member. A null
        /// or empty name raises nothing.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
