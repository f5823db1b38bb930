/*
 * Describes one uploaded file: path, name, upload time and size, plus optional Guid links to a
 * media item, survey, survey answer and question.
 */
using System;
using Footprints.Payload;

namespace Footprints.Payload
{
    public class StoredMedia
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public DateTime TimeUploaded { get; set; }

        public long Size { get; set; }

        public Guid? MediaId { get; set; }

        public Guid? SurveyId { get; set; }

        public Guid? SurveyAnswerId { get; set; }

        public Guid? QuestionId { get; set; }

        public bool IsSubmited { get; set; }

    }
}
