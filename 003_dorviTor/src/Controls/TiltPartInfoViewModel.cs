/*
 * Reports three values for the tilt module in the compact ribbon: the blank height, the largest
 * required height among the selected nested parts, and the largest insertion-direction angles of
 * those parts. Attach subscribes to the current TiltPartInBlankMode command's modification event
 * and to the selection's Changed event, and Detach removes both subscriptions, so the two are
 * meant to be called as a pair. A selection change rebuilds Parts. Both a selection change and a
 * tilt modification raise PropertyChanged for PartHeight and MaxInsertionDirection, whose getters
 * recompute from Parts on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Sylenix.Dental;
using fmHyperDent;
using fmHyperDent.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using fmWPFApp;
using bridaLia.Commands;
using Sylenix.Geo;
using dorviTor;

namespace dorviTor.Controls
{
    /// <summary>
    /// View model for the tilt module entry in compact ribbon.
    /// </summary>
    public sealed class TiltPartInfoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ID of the module.
        /// </summary>
        public const string ID = "TiltPartInfo";

        /// <summary>
        /// Filled by OnSelectionChanged, which clears and refills this same list instead of
        /// replacing it. The getters still check for null because the public setter can assign one.
        /// </summary>
        public List<NestedPart> Parts { get; set; } = new List<NestedPart>();

        /// <summary>
        /// Called when module is shown.
        /// </summary>
        public void OnLoaded()
        {
        }

        /// <summary>
        /// Called when module is closed.
        /// </summary>
        public void OnClosing()
        {
        }

        /// <summary>
        /// Attaches the module to framework entity.
        /// </summary>
        public void Attach()
        {
            // Command is looked up again from CommandHandler on every access. A local copy makes
            // the null check and the subscription use the same instance.
            var command = Command;
            if (command != null)
            {
                command.TiltPartModificationApplied += OnTiltPartModificationApplied;

                // BlankHeight is announced only here; neither selection changes nor tilt
                // modifications re-raise it.
                NotifyPropertyChanged("BlankHeight");
                NotifyPropertyChanged("PartHeight");
                NotifyPropertyChanged("MaxInsertionDirection");
            }

            // Runs even when the current command is not a tilt command, so selection tracking
            // works either way.
            AttachToSelection();
        }

        /// <summary>
        /// Detaches the module from framework entity.
        /// </summary>
        public void Detach()
        {
            var command = Command;
            if (command != null)
            {
                command.TiltPartModificationApplied -= OnTiltPartModificationApplied;
            }

            DetachFromSelection();
        }

        /// <summary>
        /// A tilt modification changes the parts' placement in the blank, so only the two
        /// part-derived values are re-announced.
        /// </summary>
        private void OnTiltPartModificationApplied(Command moveCmd)
        {
            NotifyPropertyChanged("PartHeight");
            NotifyPropertyChanged("MaxInsertionDirection");
        }

        /// <summary>
        /// The `as` cast yields null whenever the current command is of another type. Attach and
        /// Detach depend on that null.
        /// </summary>
        public TiltPartInBlankMode Command => CommandHandler.GetInstance().CurrentCommand as TiltPartInBlankMode;

        private void AttachToSelection()
        {
            // The explicit cast throws if the global instance is of another type.
            // Null-conditionals only cover a null instance, a null context or a missing selection.
            var selection = ((fmWPFApp.Globals)Globals.GetInstance())?.GetCommandContext()?.Selection;
            if (selection != null)
            {
                selection.Changed += OnSelectionChanged;
                // Called once directly so Parts reflects whatever was already selected when the
                // module was attached.
                OnSelectionChanged(selection);
            }
        }

        private void DetachFromSelection()
        {
            var selection = ((fmWPFApp.Globals)Globals.GetInstance())?.GetCommandContext()?.Selection;
            if (selection != null)
            {
                selection.Changed -= OnSelectionChanged;
            }
        }

        /// <summary>
        /// If the sender is not an ObjectSelection, objs is null and Parts ends up empty.
        /// </summary>
        private void OnSelectionChanged(object pSender)
        {
            var objs = (pSender as ObjectSelection)?.GetObjects();
            // Clearing first drops parts that are no longer selected. Objects that are not
            // NestedPart are skipped.
            Parts.Clear();
            if (objs != null)
            {
                foreach (var obj in objs)
                {
                    if (obj is NestedPart part)
                        Parts.Add(part);
                }
            }

            NotifyPropertyChanged("PartHeight");
            NotifyPropertyChanged("MaxInsertionDirection");
        }

        /// <summary>
        /// Gets the height of the blank.
        /// </summary>
        public string BlankHeight
        {
            get
            {
                // A null anywhere in this chain shows the translated "none" text, with "-" as the
                // fallback.
                var blankGeom = ((fmWPFApp.Globals)Globals.GetInstance())?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.Type?.Geom;
                if (blankGeom == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

                // Produces the number with the configured decimal digits, a space, then the
                // translated millimetre abbreviation, with "mm" as the fallback.
                return $"{MultiLanguageUtil.FormatDecimalNumber(blankGeom.Height, fmHyperDent.Globals.NrDecimalDigits())} "
                    + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
            }
        }

        /// <summary>
        /// Gets the height of the part.
        /// </summary>
        public string PartHeight
        {
            get
            {
                // Starting at 0.0 means an empty selection shows zero, and no part can pull the
                // result below zero. For example, parts requiring 8.2 and 11.7 give 11.7.
                double max = 0.0;
                if (Parts != null)
                {
                    foreach (var part in Parts)
                    {
                        if (part != null)
                            max = Math.Max(max, part.RequiredHeight);
                    }
                }

                return MultiLanguageUtil.FormatDecimalNumber(
                        max,
                        fmHyperDent.Globals.NrDecimalDigits()) + " " +
                        MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
            }
        }

        public string MaxInsertionDirection
        {
            get
            {
                // Each component holds a running maximum over every direction examined for every
                // selected part, starting from a default-constructed vector.
                var angles = new Vector3d();
                if (Parts != null)
                {
                    foreach (var nestedPart in Parts)
                    {
                        if (nestedPart != null && nestedPart.Part != null)
                        {
                            var baseTransformation = nestedPart.Part.BaseTransformation;
                            var partToWorldTransformation = nestedPart.PartToWorldTransformation;
                            // The part's occlusal insertion direction is checked first. A
                            // zero-length vector is replaced by +Z mapped through the inverse of
                            // the part's base transformation.
                            Vector3d dir = nestedPart.Part.OcclusalInsertionDirection;
                            if (dir.Length == 0)
                            {
                                dir = baseTransformation.Inverse() * new Vector3d(0, 0, 1);
                            }

                            // Mapping to world coordinates lets the part's current tilt in the
                            // blank affect the computed angles.
                            var dirW = partToWorldTransformation * dir;
                            var newAngles = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(dirW);

                            // The maxima are taken per component, so they can come from different
                            // directions. For example, angles (5, 2, 0) and (3, 7, 0) combine to
                            // (5, 7, 0).
                            angles.X = Math.Max(angles.X, newAngles.X);
                            angles.Y = Math.Max(angles.Y, newAngles.Y);
                            angles.Z = Math.Max(angles.Z, newAngles.Z);

                            // Each prep line's insertion direction gets the same fallback, world
                            // mapping and per-component maximum.
                            var prepLines = nestedPart.Part.GetPrepLines();
                            if (prepLines != null)
                            {
                                foreach (var prepLine in prepLines)
                                {
                                    if (prepLine != null)
                                    {
                                        dir = prepLine.InsertionDirection;
                                        if (dir.Length == 0)
                                        {
                                            dir = baseTransformation.Inverse() * new Vector3d(0, 0, 1);
                                        }

                                        dirW = partToWorldTransformation * dir;
                                        newAngles = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(dirW);

                                        angles.X = Math.Max(angles.X, newAngles.X);
                                        angles.Y = Math.Max(angles.Y, newAngles.Y);
                                        angles.Z = Math.Max(angles.Z, newAngles.Z);
                                    }
                                }
                            }

                            // Each screw channel's main axis is handled the same way, so channels
                            // can raise the reported angles too.
                            var screwChannels = nestedPart.Part.GetAllScrewChannels();
                            if (screwChannels != null)
                            {
                                foreach (var screwChannel in screwChannels)
                                {
                                    if (screwChannel != null)
                                    {
                                        dir = screwChannel.MainAxis;
                                        if (dir.Length == 0)
                                        {
                                            dir = baseTransformation.Inverse() * new Vector3d(0, 0, 1);
                                        }

                                        dirW = partToWorldTransformation * dir;
                                        newAngles = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(dirW);

                                        angles.X = Math.Max(angles.X, newAngles.X);
                                        angles.Y = Math.Max(angles.Y, newAngles.Y);
                                        angles.Z = Math.Max(angles.Z, newAngles.Z);
                                    }
                                }
                            }

                        }
                    }
                }

                // The combined per-axis maxima are turned into display text by GeometricUtilities.
                return GeometricUtilities.GetFormattedInsertDirAngleInfo(angles);
            }
        }


        /// <summary>
        /// Notifies views about changes in property values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Makes sure the GUI is updated according to property values.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When no name is passed, CallerMemberName supplies the caller's name. The guard skips
            // raising the event for a null or empty name.
            if (string.IsNullOrEmpty(propertyName))
                return;

            // With no subscribers the null-conditional makes this a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
