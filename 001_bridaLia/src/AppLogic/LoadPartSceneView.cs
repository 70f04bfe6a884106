/*
 * Drives the load-part scene on top of the nesting base behaviour, and also builds the status text
 * for toolpath calculation. ValidateInfoMessage asks the toolpath calculation command to split the
 * parts in the global command context into complete and incomplete lists. It then picks a
 * localized sentence from those two counts and posts it to the shared command info text. The
 * operation panel and disposal follow the same pattern as the other nesting scenes: build the
 * panel on demand from the operation control, destroy it on PreRelease, and close the model view
 * once on Dispose.
 */
using bridaLia.Commands;
using Sylenix.Dental;

namespace bridaLia.AppLogic
{
    public class LoadPartSceneView : NestingSceneView
    {
        public const string SceneID = "loadpart";

        private Sylenix.Utils.LocString mLabel;

        private System.Windows.FrameworkElement mOperationView;

        private bool disposed;

        public override string ID => SceneID;

        public override Sylenix.Utils.LocString Label
        {
            get
            {
                if ((object)mLabel == null)
                {
                    // Created on the first read and then reused.
                    mLabel = new Sylenix.Utils.LocString("Form_Dialog_LoadPart", "Load part");
                }
                return mLabel;
            }
        }

        public LoadPartSceneView(Sylenix.Dental.ObjectSelection selection, Sylenix.Dental.DomainModel model, fmInterfaceBase.Interaction.Graphics.IModelView modelView)
            : base(selection, model, modelView)
        {
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if ((object)mOperationView == null)
                {
                    // The result is kept only if it is a FrameworkElement. Otherwise the field
                    // stays null and the next read calls the control again.
                    object obj = CallToOperationControl(ID, CreateID);
                    if (obj != null)
                    {
                        mOperationView = obj as System.Windows.FrameworkElement;
                    }
                    if ((object)mOperationView != null)
                    {
                        mOperationView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        mOperationView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    }
                }
                return mOperationView;
            }
        }

        public override void ValidateInfoMessage()
        {
            // Only the complete and incomplete lists are read below. Their two counts alone choose
            // the message.
            RunCalculateToolpaths.GetCalcDependentParts(Globals.GetInstance().GetCommandContext(), out var eligible, out var completeParts, out var incompleteParts);
            string text = string.Empty;
            // The four branches cover each mix of zero and nonzero counts. For example, 2 complete
            // and 1 incomplete part skip the first three branches and reach the mixed one.
            if (completeParts.Count == 0 && incompleteParts.Count == 0)
            {
                text = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("ModelView_Calculation_LoadAPart", "Load a part to be calculated.");
            }
            else if (completeParts.Count > 0 && incompleteParts.Count == 0)
            {
                // Exactly one part gets its own sentence. Two or more use the template with the
                // count filled in.
                if (completeParts.Count == 1)
                {
                    text = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("ModelView_Calculation_PartIsReady", "Part is ready to be calculated.");
                }
                else
                {
                    Sylenix.Utils.LocString readyText = new Sylenix.Utils.LocString("ModelView_Calculation_PartsAreReady", "[count] parts are ready to be calculated");
                    // The [count] placeholder is filled with the number of complete parts, so 3
                    // ready parts produce the plural sentence with 3.
                    readyText.InsertParameter("count", completeParts.Count);
                    text = readyText.GetString();
                }
            }
            else if (completeParts.Count == 0 && incompleteParts.Count > 0)
            {
                if (incompleteParts.Count == 1)
                {
                    text = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("ModelView_Calculation_PartNotReady", "Part can not be calculated.");
                }
                else
                {
                    Sylenix.Utils.LocString notReadyText = new Sylenix.Utils.LocString("ModelView_Calculation_PartsNotReady", "[count] parts can not be calculated");
                    // Same template pattern for parts that cannot be calculated, here counted from
                    // the incomplete list.
                    notReadyText.InsertParameter("count", incompleteParts.Count);
                    text = notReadyText.GetString();
                }
            }
            else if (completeParts.Count > 0 && incompleteParts.Count > 0)
            {
                Sylenix.Utils.LocString mixedText = new Sylenix.Utils.LocString("ModelView_Calculation_PartsMixedReady", "[ready] of [all] parts are ready to be calculated");
                mixedText.InsertParameter("ready", completeParts.Count);
                // [all] is the sum of both lists. With 4 ready and 2 not ready, the text reads 4
                // of 6 parts.
                mixedText.InsertParameter("all", completeParts.Count + incompleteParts.Count);
                text = mixedText.GetString();
            }
            // The chosen sentence goes to the static command info text of CommandContext rather
            // than to this view.
            fmInterfaceBase.Commands.CommandContext.CommandInfoText.InsertInformation_NoStack(text);
        }

        public override void PreRelease()
        {

            if ((object)mModelView != null)
            {
                // Removing a handler that was never added does nothing, so this is harmless on the
                // three-argument constructor path.
                mModelView.SceneReady -= OnSceneReady;
            }
            if ((object)mOperationView != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
        }

        public override void Destroy()
        {
            Dispose();
        }

        ~LoadPartSceneView()
        {
            Dispose(disposing: false);
        }

        public override void Dispose()
        {
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Explicit disposal closes the model view and drops the reference. The flag skips
                // this on repeat calls, and base.Dispose is called every time.
                if (disposing && (object)mModelView != null)
                {
                    mModelView.OnClosing();
                    mModelView.Dispose();
                    mModelView = null;
                }
                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
