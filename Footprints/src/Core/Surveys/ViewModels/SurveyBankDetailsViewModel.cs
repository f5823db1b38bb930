/*
 * Declares SurveyBankDetailsViewModel as an empty class with no members.
 */
namespace Footprints.Core.Surveys.ViewModels
{
  public class SurveyBankDetailsViewModel
  {
  }
}
