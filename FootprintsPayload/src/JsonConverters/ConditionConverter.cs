/*
 * Turns a JSON object into the QuestionCondition subclass that its properties point to:
 * QuestionComplexCondition, QuestionBooleanCondition or QuestionSimpleCondition. ReadJson loads
 * the object into a JObject and checks which keys are present. It then deserializes the object's
 * text a second time as the chosen subclass, through SpecifiedSubclassConversion. That settings
 * object's resolver keeps JsonConverter attributes off concrete subclasses, so the second read
 * maps properties directly. Writing is left to Json.NET's default serialization.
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
    /// This converter allow to serialize and deserialize classes that derive from QuestionCondition. Do not delete
    /// </summary>
    public class ConditionConverterSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        /// <summary>
        /// A non-abstract type assignable to QuestionCondition gets no converter from attributes,
        /// so QuestionSimpleCondition, for example, is read by plain property mapping. Abstract
        /// types and unrelated types keep the base lookup.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            //Here tell to the deserealizer to NOT call explicitly to this converter when it's a class that derive from QuestionCondition
            return typeof (QuestionCondition).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo()) &&
                   !objectType.GetTypeInfo().IsAbstract
                ? null
                : base.ResolveContractConverter(objectType);
        }
    }


    public class ConditionConverter : JsonConverter
    {
        /// <summary>
        /// One static instance serves every call. Ignore leaves a property at its default when its
        /// JSON value is null.
        /// </summary>
        static readonly JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings()
        {
            ContractResolver = new ConditionConverterSpecifiedConcreteClassConverter(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof (QuestionCondition));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            JObject item = null;
            try
            {
                item = JObject.Load(reader);
            }
            catch (Exception ex)
            {
                //Can't load the question condition json
                throw new ArgumentException("Can not load object reader.", ex);
            }

            if (item == null)
            {
                throw new ArgumentException("Can not load object reader.");
            }

            // Choices is tested first, so an object carrying both Choices and Choice becomes
            // QuestionComplexCondition.
            if (item["Choices"] != null)
            {
                return JsonConvert.DeserializeObject<QuestionComplexCondition>(item.ToString(),
                        SpecifiedSubclassConversion);
            }

            if (item["NumericalValue"] != null)
            {
                var isBooleanStatement = item["IsBooleanStatement"];
                // If NumericalValue is present but IsBooleanStatement is missing or false, control
                // falls through to the simple check. For example, {NumericalValue: 5, Choice: 2}
                // becomes QuestionSimpleCondition, while {NumericalValue: 5} alone reaches the
                // NotSupportedException.
                if (isBooleanStatement != null && isBooleanStatement.Value<bool>())
                {
                    return JsonConvert.DeserializeObject<QuestionBooleanCondition>(item.ToString(),
                   SpecifiedSubclassConversion);
                }
            }

            if (item["TrueFalseNaChoice"] != null || item["Choice"] != null)
            {
                return JsonConvert.DeserializeObject<QuestionSimpleCondition>(item.ToString(),
                    SpecifiedSubclassConversion);
            }

            throw new NotSupportedException("Not supported condition type.");
        }

        /// <summary>
        /// Returning false makes Json.NET serialize conditions by default, so the serializer does
        /// not call WriteJson.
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
