/*
 * Groups questions into a named section with a nullable Id and an int SortField. The question list
 * is optional.
 */
namespace Footprints.Payload.REST
{
    using System;
    using System.Collections.Generic;

    public class Section
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public int SortField { get; set; }
        [Optional]
        public List<Question> Questions { get; set; }
    }
}
