/*
 * Subclass of None whose Instance returns a Nothing, with helpers that build a new empty list or a
 * one-element list on every access.
 */
namespace Footprints.Core
{
    using System.Collections.Generic;

    public class Nothing : None
    {
        new public static Nothing Instance
        {
            get { return new Nothing(); }
        }

        public static List<Nothing> EmptyList
        {
            get { return new List<Nothing>(); }
        }

        public static List<Nothing> OneItemList
        {
            get
            {
                var list = new List<Nothing>();
                list.Add(Nothing.Instance);
                return list;
            }
        }
    }

}
