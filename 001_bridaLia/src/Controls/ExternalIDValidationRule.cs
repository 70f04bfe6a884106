/*
 * Reports an error when no external ID is given. A string value is checked directly. A
 * BindingExpression is resolved to its NewBlankViewModel, whose ExternalID is checked unless input
 * is not forced or the model is still initializing.
 */
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Data;

namespace bridaLia.Controls
{
  public class ExternalIDValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (value != null)
      {
        string tmpExternalIDValue = string.Empty;

        if (value is string)
        {
          tmpExternalIDValue = value as string;
        }
        if (value is BindingExpression)
        {
          NewBlankViewModel newBlankViewModel = (value as BindingExpression).DataItem as NewBlankViewModel;
          if (newBlankViewModel != null)
          {
            if (newBlankViewModel.ForceExternalIDInput == false)
            {
              return ValidationResult.ValidResult;
            }

            // Both waivers return before ExternalID is read, so an empty ID shows no error during
            // initialization.
            if (newBlankViewModel.IsInitializing)
            {
              return ValidationResult.ValidResult;
            }

            tmpExternalIDValue = newBlankViewModel.ExternalID;
          }
        }

        if (string.IsNullOrEmpty(tmpExternalIDValue) == false)
        {
          return ValidationResult.ValidResult;
        }
      }

      // Reached for null, for empty text, and for values of any other type, including bindings
      // whose data item is not a NewBlankViewModel.
      return new ValidationResult(false, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Dialog_NewBlank_ExtIDNeeded", "External ID can't be empty."));
    }
  }
}
