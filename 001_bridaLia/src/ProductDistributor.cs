namespace bridaLia
{
    /// <summary>
    /// Product specific settings of a program; each program derives its own.
    /// </summary>
    public class ProductDistributor
    {
        /// <summary>Relative folder, with a trailing backslash, of the product's UI components.</summary>
        public string UIComponentPath => OnGetUIComponentPath();

        protected virtual string OnGetUIComponentPath()
        {
            return "UIComponents\\";
        }

        public virtual void Destroy()
        {
        }
    }
}
