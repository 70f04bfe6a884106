/*
 * Prints automatically after a calculation, filling the print document with the calculation's data
 * and its folder's document images, and reports any failure in an error box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;

namespace bridaLia
{
    public partial class bridaLiaWindow
    {
        /// <summary>
        /// After a calculation that calculated parts, prints the project document (the project's data and the blank
        /// images made before the calculation) when the setting "printAutoAfterCalc" is on.
        /// </summary>
        private void PrintAfterCalculation(ModelCalculator calculator)
        {
            object print = AppGlobals.Instance().GetValue("printAutoAfterCalc");
            // A setting that is missing or not a bool counts as off.
            if (!(print is bool) || !(bool)print || calculator == null
                || calculator.Success == CalculationSuccess.NotCalculated || calculator.Success == CalculationSuccess.Error)
                return;
            try
            {
                PrintDocument.Data = fmHyperDent.AppLogic.CalcInfoConverter.GetDentalPrintData();
                // The previous print's images are disposed before clearing, so their bitmaps do
                // not stay alive.
                PrintDocument.Images.ForEach(i => i.Dispose());
                PrintDocument.Images.Clear();
                // Images are read through memory streams so the PNG files are not kept locked, and
                // they are ordered by file name, so documentImage10 prints before documentImage2.
                if (Directory.Exists(calculator.CalculationPath))
                    PrintDocument.Images.AddRange(Directory.GetFiles(calculator.CalculationPath, "documentImage*.png").OrderBy(f => f)
                        .Select(f => Image.FromStream(new MemoryStream(File.ReadAllBytes(f)))));
                PrintDocument.Print();
            }
            catch (Exception ex)
            {
                LocString title = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }
    }
}
