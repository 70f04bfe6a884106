/*
 * Holds the sinter frame parameters edited in the panel and drives the SetSinterFrame command with
 * them. OnLoaded reads three persisted values and resets the two support plate values to 0. It
 * then starts the command unless a SetSinterFrame is already current. Each later property set
 * pushes the full parameter list into that running command. OnClosing writes the three persisted
 * values back and ends all commands, and OnOK only raises OKClose.
 */
using System;
using System.ComponentModel;
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    public class SinterframeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields; they stay 0.0 until InitializeSinterFrameParameter runs.
        /// </summary>
        private double mWallThickness;
        private double mBaseHeight;
        private double mBaseExtendedWidth;
        private double mSupportPlateThickness;
        private double mSupportPlateCenterOffset;

        public SinterframeViewModel()
        {
        }

        public void OnLoaded()
        {
            InitializeSinterFrameParameter();

            // trigger the command
            SetSinterframeCommandExe();
        }

        public void OnClosing()
        {
            SaveSinterFrameParameter();

            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                commandHandler.EndAllCommands();
            }
        }

        public double WallThickness
        {
            get { return mWallThickness; }
            set
            {
                // Each setter raises its notification even when the value is unchanged, and then
                // pushes all parameters to a running SetSinterFrame command.
                mWallThickness = value;
                NotifyPropertyChanged("WallThickness");

                // update command (if active)
                UpdateSinterpinCommandParameters();
            }
        }

        public double BaseHeight
        {
            get { return mBaseHeight; }
            set
            {
                mBaseHeight = value;
                NotifyPropertyChanged("BaseHeight");

                // update command (if active)
                UpdateSinterpinCommandParameters();
            }
        }

        public double BaseExtendedWidth
        {
            get { return mBaseExtendedWidth; }
            set
            {
                mBaseExtendedWidth = value;
                NotifyPropertyChanged("BaseExtendedWidth");

                // update command (if active)
                UpdateSinterpinCommandParameters();
            }
        }

        public double SupportPlateThickness
        {
            get { return mSupportPlateThickness; }
            set
            {
                mSupportPlateThickness = value;
                NotifyPropertyChanged("SupportPlateThickness");

                // update command (if active)
                UpdateSinterpinCommandParameters();
            }
        }

        public double SupportPlateCenterOffset
        {
            get { return mSupportPlateCenterOffset; }
            set
            {
                mSupportPlateCenterOffset = value;
                NotifyPropertyChanged("SupportPlateCenterOffset");

                // update command (if active)
                UpdateSinterpinCommandParameters();
            }
        }

        private void InitializeSinterFrameParameter()
        {
            try
            {
                AppGlobals appGlob = AppGlobals.Instance();

                // Stored values are unboxed straight to double, so a value that is not a boxed
                // double throws. The catch then skips the remaining assignments: if the base
                // height read throws, WallThickness is already set but BaseHeight,
                // BaseExtendedWidth and both support plate values keep their old values. Each
                // assignment also updates an already running SetSinterFrame command.
                WallThickness = appGlob != null ? (double)appGlob.GetValue("sinterFrameWallThickness") : 1.0;
                BaseHeight = appGlob != null ? (double)appGlob.GetValue("sinterFrameBaseHeight") : 1.0;
                BaseExtendedWidth = appGlob != null ? (double)appGlob.GetValue("sinterFrameExtendedWidth") : 1.0;

                // not persistable
                SupportPlateThickness = 0.0;
                SupportPlateCenterOffset = 0.0;
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        private void SaveSinterFrameParameter()
        {
            try
            {
                AppGlobals appGlob = AppGlobals.Instance();
                if (appGlob != null)
                {
                    // Only these three are saved; the support plate values start at 0.0 on every
                    // load.
                    appGlob.SetValue("sinterFrameWallThickness", WallThickness);
                    appGlob.SetValue("sinterFrameBaseHeight", BaseHeight);
                    appGlob.SetValue("sinterFrameExtendedWidth", BaseExtendedWidth);
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        // methods
        public void SetSinterframeCommandExe()
        {
            if (CommandHandler.GetInstance() != null)
            {
                if (CommandHandler.GetInstance() != null)
                {
                    // The check is on the exact type. A current SetSinterFrame is kept rather than
                    // restarted, while any other command, including a type derived from it, is
                    // ended and replaced.
                    if (CommandHandler.GetInstance().CurrentCommand != null &&
                        CommandHandler.GetInstance().CurrentCommand.GetType().Equals(typeof(SetSinterFrame)))
                    {
                        // don't do anything, since the command already exists
                        return;
                    }

                    CommandHandler.GetInstance().EndAllCommands();

                    // The new command takes the parameters as they stand, so OnLoaded reads them
                    // before calling here.
                    CommandHandler.GetInstance().CommandExe(new SetSinterFrame(false, 1000.0, false, 0.0, 0.0, WallThickness, BaseHeight, BaseExtendedWidth, SupportPlateThickness, false));

                }
            }
        }

        private void UpdateSinterpinCommandParameters()
        {
            // Does nothing unless the current command is a SetSinterFrame. It receives the same
            // values as at creation, except for the first flag.
            if (CommandHandler.GetInstance() != null && CommandHandler.GetInstance().CurrentCommand != null)
            {
                // we already know this type of command
                SetSinterFrame sinterframeCommand = CommandHandler.GetInstance().CurrentCommand as SetSinterFrame;
                if (sinterframeCommand != null)
                {
                    sinterframeCommand.UpdateParameters(1000.0, false, 0.0, 0.0, WallThickness, BaseHeight, BaseExtendedWidth, SupportPlateThickness, false);
                }
            }
        }

        public delegate void OKCloseHandler(object sender);
        public event OKCloseHandler OKClose;

        /// <summary>
        /// Raises OKClose; the sinter frame set mode ends on it.
        /// </summary>
        public void OnOK()
        {
            // Only raises the event; this class neither saves nor ends the command on OK.
            OKClose?.Invoke(this);
        }

        // events
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
