namespace fmInterfaceBase.Interaction.Base {
    /// <summary>The cursors a command can show over the model view; spellings the callers use are equal.</summary>
    public enum Cursors {
        Default = 0,
        Arrow = 1, ARROW = Arrow, ArrowCursor = Arrow,
        ARROW_ADD,
        UpArrow,
        CrossHair,
        ContourPointCursor,
        Hand,
        HandleCursor,
        Drag,
        Pickup,
        MoveSchraffur,
        Part,
        Pen,
        SuspSelect,
        Wait
    }
}
