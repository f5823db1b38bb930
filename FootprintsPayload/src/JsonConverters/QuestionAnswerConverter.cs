/*
 * Turns a JSON object into the QuestionAnswer subclass named by its QuestionTypeId field. ReadJson
 * loads the object into a JObject, reads that integer as a QuestionTypeEnum, and deserializes the
 * object's text again as the matching answer class through SpecifiedSubclassConversion. That
 * settings object's resolver keeps JsonConverter attributes off concrete QuestionAnswer
 * subclasses, so the second read maps properties directly rather than going back to a converter.
 * CanConvert claims only QuestionAnswer itself, and writing falls to Json.NET's default
 * serialization.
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
    /// This converter allow to serialize and deserialize classes that derive from QuestionAnswer. Do not delete
    /// </summary>
    public class QuestionAnswerConverterSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        /// <summary>
        /// Concrete types assignable to QuestionAnswer, such as ShortTextAnswer, resolve with no
        /// converter. Abstract and unrelated types keep the base behaviour.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            //Here tell to the deserealizer to NOT call explicitly to this converter when it's a class that derive from QuestionAnswer
            return typeof (QuestionAnswer).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo()) &&
                   !objectType.GetTypeInfo().IsAbstract
                ? null
                : base.ResolveContractConverter(objectType);
        }
    }

    public class QuestionAnswerConverter : JsonConverter
    {
        /// <summary>
        /// Built once and shared by every ReadJson call. NullValueHandling.Ignore leaves a property
        /// untouched when its JSON value is null.
        /// </summary>
        static readonly JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings()
        {
            ContractResolver = new QuestionAnswerConverterSpecifiedConcreteClassConverter(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public override bool CanConvert(Type objectType)
        {
            // The match is exact, so a member typed as ShortTextAnswer is not routed here by a
            // registration in a Converters list.
            return (objectType == typeof (QuestionAnswer));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            JObject item = null;
            try
            {
                // Load throws when the reader is not on an object, for instance on an array or a
                // null token. The catch rethrows it as ArgumentException with the original
                // exception inside.
                item = JObject.Load(reader);
            }
            catch (Exception x)
            {
                //Can't load object reader
                throw new ArgumentException("Can't load object reader.", x);
            }

            if (item == null)
            {
                throw new ArgumentException("Can't load object reader.");
            }

            // Answers carry their type under QuestionTypeId, not under the TypeId key that
            // QuestionConverter reads. A missing key fails before any cast.
            var questionTypeId = item["QuestionTypeId"];
            if (questionTypeId == null)
            {
                throw new ArgumentException("Missing questionType", "questionType");
            }
            // QuestionTypeEnum counts from ShortText = 1 in declaration order. So 9 yields
            // IntegerAnswer, 10 (Decimal) yields FloatAnswer and 3 (DropDownList) yields
            // SingleChoiceAnswer. A non-numeric value makes Value<int> throw.
            switch ((QuestionTypeEnum) questionTypeId.Value<int>())
            {
                case QuestionTypeEnum.ShortText:
                    // The second read gets the whole object, QuestionTypeId included, and uses
                    // only SpecifiedSubclassConversion, not the calling serializer's settings.
                    return JsonConvert.DeserializeObject<ShortTextAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.LongText:
                    return JsonConvert.DeserializeObject<LongTextAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.MultipleChoices:
                    return JsonConvert.DeserializeObject<MultipleChoiceAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Integer:
                    return JsonConvert.DeserializeObject<IntegerAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.YesNo:
                    return JsonConvert.DeserializeObject<YesNoAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Language:
                    return JsonConvert.DeserializeObject<LanguageAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Location:
                    return JsonConvert.DeserializeObject<LocationAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Segment:
                    return JsonConvert.DeserializeObject<SegmentAnswer>(item.ToString(),
                        SpecifiedSubclassConversion);
                case QuestionTypeEnum.Contextual:
                    return JsonConvert.DeserializeObject<ContextualAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                case QuestionTypeEnum.Date:
                    return JsonConvert.DeserializeObject<DateAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                case QuestionTypeEnum.Decimal:
                    return JsonConvert.DeserializeObject<FloatAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                case QuestionTypeEnum.DropDownList:
                    return JsonConvert.DeserializeObject<SingleChoiceAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                case QuestionTypeEnum.DateRange:
                    return JsonConvert.DeserializeObject<DateRangeAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                case QuestionTypeEnum.ScaleRange:
                    return JsonConvert.DeserializeObject<ScaleAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                case QuestionTypeEnum.Time:
                    return JsonConvert.DeserializeObject<TimeAnswer>(item.ToString(),
                       SpecifiedSubclassConversion);
                // Every enum member has a case, so only ids outside 1 to 15, such as 0 or 16, land
                // here.
                default:
                    throw new NotSupportedException("Not supported Answer type.");
            }
        }

        /// <summary>
        /// Returning false makes Json.NET write answers with its default serialization, so the
        /// serializer does not call WriteJson.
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
