/*
 * String constants naming demographic categories and fields such as sex, age and year of birth.
 */
namespace Footprints.Core
{
    public class Constants
    {
        public const string DEMOGRAPHIC = "Demographic";
        public const string GENERAL = "General";
        public const string SEX = "Sex";
        public const string AGE = "Age";
        public const string YEAR_Of_BIRTH = "Year of Birth";
    }
}
