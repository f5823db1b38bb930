/*
 * Turns a JSON object into the Question subclass that its TypeId selects, for example
 * ScaleRangeQuestion or ContextualQuestion. ReadJson loads a JObject, casts TypeId to
 * QuestionTypeEnum, and deserializes the object's text again as the chosen class through
 * SpecifiedSubclassConversion. Its resolver withholds JsonConverter attributes from concrete
 * Question subclasses, so that second read maps properties directly instead of re-entering a
 * converter. CanConvert claims only REST.Question itself, and CanWrite hands serialization back to
 * Json.NET.
 */
using System;
using System.Reflection;

using Footprints.Payload.REST;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Footprints.Payload.JsonConverters
{
    /// <summary>
    /// This converter allow to serialize and deserialize classes that derive from Question. Do not delete
    /// </summary>
    public class QuestionConverterSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        /// <summary>
        /// A non-abstract type assignable to REST.Question, for example DateQuestion, resolves with
        /// no converter. All other types fall back to DefaultContractResolver.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            //Here tell to the deserealizer to NOT call explicitly to this converter when it's a class that derive from Question
            return typeof (REST.Question).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo()) &&
                   !objectType.GetTypeInfo().IsAbstract
                ? null
                : base.ResolveContractConverter(objectType);
        }
    }

    public class QuestionConverter : JsonConverter
    {
        /// <summary>
        /// Static, so one resolver instance serves every read. Null JSON values are skipped, which
        /// keeps each property's default.
        /// </summary>
        static readonly JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings()
        {
            ContractResolver = new QuestionConverterSpecifiedConcreteClassConverter(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public override bool CanConvert(Type objectType)
        {
            // The comparison is exact, so requests for a concrete question type are not matched by
            // this check.
            return (objectType == typeof (REST.Question));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            JObject item = null;
            try
            {
                // Fails on a non-object token such as an array or null. The failure is rethrown as
                // ArgumentException with the original as the inner exception.
                item = JObject.Load(reader);
            }
            catch (Exception e)
            {
                //Cannot load the Question json
                throw new ArgumentException("Cannot load object reader.", e);
            }

            if (item == null)
            {
                throw new ArgumentException("Cannot load object reader.");
            }

            // Questions use the key TypeId, whereas answers use QuestionTypeId. If the key is
            // absent, the method throws before any conversion.
            var questionTypeId = item["TypeId"];
            if (questionTypeId == null)
            {
                throw new ArgumentException("Missing questionType", "questionType");
            }
            // Members count from ShortText = 1. So TypeId 13 gives ScaleRange and
            // ScaleRangeQuestion, 10 gives Decimal and DecimalQuestion, and 3 gives DropDownList
            // and SingleChoiceQuestion.
            switch ((QuestionTypeEnum) questionTypeId.Value<int>())
            {
                case QuestionTypeEnum.ShortText:
                    // Each case passes the full object text, TypeId included, to a fresh
                    // deserialization governed only by SpecifiedSubclassConversion.
                    return JsonConvert.DeserializeObject<ShortTextQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Date:
                    return JsonConvert.DeserializeObject<DateQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.DateRange:
                    return JsonConvert.DeserializeObject<DateRangeQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Time:
                    return JsonConvert.DeserializeObject<TimeQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.LongText:
                    return JsonConvert.DeserializeObject<LongTextQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.MultipleChoices:
                    return JsonConvert.DeserializeObject<MultipleChoicesQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.DropDownList:
                    return JsonConvert.DeserializeObject<SingleChoiceQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.ScaleRange:
                    return JsonConvert.DeserializeObject<ScaleRangeQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Integer:
                    return JsonConvert.DeserializeObject<IntegerQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Decimal:
                    return JsonConvert.DeserializeObject<DecimalQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.YesNo:
                    return JsonConvert.DeserializeObject<YesNoQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Language:
                    return JsonConvert.DeserializeObject<LanguageQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Location:
                    return JsonConvert.DeserializeObject<LocationQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Segment:
                    return JsonConvert.DeserializeObject<SegmentQuestion>(item.ToString(),
                        SpecifiedSubclassConversion);

                case QuestionTypeEnum.Contextual:
                    return JsonConvert.DeserializeObject<ContextualQuestion>(item.ToString(),
                       SpecifiedSubclassConversion);
            }
            // All fifteen enum members have cases, so only TypeIds outside 1 to 15, such as 0 or
            // 16, leave the switch and reach this JsonReaderException.
            throw new JsonReaderException("Not supported Question type.");
        }

        /// <summary>
        /// Returning false lets Json.NET serialize questions by default, so the serializer does not
        /// call WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
