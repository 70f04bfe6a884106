/*
 * Supplies a product distributor that points UI component lookup to the relative Compact subfolder
 * of UIComponents, otherwise inheriting from ProductDistributor.
 */
namespace dorviTor {
	#region imports


	using fmInterfaceBase;
  using fmInterfaceBase.Interaction.Graphics;
  using fmUtilities;

	using bridaLia;
	using bridaLia.Controls;
  using bridaLia.AppLogic;

	using Sylenix.Dental;


	#endregion

	public sealed class ProductDistributorCompact : ProductDistributor {
		public ProductDistributorCompact() {
		}

		protected override string OnGetUIComponentPath() {
			return "UIComponents\\Compact\\";
		}
  }
}
