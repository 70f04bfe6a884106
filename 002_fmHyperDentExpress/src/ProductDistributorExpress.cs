namespace fmHyperDentExpress
{
    /// <summary>Product settings of the Express program.</summary>
    public sealed class ProductDistributorExpress : bridaLia.ProductDistributor
    {
        protected override string OnGetUIComponentPath()
        {
            return "UIComponents\\Express\\";
        }
    }
}
