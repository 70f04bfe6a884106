/*
 * Extends the shared command-line options with one string option, Overlay, which is marked
 * MakeValueLowerCase.
 */
namespace dorviTor {
	#region imports

	using System.Windows;

	using fmUtilities;

	using Sylenix.Dental;
	using bridaLia.AppLogic;

	#endregion

	public sealed class CommandLineOptions : CommandLineOptionsBase {
		[MakeValueLowerCase]
		public string Overlay {
			get; set;
		}
	}
}
