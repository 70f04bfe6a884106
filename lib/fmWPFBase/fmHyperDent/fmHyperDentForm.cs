namespace fmHyperDent {
    /// <summary>Marks the assembly that holds the dental commands; the program finds command types through it by reflection.</summary>
    public static class fmHyperDentForm {
    }
}
