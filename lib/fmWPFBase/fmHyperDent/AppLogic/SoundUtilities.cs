/*
 * Plays a system sound when a calculation ends: the asterisk sound on success, the hand sound on a
 * problem.
 */
using System.Media;

namespace fmHyperDent.AppLogic {
    /// <summary>Sounds played when a calculation ends.</summary>
    public static class SoundUtilities {
        public static void PlaySound_CalculationComplete() {
            SystemSounds.Asterisk.Play();
        }

        public static void PlaySound_CalculationProblem() {
            SystemSounds.Hand.Play();
        }
    }
}
