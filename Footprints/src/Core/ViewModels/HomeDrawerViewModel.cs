/*
 * Pairs a text string with an integer icon value; the constructor sets both, and both stay
 * publicly settable afterwards.
 */
using System;

namespace Footprints.Core.ViewModels
{
    public class HomeDrawerViewModel
    {
        public String Text { get; set; }

        public int Icon { get; set; }

        public HomeDrawerViewModel(string text, int icon)
        {
            Text = text;
            Icon = icon;
        }
    }
}
