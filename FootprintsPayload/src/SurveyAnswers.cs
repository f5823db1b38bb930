/*
 * Holds one survey response locally and converts it to and from the DTOs in
 * Footprints.Payload.REST. SurveyAnswers keeps response metadata plus a sequence of Answer
 * objects. Update(SurveyAnswer) rebuilds the whole answer list from a REST response, while
 * Update(SurveyAnswers) merges another local copy by answer Id. Each Answer flattens the typed
 * REST answer subclasses into one set of nullable value slots, chosen by runtime type when reading
 * and by QuestionTypeId when writing. Answer, choice and image lists are swapped for new sequences
 * on change, but MediaList is a List changed in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Footprints.Payload.REST;

namespace Footprints.Payload
{
    public class SurveyAnswers
    {
        public Guid Id { get; set; }
        public Guid SurveyId { get; set; }
        public Guid SurveyVersionId { get; set; }
        public string SurveyName { get; set; }
        public int ConductedById { get; set; }
        public Member ConductedBy { get; set; }
        public IEnumerable<Answer> Answers { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdated { get; set; }
        public bool IsSubmitted { get; set; }
        public bool IsApproved { get; set; }
        [Optional]
        public int ApprovedByUserId { get; set; }
        [Optional]
        public DateTime ApprovalDateTime { get; set; }
        [Optional]
        public Coordinate Location { get; set; }
        [Optional]
        public string UniqueNumber { get; set; }
        [Optional]
        public string CountryCode { get; set; }

        /// <summary>
        /// Built anew on every read, and counting enumerates Answers, so Answers must not be null.
        /// With ConductedBy null the name becomes a single space, because C# concatenation treats
        /// null strings as empty.
        /// </summary>
        public SurveyAnswersMeta Meta => new SurveyAnswersMeta
        {
            SurveyAnswersId = Id,
            SurveyId = SurveyId,
            SurveyVersionId = SurveyVersionId,
            SurveyName = SurveyName,
            AnswersCount = Answers.Count(),
            LastUpdated = LastUpdated,
            IsSubmitted = IsSubmitted,
            IsApproved = IsApproved,
            ConductedById = ConductedById,
            ConductedBy = ConductedBy?.FirstName + " " + ConductedBy?.LastName,
            DateCreated = DateCreated,
            UniqueNumber = UniqueNumber
        };

        /// <summary>
        /// Answers starts empty so Meta and AddOrUpdateAnswer can enumerate it, and Location starts
        /// non-null so both Update overloads can assign Lng and Lat on it.
        /// </summary>
        public SurveyAnswers()
        {
            Answers = new Answer[] { };
            Location = new Coordinate();
        }

        /// <summary>
        /// Adds or updates the answer value
        /// </summary>
        public void AddOrUpdateAnswer(Answer ans)
        {
            // Matching is by answer Id only. A match is updated in place through
            // Answer.Update(Answer), which keeps its identity fields and adds no duplicate.
            var existing = Answers.FirstOrDefault(x => x.Id == ans.Id);
            if (existing != null)
            {
                existing.Update(ans);
                return;
            }
            // Answers may be a fixed-size array, so it is copied into a List before appending.
            var list = Answers.ToList();
            list.Add(ans);
            Answers = list;
        }

        /// <summary>
        /// Removes answers whose QuestionId is in questionIds; a null headlineId or segmentNo
        /// matches any value. For example, questionIds {q1} with segmentNo 2 removes q1 answers in
        /// segment 2 under every headline, and an empty questionIds removes nothing.
        /// </summary>
        public void DeleteAnswers(Guid[] questionIds, Guid? headlineId = null, int? segmentNo = null)
        {
            var list = Answers.ToList();
            list.RemoveAll(c => questionIds.Contains(c.QuestionId) && (headlineId == null || c.HeadlineId == headlineId) && (segmentNo == null || c.SegmentNumber == segmentNo));

            Answers = list;
        }

        /// <summary>
        /// Id is kept when the DTO has none. SurveyVersionId and CountryCode are left untouched.
        /// Existing local answers are thrown away and rebuilt from the DTO, so every incoming
        /// answer needs a non-null Question with a non-null SN, which GetSortIndex reads.
        /// </summary>
        public void Update(SurveyAnswer other)
        {
            if (other.Id.HasValue)
            {
                Id = other.Id.Value;
            }
            SurveyId = other.SurveyId;
            SurveyName = other.SurveyName;
            DateCreated = other.DateCreated;
            // LastUpdated takes the DTO's creation time, not a current timestamp.
            LastUpdated = other.DateCreated;
            ConductedById = other.ConductedBy;
            IsApproved = other.IsApproved;
            ApprovedByUserId = other.ApprovedByUserId;
            ApprovalDateTime = other.ApprovalDateTime;
            UniqueNumber = other.UniqueNumber;
            if (!string.IsNullOrWhiteSpace(other.ConductedByUser))
            {
                // The member gets a fresh random Id, and the whole display name goes into
                // FirstName, so Meta shows it followed by a space.
                ConductedBy = new Member
                {
                    Id = Guid.NewGuid(),
                    UserId = other.ConductedBy,
                    FirstName = other.ConductedByUser
                };
            }
            // This overload always marks the response as submitted.
            IsSubmitted = true;
            var list = new List<Answer>();
            // Sorts by the numeric form of each question's SN. For example, "2.10" becomes 2.1 and
            // so sorts before "2.9" (2.9). OrderBy is stable, so equal keys keep their incoming
            // order.
            foreach (var qans in other.Answers.OrderBy(c=> GetSortIndex(c.Question.SN)).ToList())
            {
                var ans = new Answer();
                ans.Update(qans);
                list.Add(ans);
            }
            Answers = list;
            // This needs this.Location to be non-null, which the constructor sets up. A null
            // incoming Location leaves both coordinates as they are.
            if (other.Location != null)
            {
                // Zero coordinates are ignored and the old value is kept.
                Location.Lng = other.Location.Lng != 0 ? other.Location.Lng : Location.Lng;
                Location.Lat = other.Location.Lat != 0 ? other.Location.Lat : Location.Lat;
            }
        }

        /// <summary>
        /// Merges another local copy. Id, SurveyVersionId, IsSubmitted and CountryCode are not
        /// copied, and ConductedBy is kept when the other's is null. Local answers that are missing
        /// from other stay in the list.
        /// </summary>
        public void Update(SurveyAnswers other)
        {
            SurveyId = other.SurveyId;
            SurveyName = other.SurveyName;
            DateCreated = other.DateCreated;
            LastUpdated = other.DateCreated;
            ConductedById = other.ConductedById;
            IsApproved = other.IsApproved;
            ApprovedByUserId = other.ApprovedByUserId;
            ApprovalDateTime = other.ApprovalDateTime;
            if (other.ConductedBy != null)
            {
                ConductedBy = other.ConductedBy;
            }
            UniqueNumber = other.UniqueNumber;
            var list = Answers.ToList();
            foreach(var answer in other.Answers)
            {
                // The lookup runs against the old Answers rather than list, so two incoming
                // answers sharing an Id that is new here are both appended. Matches are the same
                // objects held in list, so updating them changes list too.
                var existing = Answers.FirstOrDefault(c => c.Id == answer.Id);
                if(existing == null)
                {
                    // Identity fields, Note and DateCreated are set here because
                    // Answer.Update(Answer) copies only value fields. That call then stamps
                    // LastUpdated with the current UTC time.
                    existing = new Answer
                    {
                        Id = answer.Id,
                        QuestionId = answer.QuestionId,
                        HeadlineId = answer.HeadlineId,
                        SegmentNumber = answer.SegmentNumber,
                        QuestionTypeId = answer.QuestionTypeId,
                        Note = answer.Note,
                        DateCreated = answer.DateCreated
                    };
                    existing.Update(answer);
                    list.Add(existing);
                }
                else
                {
                    existing.Update(answer);
                }
            }
            Answers = list;
            if(other.Location != null)
            {
                // As in the other overload, a zero coordinate keeps the current value.
                Location.Lng = other.Location.Lng != 0 ? other.Location.Lng : Location.Lng;
                Location.Lat = other.Location.Lat != 0 ? other.Location.Lat : Location.Lat;
            }
        }

        /// <summary>
        /// Turns an SN into a float by keeping the first dot and joining all later parts. "3.2.1"
        /// becomes "3.21" (3.21), "3.2" stays 3.2 and "7" is 7. Text that won't parse gives 0, and
        /// parsing follows the current culture's number format.
        /// </summary>
        float GetSortIndex(string sn)
        {
            float val = 0;
            var str = "0";
            if (sn.Contains("."))
            {
                var parts = sn.Split(new char[] { '.' });
                // The SN is known to contain a dot, so two or fewer parts means exactly one dot,
                // and the SN is used unchanged.
                if(parts.Count() <= 2)
                {
                    str = sn;
                }
                else
                {
                    str = parts[0] + "." + parts[1];
                    for (int p = 2; p < parts.Count();p++)
                        str += parts[p];
                }
            }
            else
            {
                str = sn;
            }

            float.TryParse(str, out val);
            return val;
        }

        /// <summary>
        /// SurveyName, UniqueNumber, IsSubmitted and LastUpdated are not carried into the DTO, and
        /// Location is passed as the same object, not a copy.
        /// </summary>
        public SurveyAnswer ToREST()
        {
            var dto = new SurveyAnswer
            {
                Id = Id,
                SurveyId = SurveyId,
                ConductedBy = ConductedById,
                IsApproved = IsApproved,
                ApprovedByUserId = ApprovedByUserId,
                ApprovalDateTime = ApprovalDateTime,
                Location = Location,
                DateCreated = DateCreated,
                CountryCode = CountryCode
            };
            // SpecifyKind keeps the ticks and only relabels the Kind, so a UTC time of 10:00 goes
            // out as a plain 10:00 with no zone.
            dto.DateCreated = DateTime.SpecifyKind(dto.DateCreated, DateTimeKind.Unspecified);

            // This reassigns this.Answers itself, so answers of type 14 with BooleanValue false
            // vanish from the model (a null BooleanValue is kept). Meta's count drops after this
            // too. The filter is deferred and wraps the earlier sequence again on each call.
            Answers = Answers.Where(c => !(c.QuestionTypeId == 14 && c.BooleanValue == false));
            dto.Answers = Answers.Select(x => x.ToREST()).ToArray();

            return dto;
        }
    }

    /// <summary>
    /// One answer to one question. Id, QuestionId, HeadlineId and SegmentNumber identify it; the
    /// many nullable slots hold the value, and QuestionTypeId decides which slots matter.
    /// </summary>
    public class Answer
    {
        public Guid Id { get; set; }
        public Guid QuestionId { get; set; }
        public Guid? HeadlineId { get; set; }
        public int? SegmentNumber { get; set; }
        public string SegmentName { get; set; }
        public int QuestionTypeId { get; set; }
        public string StringValue { get; set; }
        public int? IntValue { get; set; }
        public float? FloatValue { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public IEnumerable<ChoiceAnswer> ChoiceValues { get; set; }
        public bool? BooleanValue { get; set; }
        public TimeSpan? TimeValue { get; set; }
        public Location SegmentStartLocation { get; set; }
        public Location SegmentEndLocation { get; set; }
        public Location LocationValue { get; set; }
        public QuestionNote Note { get; set; }
        public List<AnswerMedia> MediaList { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Copies value slots only, not identity, QuestionTypeId, Note or DateCreated. LastUpdated
        /// becomes the current UTC time rather than other's. ChoiceValues, locations and media
        /// lists are shared by reference.
        /// </summary>
        public void Update(Answer other)
        {
            StringValue = other.StringValue;
            IntValue = other.IntValue;
            FloatValue = other.FloatValue;
            Date = other.Date;
            DateFrom = other.DateFrom;
            DateTo = other.DateTo;
            ChoiceValues = other.ChoiceValues;
            SegmentName = other.SegmentName;
            SegmentStartLocation = other.SegmentStartLocation;
            SegmentEndLocation = other.SegmentEndLocation;
            BooleanValue = other.BooleanValue;
            TimeValue = other.TimeValue;
            LocationValue = other.LocationValue;
            LastUpdated = DateTime.UtcNow;
            // A null or empty incoming media list keeps the current one, so media can't be cleared
            // through this method.
            if (other.MediaList != null && other.MediaList.Any())
            {
                MediaList = other.MediaList;
            }
        }

        /// <summary>
        /// Guid.Empty is ignored, but a ChoiceId that is already present is appended again. The
        /// result is always stored as a new array.
        /// </summary>
        public void AddChoice(Guid choice)
        {
            if (choice == Guid.Empty)
                return;
            var prop = new ChoiceAnswer()
            {
                ChoiceId = choice
            };
            if (ChoiceValues == null)
            {
                ChoiceValues = new ChoiceAnswer[] { prop };
                return;
            }
            var list = ChoiceValues.ToList();
            list.Add(prop);
            ChoiceValues = list.ToArray();

        }

        /// <summary>
        /// The media item is first stamped with this answer's Id, then matched by its own Id. A
        /// match is merged through AnswerMedia.Update, which leaves the match's Id and SurveyId
        /// unchanged; otherwise the passed object itself is stored.
        /// </summary>
        public void AddOrUpdateMedia(AnswerMedia media)
        {
            if (MediaList == null)
            {
                MediaList = new List<AnswerMedia>();
            }
            media.QuestionAnswerId = Id;
            var existing = MediaList.Find(x => x.Id == media.Id);
            if (existing != null)
            {
                existing.Update(media);
                return;
            }
            MediaList.Add(media);
        }

        /// <summary>
        /// Id and QuestionId are kept when the DTO has none, and the other identity fields are
        /// overwritten even with null. Plain `as` assignments clear BooleanValue, FloatValue, Date,
        /// DateFrom, DateTo and TimeValue whenever the DTO is of another type. StringValue,
        /// IntValue, ChoiceValues and the locations change only on a type match, so older values
        /// stay otherwise.
        /// </summary>
        public void Update(QuestionAnswer other)
        {
            if (other.Id.HasValue)
            {
                Id = other.Id.Value;
            }

            if (other.QuestionId.HasValue)
            {
                QuestionId = other.QuestionId.Value;
            }
            HeadlineId = other.QuestionHeadlineId;
            SegmentNumber = other.SegmentNo;
            SegmentName = other.SegmentName;
            QuestionTypeId = other.QuestionTypeId;
            this.Note = other.Note;

            #region Parse Answer
            if (other is ShortTextAnswer)
            {
                this.StringValue = (other as ShortTextAnswer)?.ShortTextValue;
            }

            if (other is LongTextAnswer)
            {
                this.StringValue = (other as LongTextAnswer)?.LongTextValue;
            }

            // For a ContextualAnswer this first yields null, and the block below then refills
            // BooleanValue.
            this.BooleanValue = (other as YesNoAnswer)?.TrueFalseNaValue;

            if (other is ContextualAnswer)
            {
                this.BooleanValue = (other as ContextualAnswer)?.HeadlineAnswerTrueFalseValue;
                this.StringValue = (other as ContextualAnswer)?.HeadlineAnswerAdditionalInput;
            }

            if (other is SingleChoiceAnswer && (other as SingleChoiceAnswer).Choice != null)
            {
                this.ChoiceValues = new ChoiceAnswer[] { ChoiceAnswer.FromREST((other as SingleChoiceAnswer).Choice) };
            }

            if (other is MultipleChoiceAnswer || other is LanguageAnswer)
            {
                // Whichever cast succeeds supplies the list, and a null list leaves ChoiceValues
                // unchanged. The Select is deferred, so each enumeration of ChoiceValues makes new
                // ChoiceAnswer objects, and edits to them are lost until something like AddChoice
                // turns the sequence into an array.
                var list = (other as MultipleChoiceAnswer)?.Choices ?? (other as LanguageAnswer)?.Choices;
                if (list != null)
                {
                    this.ChoiceValues = list.Select(c => ChoiceAnswer.FromREST(c));
                }
            }

            if (other is IntegerAnswer)
            {
                this.IntValue = (other as IntegerAnswer)?.IntegerValue;
            }

            if (other is ScaleAnswer)
            {
                this.IntValue = (other as ScaleAnswer)?.ScaleValue;
            }

            // Narrows the DTO's decimal to float, which holds about seven significant digits.
            FloatValue = (float?)((other as FloatAnswer)?.FloatValue);

            Date = (other as DateAnswer)?.DateValue;
            DateFrom = (other as DateRangeAnswer)?.StartDateValue;
            DateTo = (other as DateRangeAnswer)?.EndDateValue;
            if (other is DateRangeAnswer)
            {
                this.IntValue = (other as DateRangeAnswer)?.DateSpanValue;
            }

            if (other is SegmentAnswer)
            {
                this.SegmentStartLocation = (other as SegmentAnswer).StartLocationValue;
                this.SegmentEndLocation = (other as SegmentAnswer).EndLocationValue;
            }

            TimeValue = (other as TimeAnswer)?.TimeValue;

            if (other is LocationAnswer)
            {
                this.LocationValue = (other as LocationAnswer)?.LocationValue;
            }

            #endregion
        }

        /// <summary>
        /// GetAnswerModel picks the DTO subclass from QuestionTypeId. The type checks below fill
        /// only that subclass's fields from the shared slots, so the result mirrors
        /// Update(QuestionAnswer) in reverse.
        /// </summary>
        public QuestionAnswer ToREST()
        {
            var dto = QuestionAnswer.GetAnswerModel(QuestionTypeId);
            dto.Id = Id;
            dto.QuestionId = QuestionId;
            dto.QuestionHeadlineId = HeadlineId;
            dto.QuestionTypeId = QuestionTypeId;
            dto.SegmentNo = SegmentNumber;
            dto.SegmentName = SegmentName;
            dto.Note = this.Note;
            // The question is a bare ShortTextQuestion carrying only Id and TypeId, whatever the
            // real question type.
            dto.Question = new ShortTextQuestion
            {
                Id = QuestionId,
                TypeId = QuestionTypeId
            };

            #region Parse Answer
            if (dto is ShortTextAnswer)
            {
                (dto as ShortTextAnswer).ShortTextValue = this.StringValue;
            }

            if (dto is LongTextAnswer)
            {
                (dto as LongTextAnswer).LongTextValue = this.StringValue;
            }

            if (dto is YesNoAnswer)
            {
                (dto as YesNoAnswer).TrueFalseNaValue = this.BooleanValue;
            }

            if (dto is SingleChoiceAnswer)
            {
                // A single choice sends only the first stored entry, and further entries are
                // dropped.
                var opt = this.ChoiceValues?.FirstOrDefault();
                if (opt != null)
                {
                    (dto as SingleChoiceAnswer).Choice = opt.ToREST();
                }
            }

            if (dto is MultipleChoiceAnswer)
            {
                if (this.ChoiceValues != null)
                {
                    (dto as MultipleChoiceAnswer).Choices = this.ChoiceValues.Where(c=> c.ChoiceId != Guid.Empty).Select(c =>
                    {
                        return c.ToREST();
                    }).ToList();
                }
            }
            if (dto is LanguageAnswer)
            {
                if (this.ChoiceValues != null)
                {
                    (dto as LanguageAnswer).Choices = this.ChoiceValues.Where(c=> c.ChoiceId != Guid.Empty).Select(c =>
                    {
                        return c.ToREST();
                    }).ToList();
                }
            }

            if (dto is IntegerAnswer)
            {
                (dto as IntegerAnswer).IntegerValue = this.IntValue;
            }

            if (dto is FloatAnswer)
            {
                (dto as FloatAnswer).FloatValue = this.FloatValue != null ? (decimal) this.FloatValue.Value : 0;
            }

            if (dto is DateAnswer)
            {
                (dto as DateAnswer).DateValue = this.Date;
            }

            if (dto is DateRangeAnswer)
            {
                (dto as DateRangeAnswer).StartDateValue = this.DateFrom;
                (dto as DateRangeAnswer).EndDateValue = this.DateTo;
                (dto as DateRangeAnswer).DateSpanValue = this.IntValue;
            }

            if (dto is ScaleAnswer)
            {
                (dto as ScaleAnswer).ScaleValue = this.IntValue;
            }

            if (dto is TimeAnswer)
            {
                (dto as TimeAnswer).TimeValue = this.TimeValue;
            }

            if (dto is ContextualAnswer)
            {
                (dto as ContextualAnswer).HeadlineAnswerTrueFalseValue = this.BooleanValue;
                (dto as ContextualAnswer).HeadlineAnswerAdditionalInput = this.StringValue;
            }

            if (dto is SegmentAnswer)
            {
                (dto as SegmentAnswer).StartLocationValue = this.SegmentStartLocation;
                (dto as SegmentAnswer).EndLocationValue = this.SegmentEndLocation;
            }

            if (dto is LocationAnswer)
            {
                (dto as LocationAnswer).LocationValue = this.LocationValue;
            }
            #endregion

            return dto;
        }

        /// <summary>
        /// Returns true when the five compared slots are equal, with nulls on both sides counting
        /// as equal. Date ranges, choices, time, locations and media are not compared, and other
        /// must not be null.
        /// </summary>
        public bool CompareTo(Answer other)
        {
            if (this.StringValue != other.StringValue)
                return false;

            if (this.IntValue != other.IntValue)
                return false;

            if (this.FloatValue != other.FloatValue)
                return false;

            if (this.Date != other.Date)
                return false;

            if (this.BooleanValue != other.BooleanValue)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true if any value slot holds something. Whitespace-only text counts as empty,
        /// and a null or empty ChoiceValues both count as empty. BooleanValue false alone makes
        /// this true, and MediaList and Note are ignored.
        /// </summary>
        public bool HasValue()
        {
            return !(string.IsNullOrWhiteSpace(StringValue) &&
            IntValue == null &&
            FloatValue == null &&
            Date == null &&
            DateFrom == null &&
            DateTo == null &&
            (!ChoiceValues?.Any() ?? true) &&
            string.IsNullOrWhiteSpace(SegmentName) &&
            BooleanValue == null &&
            LocationValue == null &&
            SegmentStartLocation == null &&
            SegmentEndLocation == null &&
            TimeValue == null);
        }
    }

    /// <summary>
    /// A chosen option together with its optional free-text input.
    /// </summary>
    public class ChoiceAnswer
    {
        public Guid ChoiceId { get; set; }
        public string AdditionalInput { get; set; }

        public ChoiceAnswer() { }

        public ChoiceAnswer(Guid id)
        {
            ChoiceId = id;
        }

        /// <summary>
        /// other must not be null; both fields are copied as they are.
        /// </summary>
        public static ChoiceAnswer FromREST(REST.ChoiceAnswer other)
        {
            return new ChoiceAnswer { ChoiceId = other.ChoiceId, AdditionalInput = other.AdditionalInput };
        }

        public REST.ChoiceAnswer ToREST()
        {
            return new REST.ChoiceAnswer
            {
                ChoiceId = ChoiceId,
                AdditionalInput = AdditionalInput
            };
        }
    }

    /// <summary>
    /// A media file attached to an answer. QuestionAnswerId links it to its Answer and is set by
    /// AddOrUpdateMedia.
    /// </summary>
    public class AnswerMedia
    {
        public Guid Id { get; set; }
        public Guid SurveyId { get; set; }
        public Guid SurveyAnswerId { get; set; }
        public Guid QuestionAnswerId { get; set; }
        public string Path { get; set; }
        public MediaType Type { get; set; }
        public string QuestionNumber { get; set; }
        public string QuestionText { get; set; }
        public bool IsSubmitted { get; set; }

        /// <summary>
        /// Copies everything except Id and SurveyId, so a merged entry keeps its own identity and
        /// survey.
        /// </summary>
        internal void Update(AnswerMedia other)
        {
            this.QuestionAnswerId = other.QuestionAnswerId;
            this.SurveyAnswerId = other.SurveyAnswerId;
            this.Path = other.Path;
            this.Type = other.Type;
            this.QuestionNumber = other.QuestionNumber;
            this.QuestionText = other.QuestionText;
            this.IsSubmitted = other.IsSubmitted;
        }
    }
}
