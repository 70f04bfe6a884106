/*
 * Lazy singleton holding the parts for the current prepare mode. Setting PartsToPrepare stores the
 * list, replaces the command context's focused objects with its non-null parts, and then raises
 * PartToPrepareChanged with the new list. PartToPrepare gives the first part, and
 * PartToPrepareOrSelected falls back to the part of the single selected object. LastPartsToPrepare
 * is a plain property that this class never sets itself.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using System.Collections.Generic;

namespace bridaLia.AppLogic
{
    // class to store and access data of current prepare operation mode.
    public class PrepareObjectGlobals
    {
        /// <summary>
        /// event: part to switch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="partsToPrepare"></param>
        public delegate void PartToPrepareChangedHandler(object sender, List<NestedPart> partsToPrepare);

        private static PrepareObjectGlobals mInstance = null;
        /// <summary>
        /// Created on the first read and reused afterwards.
        /// </summary>
        public static PrepareObjectGlobals Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new PrepareObjectGlobals();
                }

                return mInstance;
            }
        }

        private PrepareObjectGlobals()
        {
        }

        public event PartToPrepareChangedHandler PartToPrepareChanged;

        private List<NestedPart> mPartsToPrepare = null;
        public List<NestedPart> PartsToPrepare
        {
            get { return mPartsToPrepare; }
            set
            {
                mPartsToPrepare = value;

                // Without a global instance or context the list is still stored and the event
                // still raised; only the focus update is skipped.
                CommandContext context = Globals.GetInstance()?.GetCommandContext();
                if (context != null)
                {
                    // Focus is cleared even when the new value is null, so assigning null removes
                    // all focused objects.
                    context.ClearFocusedObjects();

                    if (mPartsToPrepare != null)
                    {
                        foreach (NestedPart mp in mPartsToPrepare)
                        {
                            if (mp != null)
                            {
                                context.AddFocusedObject(mp);
                            }
                        }
                    }
                }

                if (this.PartToPrepareChanged != null)
                {
                    // Raised on every assignment, including when the same list is assigned again.
                    this.PartToPrepareChanged(this, mPartsToPrepare);
                }
            }
        }

        public NestedPart PartToPrepare
        {
            get
            {
                // A null list and an empty list both give null.
                if (this.PartsToPrepare?.Count > 0)
                {
                    return this.PartsToPrepare[0];
                }

                return null;
            }
        }

        /// <summary>
        /// The part of a prepare tool started from a toolbar: the part to prepare, else the part of
        /// the one selected object (the part itself or one of its features).
        /// </summary>
        public NestedPart PartToPrepareOrSelected
        {
            get
            {
                if (this.PartToPrepare != null)
                {
                    return this.PartToPrepare;
                }

                CommandContext context = fmInterfaceBase.Globals.GetCommandContext();
                // A null context, no selection or more than one selected object all give null. A
                // missing model also makes the result null.
                DomainObject selected = context?.ExactlyOneObjectSelected<DomainObject>();
                return (selected != null) ? context.Model?.FindPartOf(selected) : null;
            }
        }

        public List<NestedPart> LastPartsToPrepare { get; set; }
    }
}
